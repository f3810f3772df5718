using System.Collections.Generic;
using System.IO;
using System.Linq;
using MIVOTO.Core.Data;
using Xunit;

namespace MIVOTO.Tests.Core
{
    public class CodeFileTests
    {
        private const string CodeFile = @"int unrelated_Value;
/* BEGIN SERVICE TOOL VARIABLE DECLARATIONS */
/* S = ""0.1"", O = ""0"", H = ""inf"", L = """", Q = ""1"", A = ""1F"", D = ""Coolant temp"", U = ""degC"", N = ""Coolant"" */
  uint16_T A_Coolant_Hi_Temp;
/* S = """", O = """", H = """", L = """", Q = """", A = ""0"", D = ""codes"", U = """", N = ""Codes"" */
  const diag_code_t D_Diag_Code[DIAG_MAX_FAULTS];
/* S = """", O = """", H = """", L = """", Q = """", A = ""0"", D = ""not in map"", U = """", N = ""X"" */
  uint8_T A_Not_Mapped;
/* END SERVICE TOOL VARIABLE DECLARATIONS */
/* S = """", O = """", H = """", L = """", Q = """", A = ""0"", D = ""after end"", U = """", N = ""Late"" */
  uint8_T A_After_End;
";

        [Fact]
        public void CodeFileAndMapFileGiveCompatibilityVariables()
        {
            var map = new MapFile();
            map.Variables.Add("A_Coolant_Hi_Temp", new MapFileVariable { Address = 0x2000, AddressOffset = 4, DataSize = 2, IsByteAddress = true });
            map.Variables.Add("D_Diag_Code", new MapFileVariable { Address = 0x3000, AddressOffset = 4, DataSize = 16, IsByteAddress = true });
            map.Variables.Add("A_After_End", new MapFileVariable { Address = 0x2006, AddressOffset = 6, DataSize = 1, IsByteAddress = true });
            map.Variables.Add("_A_DEFAULT_Address", new MapFileVariable { Address = 0x1F00 });
            var path = Path.GetTempFileName();
            File.WriteAllText(path, CodeFile);

            var parse = new CodeFileParse(path, map);
            File.Delete(path);

            Assert.Equal(new[] { "A_Coolant_Hi_Temp", "D_Diag_Code", "" }, parse.CodeFileVariables.Select(x => x.VarName));
            Assert.Equal("AK", parse.CodeFileVariables[2].VarSection);
            Assert.Equal(8u, parse.CodeFileVariables[1].VectorLength);
            Assert.Empty(parse.ErrorList);

            var variables = parse.CodeFileVariables.Take(2).Select(x => x.ToCompatibilityVariable()).ToList();
            var file = new CompatibilityFile(variables, "A1000D09", new CompatibilityFileOptions(), new CompatibilityFileSoftwareInfo());
            var temp = file.FindCompatibilityVariable("A_Coolant_Hi_Temp");
            Assert.Equal(new[] { "A", "D" }, file.Sections.Select(x => x.SectionName));
            Assert.Equal(0.1, temp.Scale);
            Assert.Equal(double.PositiveInfinity, temp.High);
            Assert.Equal("degC", temp.Unit);
            Assert.Equal("uint16_T", file["D"].Variables[0].DataType);
        }
    }
}

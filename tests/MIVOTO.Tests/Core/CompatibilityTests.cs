using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using MIVOTO.Core;
using MIVOTO.Core.Data;
using Xunit;

namespace MIVOTO.Tests.Core
{
    public class CompatibilityTests
    {
        /// <summary>
        /// A diagnostics section "D": checksum and pad counter, two fault slots with code, status,
        /// count and times in hours, and an 8-character text.
        /// </summary>
        public const string CompatXml = @"<?xml version=""1.0""?>
<compatibility>
  <variableSection name=""D"" number=""A1000D09"" index=""0"">
    <variable name=""D_Checksum"" rawName=""D_Checksum"" dataType=""uint16_T"" address=""4096"" addressOffset=""0"" size=""2"" />
    <variable name=""D_Diag_nonzero_pad"" rawName=""D_Diag_nonzero_pad"" dataType=""uint16_T"" address=""4098"" addressOffset=""2"" size=""2"" />
    <variable name=""D_Diag_Code"" rawName=""D_Diag_Code"" dataType=""uint16_T"" address=""4100"" addressOffset=""4"" size=""4"" vectorLength=""2"" />
    <variable name=""D_Diag_Status"" rawName=""D_Diag_Status"" dataType=""uint8_T"" address=""4104"" addressOffset=""8"" size=""2"" vectorLength=""2"" />
    <variable name=""D_Diag_DTC"" rawName=""D_Diag_DTC"" dataType=""uint8_T"" address=""4106"" addressOffset=""10"" size=""2"" vectorLength=""2"" />
    <variable name=""D_Diag_First_Time"" rawName=""D_Diag_First_Time"" dataType=""uint32_T"" unit=""Hours"" scale=""0.1"" address=""4108"" addressOffset=""12"" size=""8"" vectorLength=""2"" />
    <variable name=""D_Diag_Recent_Time"" rawName=""D_Diag_Recent_Time"" dataType=""uint32_T"" unit=""Hours"" scale=""0.1"" address=""4116"" addressOffset=""20"" size=""8"" vectorLength=""2"" />
    <variable name=""D_Diag_Duration"" rawName=""D_Diag_Duration"" dataType=""uint32_T"" unit=""Hours"" scale=""0.1"" address=""4124"" addressOffset=""28"" size=""8"" vectorLength=""2"" />
    <variable name=""D_Tag"" rawName=""D_Tag"" dataType=""uint8_T"" unit=""string"" address=""4132"" addressOffset=""36"" size=""8"" vectorLength=""8"" />
  </variableSection>
  <options><supportsDualLinProgramming>true</supportsDualLinProgramming></options>
  <softwareInfo><commProtocol>J1939_MAP</commProtocol><isLittleEndian>true</isLittleEndian></softwareInfo>
</compatibility>";

        /// <summary>
        /// Slot 0: code 03-07, status active (lamp 0x10), count 2, first 10.0 h, recent 12.5 h,
        /// duration 1.5 h. Slot 1: code 04-01, history, count 1, 2.0 h, 3.0 h, 0.5 h. Text "TMC".
        /// </summary>
        public static byte[] SectionD()
        {
            var raw = new byte[44];
            raw[2] = 5;
            raw[4] = 0x07; raw[5] = 0x03; raw[6] = 0x01; raw[7] = 0x04;
            raw[8] = 0x11; raw[9] = 0x00;
            raw[10] = 2; raw[11] = 1;
            void U32(int at, uint v) { System.BitConverter.GetBytes(v).CopyTo(raw, at); }
            U32(12, 100); U32(16, 20); U32(20, 125); U32(24, 30); U32(28, 15); U32(32, 5);
            raw[36] = (byte)'T'; raw[37] = (byte)'M'; raw[38] = (byte)'C';
            return raw;
        }

        public static CompatibilityFile Load(string xml = CompatXml)
        {
            return (CompatibilityFile)new XmlSerializer(typeof(CompatibilityFile)).Deserialize(new StringReader(xml));
        }

        [Fact]
        public void CompatibilityFileLoadsSectionsAndVariables()
        {
            var file = Load();

            Assert.Equal("A1000D09", file.CompatibilityNumber);
            Assert.Equal(new[] { MIVOTOProtocolType.J1939_MAP }, file.SoftwareInfo.CommProtocolList);
            Assert.True(file.Options.SupportsDualLinProgramming);
            Assert.Equal(44, file["D"].LengthOfData);
            Assert.Equal(4096u, file["D"].FirstAddress);
            var code = file.FindCompatibilityVariable("D_DIAG_CODE");
            Assert.Equal(2u, code.TypeSize);
            Assert.False(file.TryFindCompatibilityVariable("X_Nothing", out _));
            Assert.Null(file["X"]);

            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            file.Save(path);
            var again = Load(File.ReadAllText(path));
            File.Delete(path);
            Assert.Equal(file["D"].Variables.Select(x => x.VariableName), again["D"].Variables.Select(x => x.VariableName));
            Assert.Equal(0.1, again.FindCompatibilityVariable("D_Diag_Duration").Scale);
        }

        [Fact]
        public void SectionDecodesAndEncodesChangesBack()
        {
            var section = Load()["D"];
            var convert = new MIVOTOConvert(true);

            var values = convert.DecodeByteArray(SectionD(), section);

            Assert.Equal("775", values["D_Diag_Code[0]"].ValueAsString);
            Assert.Equal("1025", values["D_Diag_Code[1]"].ValueAsString);
            Assert.Equal(12.5, values["D_Diag_Recent_Time[0]"].ValueAsNumber, 6);
            Assert.Equal("TMC", values["D_Tag"].ValueAsString);

            var changes = new List<MIVOTOConvertDataChange>
            {
                new MIVOTOConvertDataChange("D_Diag_Code[1]", "1026"),
                new MIVOTOConvertDataChange("D_Diag_Duration[0]", "2.5"),
                new MIVOTOConvertDataChange("D_Tag[0]", "AB")
            };
            var encoded = convert.EncodeByteArray(changes, SectionD(), section);
            var back = convert.DecodeByteArray(encoded, section);

            Assert.Equal("1026", back["D_Diag_Code[1]"].ValueAsString);
            Assert.Equal(2.5, back["D_Diag_Duration[0]"].ValueAsNumber, 6);
            Assert.Equal("AB", back["D_Tag"].ValueAsString);
            Assert.Equal("6", back["D_Diag_nonzero_pad"].ValueAsString);
            ushort sum = 0;
            foreach (var b in encoded.Skip(4)) sum += b;
            Assert.Equal((ushort)(~sum + 2), System.BitConverter.ToUInt16(encoded, 0));
        }

        [Fact]
        public void BigEndianSectionKeepsTextInItsOrder()
        {
            var section = Load()["D"];
            var convert = new MIVOTOConvert(false);

            Assert.Equal("TMC", convert.DecodeByteArray(SectionD(), section)["D_Tag"].ValueAsString);
            var encoded = convert.EncodeByteArray(new List<MIVOTOConvertDataChange> { new MIVOTOConvertDataChange("D_Tag[0]", "FAN") }, SectionD(), section);
            Assert.Equal("FAN", System.Text.Encoding.ASCII.GetString(encoded, 36, 3));
        }

        [Fact]
        public void EachConverterKeepsItsOwnByteOrder()
        {
            var section = Load()["D"];
            var little = new MIVOTOConvert(true);
            new MIVOTOConvert(false);

            Assert.Equal("775", little.DecodeByteArray(SectionD(), section)["D_Diag_Code[0]"].ValueAsString);
        }

        [Fact]
        public void EncodeTakesBareStringVectorNameAndVectorWithoutUnit()
        {
            var section = Load()["D"];
            section.Variables.First(x => x.VariableName == "D_Diag_Code").Unit = null;
            var convert = new MIVOTOConvert(true);
            var changes = new List<MIVOTOConvertDataChange>
            {
                new MIVOTOConvertDataChange("D_Tag", "FAN"),
                new MIVOTOConvertDataChange("D_Diag_Code[1]", "1026")
            };

            var back = convert.DecodeByteArray(convert.EncodeByteArray(changes, SectionD(), section), section);

            Assert.Equal("FAN", back["D_Tag"].ValueAsString);
            Assert.Equal("1026", back["D_Diag_Code[1]"].ValueAsString);
        }

        [Fact]
        public void NamesThatCompareEqualHashAlike()
        {
            var names = new HashSet<string>(new VariableNameComparer()) { "D_Tag", "D_Tag[]", "D_Diag_Code[0]", "D_Diag_Code[a]" };

            Assert.Equal(2, names.Count);
        }

        [Fact]
        public void HwCompatibilityReadsBackWhatWasSet()
        {
            var info = new ControllerInformationObject().SetHwCompatibility("0xA1000D09");

            Assert.Equal("0xA1000D09", info.HwCompatibilityNumber);
        }

        [Fact]
        public void BlocksWithANonComponentBlockGiveAnEmptyResult()
        {
            var write = new byte[] { 0, 6, 0x80, 0x01, 0, 0, 0, 0x10, 0, 0x02, 0 };

            var result = ComponentElinkBlockData.Parse(new List<byte[]> { write, new byte[11] });

            Assert.Empty(result.Data);
        }

        private class Layer : ProtocolLayer { }

        [Fact]
        public void RemovingTheBottomLayerMovesLowestLayerUp()
        {
            var stack = new ProtocolStack2();
            var top = new Layer();
            var bottom = new Layer();
            stack.AddProtocolLayer(top, ProtocolPosition.TOP, null);
            stack.AddProtocolLayer(bottom, ProtocolPosition.BELOW, top);

            stack.RemoveProtocolLayer(bottom);

            Assert.Same(top, stack.LowestLayer);
        }

        [Fact]
        public void DecodeMarksAVariableOutsideTheBlockAsError()
        {
            var values = new MIVOTOConvert(true).DecodeByteArray(new byte[20], Load()["D"]);

            Assert.Equal("0", values["D_Diag_Code[1]"].ValueAsString);
            Assert.True(double.IsNaN(values["Error D_Diag_Recent_Time"].ValueAsNumber));
            Assert.Throws<System.DataMisalignedException>(() => new MIVOTOConvert(true).EncodeByteArray(new List<MIVOTOConvertDataChange>(), new byte[20], Load()["D"]));
        }
    }
}

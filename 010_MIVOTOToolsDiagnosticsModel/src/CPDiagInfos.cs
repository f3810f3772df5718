using System.IO;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
namespace MIVOTO.Tools.Diagnostics.Model
{


    public class CPDiagInfos
    {
        public List<CPDiagnosticCodeInfo> Diags { get; set; }

        public CPDiagnosticCodeInfo GetDiagDetailInfo(int primary, int secondary)
        {
            // D2 pads each number to at least two digits, so primary 3 and secondary 7 give
            // "03-07"; values of 100 or more produce wider parts and cannot match a two-digit
            // code.
            string codeString = string.Format("{0:D2}-{1:D2}", primary, secondary);
            // Find the exact match for the given diag codes.
            return Diags.FirstOrDefault(x => x.Code == codeString);
        }


        /// <summary>
        /// Reads the diagnostic code JSON and parses it into a diagnostic info structure.
        /// </summary>
        /// <param name="cpNumStream">Diagnostic code JSON in Stream format</param>
        public static CPDiagInfos Load(Stream cpNumStream)
        {
            using (var reader = new StreamReader(cpNumStream))
            {
                var jSerializer = new JsonSerializer();
                // Returns null for an empty stream.
                return (CPDiagInfos) jSerializer.Deserialize(reader, typeof(CPDiagInfos));
            }
        }

        /// <summary>
        /// Reads the diagnostic code JSON and parses it into a diagnostic info structure.
        /// </summary>
        /// <param name="filePath">Path to the diagnostic code JSON</param>
        public static CPDiagInfos Load(string filePath)
        {
            using (var reader = new StreamReader(filePath))
            {
                // Disposing the inner reader also disposes the file stream.
                return Load(reader.BaseStream);
            }
        }
    }
}

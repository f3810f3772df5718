/*
 * Loads a JSON table of diagnostic descriptions and looks up the entry for a primary and secondary
 * code pair. When there is no exact entry it falls back to a shared entry or to an unknown
 * placeholder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace MIVOTO.Core.Data.Diagnostics.Info
{
    public class DiagInfo
    {
        public int primary { get; set; }
        public int secondary { get; set; }
        public string source { get; set; }
        public string description { get; set; }
    }

    public class DiagInfos
    {
        public DiagInfo[] Diags { get; set; }

        public static DiagInfos Load(Stream stream)
        {
            // Disposing the reader also closes the caller's stream.
            using (var reader = new StreamReader(stream))
            {
                var serializer = new JsonSerializer();
                return (DiagInfos) serializer.Deserialize(reader, typeof(DiagInfos));
            }
        }

        public static DiagInfos Load(string filePath)
        {
            using (var fileStream = new FileStream(filePath, FileMode.Open))
            {
                return Load(fileStream);
            }
        }

        public DiagInfo GetDiagDetailInfo(int primary, int secondary)
        {
            var info = new DiagInfo();
            IEnumerable<DiagInfo> filteredInfo = Diags.Where(d => d.primary == primary);

            // Several entries share this primary, so the secondary must match, and the result can
            // be null when none does.
            if (filteredInfo.Count() > 1)
            {
                info = filteredInfo.FirstOrDefault(p => p.secondary == secondary);

                if (info == null && primary == 1)
                {
                    //Hack - if we didn't find a specific match (for things like vanguard 01-11) default to 01-00 if possible
                    info = filteredInfo.FirstOrDefault(p => p.secondary == 0);
                }
            }
            else
            {
                // With zero or one entry, a single entry stands for every secondary. It is copied
                // with the requested secondary, so source "X" asked for secondary 7 becomes "X 7".
                DiagInfo entry = filteredInfo.FirstOrDefault();

                if (entry != null)
                {
                    info.primary = entry.primary;
                    info.secondary = secondary;
                    info.description = entry.description;
                    info.source = $"{entry.source} {secondary}";
                }
                else
                {
                    // When there is no entry for this primary, a placeholder is returned that
                    // keeps the requested codes.
                    info.primary = primary;
                    info.secondary = secondary;
                    info.description = "Unknown.  Contact MIVOTO.";
                    info.source = "Unknown Diagnostic.";
                }
            }

            return info;
        }
    }
}

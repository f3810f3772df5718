/*
 * Links one histogram name to one accumulator name; Relationships reads these from Histo_Accum
 * elements.
 */
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    public class HistoAccum
    {
        public string Histo { get; set; }
        public string Accum { get; set; }

    }
}

/*
 * Name-only records read by Relationships: histogram with event and in-control names, and
 * histogram with CrEvent and CrActive names.
 */
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    public class HistoEventInControl
    {
        public string Histo { get; set; }
        public string Event { get; set; }
        public string InControl { get; set; }
    }

    public class HistoCrEventCrActive
    {
        public string Histo { get; set; }
        public string CrEvent { get; set; }
        public string CrActive { get; set; }
    }
}

/*
 * Cross-references between logged items, each kind read from repeated child elements: MultiHisto,
 * Histo_Accum, Histo_Event_InControl, Histo_CrEvent_CrActive and Event_Active.
 */
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    [System.Serializable]
    public class Relationships
    {
        [XmlElement(ElementName = "MultiHisto")]
        public MultiHisto[] MultiHistograms { get; set; }
        [XmlElement(ElementName = "Histo_Accum")]
        public HistoAccum[] HistoAccums { get; set; }
        [XmlElement(ElementName = "Histo_Event_InControl")]
        public HistoEventInControl[] HistEventsInControl { get; set; }
        [XmlElement(ElementName = "Histo_CrEvent_CrActive")]
        public HistoCrEventCrActive[] HistoCrEventsCrActive { get; set; }
        [XmlElement(ElementName = "Event_Active")]
        public EventActiveRel[] EventsActive { get; set; }
    }
}

/*
 * Container that the XML serializer fills with nine kinds of logged items, each kept as a flat
 * array of repeated child elements named by its XmlElement attribute. Events and Actives share the
 * StandAlone type, and ValueAccums and TimeAccums share StandAloneAccum, so only the element name
 * tells them apart.
 */
using System.Xml.Serialization;

namespace MIVOTO.Core.Data
{
    public class HatItems
    {
        private HistoIrreg[] _histoIrregs;
        private HistoEqual[] _histoEquals;
        private HistoEnum[] _histoEnums;
        private EventActive[] _eventActives;
        private Accumulator[] _accumulators;
        private StandAlone[] _events;
        private StandAlone[] _actives;
        private StandAloneAccum[] _valAccums;
        private StandAloneAccum[] _timeAccums;

        [XmlElement("HistoIrreg")]
        public HistoIrreg[] HistoIrregs
        {
            // Every getter swaps a null array for an empty one and stores it. Callers can
            // therefore iterate without null checks even when the XML had none of those elements.
            // A later set to null is again replaced on the next get.
            get { return _histoIrregs ?? (_histoIrregs = new HistoIrreg[0]); }
            set { _histoIrregs = value; }
        }

        [XmlElement("Event")]
        public StandAlone[] Events
        {
            get { return _events ?? (_events = new StandAlone[0]); }
            set { _events = value; }
        }

        [XmlElement("ValueAccum")]
        public StandAloneAccum[] ValueAccums
        {
            get { return _valAccums ?? (_valAccums = new StandAloneAccum[0]); }
            set { _valAccums = value; }
        }

        [XmlElement("TimeAccum")]
        public StandAloneAccum[] TimeAccums
        {
            get { return _timeAccums ?? (_timeAccums = new StandAloneAccum[0]); }
            set { _timeAccums = value; }
        }

        [XmlElement("Active")]
        public StandAlone[] Actives
        {
            get { return _actives ?? (_actives = new StandAlone[0]); }
            set { _actives = value; }
        }

        [XmlElement("HistoEqual")]
        public HistoEqual[] HistoEquals
        {
            get { return _histoEquals ?? (_histoEquals = new HistoEqual[0]); }
            set { _histoEquals = value; }
        }

        [XmlElement("HistoEnum")]
        public HistoEnum[] HistoEnums
        {
            get { return _histoEnums ?? (_histoEnums = new HistoEnum[0]); }
            set { _histoEnums = value; }
        }

        [XmlElement("EventActive")]
        public EventActive[] EventActives
        {
            get { return _eventActives ?? (_eventActives = new EventActive[0]); }
            set { _eventActives = value; }
        }

        [XmlElement("Accumulator")]
        public Accumulator[] Accumulators
        {
            get { return _accumulators ?? (_accumulators = new Accumulator[0]); }
            set { _accumulators = value; }
        }
    }
}

/*
 * Wraps a diagnostic state enum. Parse builds one from the low three bits of a raw value.
 */
using System;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data.Diagnostics
{
    [Serializable]
    [XmlRoot]
    public class State
    {
        public State(StateEnum value)
        {
            Value = value;
        }

        public State()
        {
            Value = StateEnum.Invalid;
        }

        public StateEnum Value { get; set; }

        public static State Parse(uint val)
        {
            // Masking gives 0 to 7; 0x0D gives 5, which is Pending, and 7 has no named member.
            return new State((StateEnum) (val & 0x7));
        }

        public enum StateEnum { Invalid, History, Active, PreviousActive, ReconfirmingActive, Pending, PreviousPending }
    }
}

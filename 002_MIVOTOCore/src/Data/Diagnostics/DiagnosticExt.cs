/*
 * Extends the base diagnostic with a state and with pending, history and counter fields for XML
 * storage. Each TimeSpan is marked XmlIgnore and carried instead by a hidden string twin that
 * writes xs:duration text and reads it back, so the serializer only sees strings.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data.Diagnostics
{
    [Serializable]
    [XmlRoot]
    public class DiagnosticExt : DiagnosticBase
    {
        [XmlElement]
        public State State { get; set; } = new State();

        [XmlElement]
        public int PendingCounts { get; set; }

        [XmlIgnore]
        public TimeSpan PendingFirstTime { get; set; }

        /// <summary>
        /// Hidden from designers and IntelliSense. The getter formats the time, so 90 seconds
        /// becomes "PT1M30S". The setter maps null or empty text to TimeSpan.Zero, and malformed
        /// text throws from XmlConvert.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), XmlElement("PendingFirstTime", DataType = "duration")]
        public string PendingFirstTimeString
        {
            get
            {
                return XmlConvert.ToString(PendingFirstTime);
            }
            set
            {
                PendingFirstTime = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value);
            }
        }

        [XmlIgnore]
        public TimeSpan PendingRecentTime { get; set; }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), XmlElement("PendingRecentTime", DataType = "duration")]
        public string PendingRecentTimeString
        {
            get
            {
                return XmlConvert.ToString(PendingRecentTime);
            }
            set
            {
                PendingRecentTime = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value);
            }
        }

        [XmlElement]
        public int HistPendingCounts { get; set; }

        [XmlIgnore]
        public TimeSpan HistPendingFirstTime { get; set; }

        /// <summary>
        /// Follows the same format and empty-text rule as the two pending time strings above.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), XmlElement("HistPendingFirstTime", DataType = "duration")]
        public string HistPendingFirstTimeString
        {
            get
            {
                return XmlConvert.ToString(HistPendingFirstTime);
            }
            set
            {
                HistPendingFirstTime = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value);
            }
        }

        [XmlElement]
        public long ServiceTimeCounter { get; set; }

        [XmlElement]
        public int ActiveTimeCounter { get; set; }

        [XmlElement]
        public int ActiveIgnCounter { get; set; }
    }
}

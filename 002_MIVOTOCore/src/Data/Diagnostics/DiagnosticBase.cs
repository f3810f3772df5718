/*
 * Holds one diagnostic record for XML serialization, as the abstract base of Diagnostic and
 * DiagnosticExt. Its counts, clock values and fault code are written directly as elements. Each
 * TimeSpan value is kept out of the XML and mirrored by a string property. That string property
 * writes and reads the value as an xs:duration under the TimeSpan's own element name, so the XML
 * shows names like Duration and RecentTime.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data.Diagnostics
{
    /// <summary>
    /// Registers the derived types so XmlSerializer can write and read them wherever a
    /// DiagnosticBase is declared, marking each with xsi:type.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(Diagnostic))]
    [XmlInclude(typeof(DiagnosticExt))]
    [XmlRoot]
    public abstract class DiagnosticBase : IDiagnosticBase
    {
        /// <summary>
        /// XmlSerializer calls this constructor before it fills in elements, so FaultCode stays
        /// non-null even when the XML has no FaultCode element.
        /// </summary>
        public DiagnosticBase()
        {
            FaultCode = new FaultCode();
        }

        [XmlElement] public FaultCode FaultCode { get; set; }

        [XmlElement]
        public int Count { get; set; }


        /// <summary>
        /// XmlSerializer does not write a TimeSpan as an xs:duration, so this value is skipped and
        /// RecentDurationString carries it instead.
        /// </summary>
        [XmlIgnore]
        public TimeSpan RecentDuration { get; set; } = TimeSpan.Zero;


        /// <summary>
        /// Hidden from designers and IntelliSense because it exists only as the serialized form of
        /// RecentDuration.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        [XmlElement(DataType = "duration", ElementName = "RecentDuration")]
        public string RecentDurationString
        {
            get => XmlConvert.ToString(RecentDuration);
            // Null or empty text becomes zero; otherwise the xs:duration is parsed, so "PT1M30S"
            // gives 90 seconds, and text that is not a valid duration makes XmlConvert throw.
            set => RecentDuration = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value);
        }

        [XmlIgnore]
        public TimeSpan RecentTime { get; set; } = TimeSpan.Zero;

     
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        [XmlElement(DataType = "duration", ElementName = "RecentTime")]
        public string RecentTimeString
        {
            get => XmlConvert.ToString(RecentTime);
            set => RecentTime = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value);
        }

        [XmlIgnore]
        public TimeSpan Duration { get; set; } = TimeSpan.Zero;

      
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        [XmlElement(DataType = "duration", ElementName = "Duration")]
        public string DurationString
        {
            get => XmlConvert.ToString(Duration);
            set => Duration = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value);
        }

        [XmlElement]
        public DateTime EcuFirstClock { get; set; }

        [XmlElement]
        public DateTime EcuHistFirstClock { get; set; }


        [XmlElement]
        public DateTime EcuRecentClock { get; set; }
     

        [XmlIgnore]
        public TimeSpan FirstTime { get; set; } = TimeSpan.Zero;

        
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        [XmlElement(DataType = "duration", ElementName = "FirstTime")]
        public string FirstTimeString
        {
            get => XmlConvert.ToString(FirstTime);
            set => FirstTime = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value);
        }

        [XmlIgnore]
        public TimeSpan HistFirstTime { get; set; } = TimeSpan.Zero;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        [XmlElement(DataType = "duration", ElementName = "HistFirstTime")]
        public string HistFirstTimeString
        {
            get => XmlConvert.ToString(HistFirstTime);
            set => HistFirstTime = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value);
        }

        /// <summary>
        /// Like the other TimeSpan values, this is set from XML only through its string twin, which
        /// maps empty text to zero.
        /// </summary>
        [XmlIgnore]
        public TimeSpan HistDuration { get; set; } = TimeSpan.Zero;

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        [XmlElement(DataType = "duration", ElementName = "HistDuration")]
        public string HistDurationString
        {
            get => XmlConvert.ToString(HistDuration);
            set => HistDuration = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value);
        }

        [XmlElement]
        public int HistCount { get; set; }

    }
}

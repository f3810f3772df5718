namespace MIVOTO.Data.History {

    /// <summary>
    /// A histogram's variable name, e.g. "HeatHours_Histo[0]": Name is the text before the
    /// index, FullName the whole.
    /// </summary>
    public class HistogramVariableName {
        public HistogramVariableName(string fullName) {
            FullName = fullName;
            Name = fullName.Split('[')[0];
        }

        public string Name { get; }
        public string FullName { get; }
    }

    /// <summary>
    /// One bin of a histogram: its edge and label, its count and the percentages worked out from
    /// all bins.
    /// </summary>
    public class HistogramData {
        public string XValue { get; set; }
        public string XName { get; set; }
        public string InvXName { get; set; }
        public double YValue { get; set; }
        public double Percent { get; set; }
        public double CumulativePct { get; set; }
        public double InvCumulativePct { get; set; }
    }

    /// <summary>
    /// A histogram that is a single value.
    /// </summary>
    public class HistogramScalarData {
        public string ScalarName { get; set; }
        public double ScalarValue { get; set; }
    }
}

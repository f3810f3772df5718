using System.Globalization;
using System.Linq;
using MIVOTO.Core.Data;
using MIVOTO.Data.History;
using Xunit;

namespace MIVOTO.Tests.History
{
    public class HistogramTests
    {
        private static MIVOTOConvertReturnDictionary Values(params (string, double)[] values)
        {
            var dictionary = new MIVOTOConvertReturnDictionary();
            foreach (var (name, value) in values)
            {
                dictionary.Add(name, new MIVOTOConvertReturn(value.ToString(CultureInfo.InvariantCulture), value));
            }
            return dictionary;
        }

        [Fact]
        public void IrregularHistogramLabelsBinsAndWorksOutPercentages()
        {
            var edges = Values(("C_TempHistoIrreg_Edge[0]", 10), ("C_TempHistoIrreg_Edge[1]", 20));
            var counts = Values(("H_TempHistoIrreg[0]", 1), ("H_TempHistoIrreg[1]", 3), ("H_TempHistoIrreg[2]", 6));

            var histogram = new Histogram(edges, counts, new HistogramVariableName("TempHistoIrreg[0]"), CultureInfo.InvariantCulture);

            Assert.Equal(HistogramType.Irregular, histogram.HistogramType);
            Assert.Equal("TempHistoIrreg", histogram.HistogramName);
            Assert.Equal(10, histogram.TotalHours);
            Assert.Equal(new[] { "<=10", "<=20", ">20" }, histogram.HistogramData.Select(x => x.XName));
            Assert.Equal(new[] { "<=10", ">10", ">20" }, histogram.HistogramData.Select(x => x.InvXName));
            Assert.Equal(new double[] { 10, 40, 100 }, histogram.HistogramData.Select(x => x.CumulativePct));
            Assert.Equal(new double[] { 100, 90, 60 }, histogram.HistogramData.Select(x => x.InvCumulativePct));
        }

        [Fact]
        public void OtherHistogramKindsLabelTheirBins()
        {
            var startDelta = new Histogram(Values(("FanHistoSm_Start", 10), ("FanHistoSm_Delta", 5)), Values(("FanHistoSm[0]", 1), ("FanHistoSm[1]", 1), ("FanHistoSm[2]", 2)), new HistogramVariableName("FanHistoSm"), CultureInfo.InvariantCulture);
            var original = new Histogram(Values(("Heat_Histo[0]", 50), ("HeatX_Histo[0]", 9)), Values(("Heat_Histo[0]", 2), ("Heat_Histo[1]", 2), ("HeatX_Histo[0]", 7)), new HistogramVariableName("Heat_Histo[0]"), CultureInfo.InvariantCulture);
            var bins = new Histogram(Values(), Values(("InControl[0]", 1), ("InControl[1]", 1), ("InControl[2]", 1), ("InControl[3]", 1)), new HistogramVariableName("InControl"), CultureInfo.InvariantCulture);
            var scalar = new Histogram(Values(), Values(("AccumRun[0]", 7)), new HistogramVariableName("AccumRun"), CultureInfo.InvariantCulture);

            Assert.Equal(new[] { "<=10", "<=15", ">15" }, startDelta.HistogramData.Select(x => x.XName));
            Assert.Equal(new[] { "<=50", ">50" }, original.HistogramData.Select(x => x.XName));
            Assert.Equal(new[] { "0", "1", "2", "1+2" }, bins.HistogramData.Select(x => x.XName));
            Assert.Equal("AccumRun" + CultureInfo.InvariantCulture.TextInfo.ListSeparator + "7", scalar.ToString(CultureInfo.InvariantCulture).Split('\n')[1]);
        }
    }
}

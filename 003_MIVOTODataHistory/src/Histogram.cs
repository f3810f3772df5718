/*
 * Builds one histogram from two variable dictionaries: yDictionary holds the bin counts and
 * xDictionary the bin boundaries. The constructor does all the work in order. DetermineType picks
 * the layout from substrings of the histogram name. ParseHistograms gathers the Y bins, labels
 * them according to that layout and then computes totals and percentages, and ParseScalars handles
 * names that denote a single value. After construction the object is only read, through its
 * properties and through ToString and ToSimpleCsvString. Bin labels use the constructor's culture,
 * while counts and percentages use the culture passed to each formatter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using c = MIVOTO.Core.Data;
using globalization = System.Globalization;
using text = System.Text;

namespace MIVOTO.Data.History {

    public class Histogram {
        private readonly c::MIVOTOConvertReturnDictionary _xDictionary;
        private readonly c::MIVOTOConvertReturnDictionary _yDictionary;
        private readonly HistogramVariableName _yDataHistoName;
        private HistogramType _histogramType;

        private double _totalHours = 0;
        public double TotalHours { get { return _totalHours; } }

        public HistogramType HistogramType { get { return _histogramType; } }
        public List<HistogramData> HistogramData { get { return _histogram; } }
        public string HistogramName { get { return this._yDataHistoName.Name; } }

        public Histogram(c::MIVOTOConvertReturnDictionary xDictionary, c::MIVOTOConvertReturnDictionary yDictionary, HistogramVariableName yDataHistoName) : this(xDictionary, yDictionary, yDataHistoName, globalization::CultureInfo.CurrentCulture) { }

        private readonly List<HistogramData> _histogram = new List<HistogramData>();
        private readonly List<HistogramScalarData> _histogramScalars = new List<HistogramScalarData>();
        /// <summary>
        /// The constructor always replaces this en-US initializer with its culture argument, which
        /// formats X labels only.
        /// </summary>
        private globalization::CultureInfo _culture = new globalization::CultureInfo("en-US");

        /// <param name="yDataHistoName">Name of Y histogram, i.e. "HeatHours_Histo[0]" or "RestingCyclesHistIrreg[2]"</param>
        /// <param name="cultureInfo">Culture to be used for formatting data, i.e. for French use CultureInfo.GetCultureInfo(new System.Globalization.CultureInfo("fr-FR").LCID)</param>
        public Histogram(c::MIVOTOConvertReturnDictionary xDictionary, c::MIVOTOConvertReturnDictionary yDictionary, HistogramVariableName yDataHistoName, globalization::CultureInfo cultureInfo) {
            _xDictionary = xDictionary;
            _yDictionary = yDictionary;
            _yDataHistoName = yDataHistoName;
            _culture = cultureInfo;
            DetermineType();
            ParseHistograms();
            ParseScalars();
        }

        void ParseScalars() {
            if (this.HistogramType == HistogramType.Scalar) {
                // Takes the first key that contains the full name; First throws if none matches,
                // so a Scalar name must have its value in yDictionary.
                var key = _yDictionary.Keys.Where(x => x.Contains(_yDataHistoName.FullName)).First();
                var yValue = _yDictionary[key].ValueAsNumber;
                this._histogramScalars.Add(new HistogramScalarData() { ScalarName = _yDataHistoName.FullName, ScalarValue = yValue });
            }
        }

        void ParseHistograms() {
            List<string> yKeys;
            // OriginalCS20 keeps only keys that contain Name followed by "[" and whose text before
            // the bracket yields the same Name, so a longer variable name that merely contains
            // this one is not mixed in; other types match on a plain substring.
            if (HistogramType == HistogramType.OriginalCS20)
            {
                yKeys = _yDictionary.Keys.Where(x => x.Contains(_yDataHistoName.Name + "[")) //StustokHeartbeatsOverTemperature_Histo[0]
                    .Select(x => new { x, beforeBracket = new HistogramVariableName(x.Split('[')[0]).Name }) //StustokHeartbeatsOverTemperature_Histo
                    .Where(x => x.beforeBracket.Equals(_yDataHistoName.Name))
                    .Select(x => x.x)
                    .ToList();
            }
            else
            {
                yKeys = _yDictionary.Keys.Where(x => x.Contains(_yDataHistoName.Name)).ToList();
            }

            // Bins follow the order in which the dictionary enumerates the matching keys, and the
            // X labelling below pairs them with X keys by that same position.
            foreach (var yKey in yKeys) {
                _histogram.Add(new HistogramData { YValue = _yDictionary[yKey].ValueAsNumber });
            }

            // Scalar gets no X labels but still goes through the aggregate step below.
            if (HistogramType == HistogramType.Irregular || HistogramType == HistogramType.StartDeltaVector) {
                var xKeys = _xDictionary.Keys.Where(x => x.Contains(_yDataHistoName.Name)).ToList();
                if (HistogramType == HistogramType.Irregular) {
                    ProcessIrregularHistogram(xKeys);
                }
                else {
                    ProcessStdHistogram(xKeys);
                }
            }
            else if (this.HistogramType == HistogramType.JustBins) {
                this.ProcessCntrlHistogram();
            }
            else if (this.HistogramType == HistogramType.OriginalCS20) {
                List<string> xKeys = _xDictionary.Keys.Where(x => x.Contains(_yDataHistoName.Name + "[")) //StustokHeartbeatsOverTemperature_Histo[0]
                    .Select(x => new { x, beforeBracket = new HistogramVariableName(x.Split('[')[0]).Name }) //StustokHeartbeatsOverTemperature_Histo
                    .Where(x => x.beforeBracket.Equals(_yDataHistoName.Name))
                    .Select(x => x.x)
                    .ToList();
                ProcessOriginalFormatHistogram(xKeys);
            }

            CalculateAgregateData();
        }

        private void ProcessCntrlHistogram() {
            var i = 0;
            foreach (var histo in this._histogram) {
                histo.XValue = this.GetInControlHistoName(i, this._histogram.Count);
                histo.XName = this.GetInControlHistoName(i, this._histogram.Count);
                i++;
            }
        }

        /// <summary>
        /// Labels an in-control bin by the set bits of its index, numbered from 1 and joined with
        /// "+"; index 0 gives "0". For length 8, log2 is 3, so bits 0 to 2 are tested and index 5
        /// (binary 101) gives "1+3". A length that is not a power of two rounds the bit count up,
        /// e.g. 6 tests 3 bits.
        /// </summary>
        private string GetInControlHistoName(int index, int lenght) {
            var name = new text::StringBuilder();
            var binNum = Math.Log(lenght, 2);
            for (int i = 0; i < binNum; i ++)
            {
                var mask = (int)(Math.Pow(2, i)); 
                if ((index & mask) == mask)
                {
                    if(name.Length > 0)
                    {
                        name.Append("+");
                    }
                    name.Append(i+1);
                }
            }

            if(name.Length == 0)
            {
                name.Append("0");
            }
            return name.ToString();
        }

        /// <summary>
        /// Evenly spaced boundaries: bin k before the last is labelled "&lt;=" start + k*delta, and
        /// the last bin reuses the previous boundary with "&gt;". With start 20, delta 10 and 4
        /// bins, the labels are &lt;=20, &lt;=30, &lt;=40, &gt;40. Start and Delta come from the
        /// first X keys that contain those words.
        /// </summary>
        private void ProcessStdHistogram(IEnumerable<string> xKeys) {
            int index = 0;
            var start = this._xDictionary[xKeys.Where(x => x.Contains("Start")).First()].ValueAsNumber;
            var delta = this._xDictionary[xKeys.Where(x => x.Contains("Delta")).First()].ValueAsNumber;
            foreach (var histo in this._histogram) {
                if (index < this._histogram.Count - 1) {
                    var number = start + (delta * index);
                    var tag = number.ToString(this._culture);
                    histo.XValue = tag;
                    histo.XName = "<=" + tag;
                }
                else {
                    var number = start + (delta * (index - 1));
                    var tag = number.ToString(this._culture);
                    histo.XValue = tag;
                    histo.XName = ">" + tag;
                }
                index++;
            }
        }

        /// <summary>
        /// Boundaries come from xKeys by position, so at least Count-1 of them are needed; the last
        /// bin repeats boundary Count-2 with "&gt;".
        /// </summary>
        private void ProcessIrregularHistogram(List<string> xKeys) {
            int index = 0;
            foreach (var histo in this._histogram) {
                if (index < this._histogram.Count - 1) {
                    var data = this._xDictionary[xKeys[index]].ValueAsNumber.ToString(this._culture);
                    histo.XValue = data;
                    histo.XName = "<=" + data;
                }
                else {
                    var data = this._xDictionary[xKeys[index - 1]].ValueAsNumber.ToString(this._culture);
                    histo.XValue = data;
                    histo.XName = ">" + data;
                }
                index++;
            }
        }

        /// <summary>
        /// Uses the same labelling as the irregular case; the catch rethrows the exception
        /// unchanged.
        /// </summary>
        private void ProcessOriginalFormatHistogram(List<string> xKeys) {
            int index = 0;
            try
            {
                foreach (var histo in this._histogram)
                {
                    if (index < this._histogram.Count - 1)
                    {
                        var data = this._xDictionary[xKeys[index]].ValueAsNumber.ToString(this._culture);
                        histo.XValue = data;
                        histo.XName = "<=" + histo.XValue;
                    }
                    else
                    {
                        var data = this._xDictionary[xKeys[index - 1]].ValueAsNumber.ToString(this._culture);
                        histo.XValue = data;
                        histo.XName = ">" + histo.XValue;
                    }
                    index++;
                }
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// With counts 1, 2, 3, 4 (total 10), Percent is 10, 20, 30, 40 and CumulativePct is 10,
        /// 30, 60, 100.
        /// </summary>
        private void CalculateAgregateData() {

            // Percent divides by this sum. If every count is zero, every percentage is 0.
            _totalHours = _histogram.Sum(x => x.YValue);

            double cumPct = 0;

            var count = 0;
            foreach (var histo in this._histogram)
            {
                histo.Percent = _totalHours == 0 ? 0 : (histo.YValue / _totalHours) * 100;
                cumPct += histo.Percent;
                histo.CumulativePct = cumPct;
                // InvXName labels the first bin "<=" its own boundary and each later bin ">" the
                // previous bin's boundary, e.g. <=20, >20, >30, >40.
                if (count == 0)
                {
                    histo.InvXName = "<=" + histo.XValue;
                }
                else
                {
                    histo.InvXName = ">" + this._histogram[count - 1].XValue;
                }
                count++;
            }

            // Reversing lets the second pass sum from the last bin down, so InvCumulativePct is
            // the share at or above each bin (100, 90, 70, 40 for the example above); the second
            // Reverse restores the original order for callers.
            this._histogram.Reverse();
            cumPct = 0;

            foreach (var histo in this._histogram)
            {
                cumPct += histo.Percent;
                histo.InvCumulativePct = cumPct;
            }

            this._histogram.Reverse();
        }

        /// <summary>
        /// The rules are tried in this order and the first match wins, so a name containing both
        /// "HistoIrreg" and "InControl" is Irregular. "_Histo" must end the name, while the scalar
        /// rules test prefixes.
        /// </summary>
        private void DetermineType() {
            if (_yDataHistoName.Name.Contains("HistoIrreg")) {
                _histogramType = HistogramType.Irregular;
            }
            else if (_yDataHistoName.Name.Contains("HistoSm") || _yDataHistoName.Name.Contains("HistoMed")) {
                _histogramType = HistogramType.StartDeltaVector;
            }
            else if (_yDataHistoName.Name.Contains("InControl")) {
                _histogramType = HistogramType.JustBins;
            }
            else if (_yDataHistoName.Name.EndsWith("_Histo")) {
                _histogramType = HistogramType.OriginalCS20;
            }
            else if (_yDataHistoName.Name.StartsWith("Accum") || _yDataHistoName.Name.StartsWith("MinAll") || _yDataHistoName.Name.StartsWith("MaxAll") || _yDataHistoName.Name.StartsWith("Events") || _yDataHistoName.Name.StartsWith("Active")) {
                _histogramType = HistogramType.Scalar;
            }
        }

        public string ToSimpleCsvString() {
            return ToSimpleCsvString(globalization::CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Writes the name and two blank lines, then one line per bin: XName, the culture's list
        /// separator and the count.
        /// </summary>
        public string ToSimpleCsvString(globalization::CultureInfo cultureInfo) {
            var ret = new text::StringBuilder();

            ret.AppendLine(this.HistogramName);
            ret.AppendLine();
            ret.AppendLine();

            foreach (var histo in this._histogram) {
                ret.Append(histo.XName + cultureInfo.TextInfo.ListSeparator);
                ret.Append(histo.YValue.ToString(cultureInfo));
                ret.AppendLine();
            }

            return ret.ToString();
        }

        public override string ToString() {
            return ToString(globalization::CultureInfo.CurrentCulture);
        }

        public virtual string ToString(globalization::CultureInfo cultureInfo) {
            var ret = new text::StringBuilder();
            var sep = cultureInfo.TextInfo.ListSeparator;
            ret.AppendLine(this.HistogramName);

            // JustBins bins have the same text in XValue and XName, so the compact layout prints
            // only Bin, Hours and Pct; other layouts add the boundary value, the cumulative column
            // and the inverse columns.
            bool full = this._histogramType != HistogramType.JustBins;
            if (this.HistogramType != HistogramType.Scalar) {
                ret.AppendLine(full ? "Bin" + sep + "Bin" + sep + "Hours" + sep + "Pct" + sep + "CumPct" + sep + "Bin" + sep + "InvCumPct" : "Bin" + sep + "Hours" + sep + "Pct");

                foreach (var histo in this._histogram) {
                    if (full) {
                        ret.Append(histo.XValue + sep);
                    }
                    ret.Append(histo.XName + sep);
                    ret.Append(histo.YValue.ToString(cultureInfo) + sep);
                    ret.Append(histo.Percent.ToString(cultureInfo) + sep);
                    if (full) {
                        ret.Append(histo.CumulativePct.ToString(cultureInfo) + sep);
                        ret.Append(histo.InvXName + sep);
                        ret.Append(histo.InvCumulativePct.ToString(cultureInfo));
                    }
                    ret.AppendLine();
                }
                // The footer lines put "----" and the total under the Hours column by adding one
                // empty cell for each column before it.
                ret.AppendLine(full ? sep + sep + "----" : sep + "----");
                ret.AppendLine((full ? "totHrs:" + sep + sep : "totHrs:" + sep) + TotalHours.ToString(cultureInfo));
                ret.AppendLine();
            }
            else if (this.HistogramType == HistogramType.Scalar) {
                // Each scalar entry is written as name, separator and value with no line break;
                // ParseScalars adds at most one.
                foreach (var histo in this._histogramScalars) {
                    ret.Append(histo.ScalarName);
                    ret.Append(sep);
                    ret.Append(histo.ScalarValue.ToString(cultureInfo));
                }
            }
            return ret.ToString();
        }
    }
}

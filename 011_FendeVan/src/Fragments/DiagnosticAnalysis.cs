/*
 * Shows statistics for one diagnostic and a gauge drawn with Skia. OnCreateView writes the total
 * hours, occurrence count, times since the last and first occurrence, and percent active into text
 * views, then subscribes OnPaintSurface. That handler passes the canvas, a density-scaled size and
 * the same diagnostic to a DiagGauge, and OnDestroy unsubscribes it.
 */
using Android.App;
using Android.OS;
using Android.Preferences;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using MIVOTO.Tools.Diagnostics.Diagnostics;
using MIVOTO.Tools.Diagnostics.DiagGauge;
using FendeVan.Adapters;
using Java.Text;
using Newtonsoft.Json;
using SkiaSharp;
using SkiaSharp.Views.Android;
using System.Linq.Expressions;

using R = EMPocket2._0.Droid.Resource;

namespace FendeVan.Fragments
{
    public class DiagnosticAnalysis : Android.Support.V4.App.Fragment
    {
        private readonly DiagnosticInfo _diagnosticInfo;
        private readonly DiagGauge _gauge;
        private SKCanvasView _skiaView;

        public DiagnosticAnalysis(DiagnosticInfo diag)
        {
            _diagnosticInfo = diag;
            _gauge = new DiagGauge();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override void OnDestroy()
        {
            _skiaView.PaintSurface -= OnPaintSurface;
            base.OnDestroy();
        }

        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var density = this.Resources.DisplayMetrics.Density;

            SKCanvas canvas = e.Surface.Canvas;
            // Pixel size is divided by density, so a 600 by 400 pixel surface at density 2 gives
            // the gauge a 300 by 200 size.
            SKSize size = new SKSize(e.Info.Width / density, e.Info.Height / density);

            _gauge.UpdateGauge(density, canvas, size, _diagnosticInfo);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(R.Layout.layout_diag_analysis, container, false);

            var totalHours = view.FindViewById<TextView>(R.Id.diagAnalysisTotalHoursValue);
            var count = view.FindViewById<TextView>(R.Id.diagAnalysisOccuranceCount);
            var sinceLast = view.FindViewById<TextView>(R.Id.diagAnalysisTimeSinceLast);
            var sinceFirst = view.FindViewById<TextView>(R.Id.diagAnalysisTimeSinceFirst);
            var percentActive = view.FindViewById<TextView>(R.Id.diagAnalysisPercentActive);

            // Hours come from truncating TotalHours, so days fold into the hour count: 1 day, 2
            // hours, 3 minutes and 4 seconds reads "26:03:04".
            totalHours.Text = $"{(uint)_diagnosticInfo.CntrlHours.TotalHours}:{_diagnosticInfo.CntrlHours.Minutes:D2}:{_diagnosticInfo.CntrlHours.Seconds:D2}";
            count.Text = $"{_diagnosticInfo.Count}";
            // The same variable is reused for both elapsed times, which share the
            // hours:minutes:seconds format above.
            var time = _diagnosticInfo.TimeSinceLastOccurance;
            sinceLast.Text = $"{(uint)time.TotalHours}:{time.Minutes:D2}:{time.Seconds:D2}";
            time = _diagnosticInfo.TimeSinceFirstOccurance;
            sinceFirst.Text = $"{(uint)time.TotalHours}:{time.Minutes:D2}:{time.Seconds:D2}";
            // Two decimals are always shown, so 12.5 reads "12.50%".
            percentActive.Text = $"{_diagnosticInfo.PctTimeActive:F2}%";

            _skiaView = view.FindViewById<SKCanvasView>(R.Id.diagGaugeView);
            _skiaView.PaintSurface += OnPaintSurface;

            return view;
        }
    }
}

/*
 * Renders one diagnostic record as a SkiaSharp gauge. The top part is a horizontal timeline of
 * controller hours from "0h" to "(now)", with a bar from the first occurrence to the end of the
 * most recent one. Below it is a boxed history panel with text labels and a square-wave sketch of
 * how often and how long the fault was active. UpdateGauge scales and clears the canvas, then
 * hands off to DrawTimeline. DrawTimeline lays out the geometry from scaledSize and calls
 * DrawMultiLineText for each label and DrawPWM for the waveform.
 */
using MIVOTO.Tools.Diagnostics.Diagnostics;
using SkiaSharp;
using System;

namespace MIVOTO.Tools.Diagnostics.DiagGauge
{
    public class DiagGauge
    {
        /// <summary>
        /// Scaling happens first so every coordinate DrawTimeline computes is multiplied by scale;
        /// the scale stays on the canvas afterwards, since nothing here saves or restores it.
        /// </summary>
        public void UpdateGauge(double scale, SKCanvas canvas, SKSize scaledSize, DiagnosticInfo di)

        {
            // apply scale
            canvas.Scale((float)scale);

            // clear, set background color
            canvas.Clear(SKColors.White);

            DrawTimeline(canvas, scaledSize, di);
        }

        private void DrawTimeline(SKCanvas canvas, SKSize scaledSize, IDiagnosticInfo info)
        {
            var gridPaint = new SKPaint
            {
                Color = SKColor.Parse("#bdbdbd"),
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                StrokeWidth = 5
            };

            var gridLinePaint = new SKPaint
            {
                Color = SKColors.Black,
                Style = SKPaintStyle.Stroke,
                IsAntialias = true,
                StrokeWidth = 2,
                PathEffect = SKPathEffect.CreateDash(new float[] { 5, 5 }, 1)
            };

            var textPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                TextAlign = SKTextAlign.Left,
                Typeface = SKTypeface.FromFamilyName("Roboto"),
                TextSize = 20
            };

            // The timeline runs at y = 50 with a 20-unit margin at each end; with a width of 440
            // it spans x = 20 to 420, and the end caps are circles of radius 10.
            var pwmWidth = 20.0f;
            var pwmHeight = 50.0f;
            var start = new SKPoint(pwmWidth, pwmHeight);
            var end = new SKPoint(scaledSize.Width - pwmWidth, pwmHeight);
            canvas.DrawLine(start, end, gridPaint);
            canvas.DrawCircle(start, 10, gridPaint);
            canvas.DrawCircle(end, 10, gridPaint);

            textPaint.TextSize = 16;

            textPaint.TextAlign = SKTextAlign.Center;
            // Each end label is centred on its cap and raised one font spacing above the line.
            canvas.DrawText("0h", start.X, start.Y - textPaint.FontSpacing, textPaint);

            textPaint.TextAlign = SKTextAlign.Center;
            canvas.DrawText("(now)", end.X, end.Y - textPaint.FontSpacing, textPaint);

            var totCntrlHrs = info.CntrlHours.TotalHours;

            var width = end.X - start.X;

            // Times are mapped to x by their fraction of controller hours: with 100 controller
            // hours, FirstTime 25 h and a width of 400, first = 0.25 * 400 + 20 = 120; last maps
            // the end of the most recent occurrence (RecentTime + RecentDuration) the same way.
            var first = info.FirstTime.TotalHours / totCntrlHrs * width + start.X;
            var last = (info.RecentTime + info.RecentDuration).TotalHours / totCntrlHrs * width + start.X;

            var pwmOn = new SKRect((float)first, pwmHeight - 10, (float)last, pwmHeight + 10);
            canvas.DrawRect(pwmOn, gridPaint);

            var height = 0.35;
            var totHeight = scaledSize.Height * height;

            // The history box spans the full timeline width and runs from 35% to 65% of the canvas
            // height; the two dashed lines drawn next join the ends of the active bar to the box's
            // top corners.
            var pwmHistoryRect = new SKRect(start.X, (float)totHeight, end.X, (float)(totHeight + scaledSize.Height * 0.3));
            canvas.DrawRect(pwmHistoryRect, gridPaint);

            canvas.DrawLine(new SKPoint(pwmOn.Left, pwmOn.MidY), new SKPoint(pwmHistoryRect.Left, pwmHistoryRect.Top), gridLinePaint);
            canvas.DrawLine(new SKPoint(pwmOn.Right, pwmOn.MidY), new SKPoint(pwmHistoryRect.Right, pwmHistoryRect.Top), gridLinePaint);

            // Text height is a fifth of the box height and is shared by every label below; only
            // the alignment changes between calls.
            textPaint.TextSize = pwmHistoryRect.Height / 5;
            textPaint.TextAlign = SKTextAlign.Center;
            // DrawMultiLineText puts its first line one spacing below the given y, so labels
            // anchored at Bottom sit under the box and the one anchored at Top starts just inside
            // it.
            DrawMultiLineText($"Spanned\n{((info.TimeSinceFirstOccurance - info.TimeSinceLastOccurance).TotalHours):F0} hr", canvas, textPaint, pwmHistoryRect.MidX, pwmHistoryRect.Bottom);
            DrawMultiLineText($"{info.Count}x\nActive {info.PctTimeActive:F0}%", canvas, textPaint, pwmHistoryRect.MidX + pwmHistoryRect.MidX / 2, pwmHistoryRect.Top);

            var startHrsText = $"Started\n{info.TimeSinceFirstOccurance.TotalHours:F0} hr\nAgo";
            textPaint.TextAlign = SKTextAlign.Left;
            DrawMultiLineText(startHrsText, canvas, textPaint, pwmHistoryRect.Left, pwmHistoryRect.Bottom);

            var endHrsText = $"Ended\n{info.TimeSinceLastOccurance.TotalHours:F0} hr\nAgo";
            textPaint.TextAlign = SKTextAlign.Right;
            DrawMultiLineText(endHrsText, canvas, textPaint, pwmHistoryRect.Right, pwmHistoryRect.Bottom);

            // The waveform fills the left half of the box, inset by 15 units on every side.
            DrawPWM(canvas, new SKRect(pwmHistoryRect.Left + 15, pwmHistoryRect.Top + 15, pwmHistoryRect.MidX - 15, pwmHistoryRect.Bottom - 15), info.Count, info.PctTimeActive);
        }

        /// <summary>
        /// Draws each '\n'-separated line one FontSpacing lower than the last; the spacing is added
        /// before drawing, so even the first line sits below y rather than on it.
        /// </summary>
        private static void DrawMultiLineText(string myText, SKCanvas canvas, SKPaint textPaint, float x, float y)
        {
            var lineHeight = 0.0f;
            foreach (var substring in myText.Split('\n'))
            {
                lineHeight += textPaint.FontSpacing;
                canvas.DrawText(substring, x, y + lineHeight, textPaint);
            }
        }

        /// <summary>
        /// Draws counts pulse periods across the rectangle, each low for (100 - pct)% of its width
        /// and high for the rest. Example: width 300, counts 3 and pct 40 give periods 100 wide,
        /// with the rising edge 60 units into each. With counts zero the loop body never runs and
        /// nothing is drawn.
        /// </summary>
        private static void DrawPWM(SKCanvas canvas, SKRect rectangle, int counts, double pct)
        {
            var pwmOn = new SKPaint
            {
                Color = SKColor.Parse("#1b499e"),
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                StrokeWidth = 2
            };

            var wide = rectangle.Width / counts;

            for (var lCounter = 0; lCounter < counts; lCounter++)
            {
                var left = rectangle.Left + wide * lCounter;

                var x2 = (float)((100.0 - pct) / 100.0 * wide + left);

                var right = wide + left;

                // Each period is traced as four segments: the low run, the rising edge at x2, the
                // high run, and the falling edge at the period's right boundary.
                canvas.DrawLine(left, rectangle.Bottom, x2, rectangle.Bottom, pwmOn);
                canvas.DrawLine(x2, rectangle.Bottom, x2, rectangle.Top, pwmOn);
                canvas.DrawLine(x2, rectangle.Top, right, rectangle.Top, pwmOn);
                canvas.DrawLine(right, rectangle.Top, right, rectangle.Bottom, pwmOn);

                // After the final period, one more low segment starts at the right boundary and is
                // as long as each low run, so the trace ends back on the bottom line.
                if (lCounter + 1 == counts)
                {
                    canvas.DrawLine(right, rectangle.Bottom, x2 + wide, rectangle.Bottom, pwmOn);
                }
            }
        }
    }
}

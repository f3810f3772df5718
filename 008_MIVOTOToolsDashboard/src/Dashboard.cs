/*
 * Renders a layout of heat exchangers and pumps onto a SkiaSharp canvas, with a white background.
 * DrawDashboard finds the layout's extent in inches, picks one inches-to-canvas factor so
 * everything fits, and centers the result horizontally. Each heat exchanger rectangle then hosts
 * its fans and controllers, which are placed by fractions of that rectangle. Every labelled shape
 * ends in DrawTextInBox, which stacks one word per row inside a given box.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MIVOTO.Tools.Dashboard
{
    public class Dashboard
    {
        public List<HeatExchanger> HeatExchangers { get; set; } = new List<HeatExchanger>();
        public List<Pump> Pumps { get; set; } = new List<Pump>();

        public void DrawDashboard(double scale, SKCanvas canvas, SKImageInfo info)
        {
            // size is the canvas in logical units, and canvas.Scale maps them back to pixels, so
            // every later coordinate is logical.
            var size = new SKSize((float)(info.Width / scale), (float)(info.Height / scale));
            canvas.Scale((float)scale);

            //Clear
            canvas.Clear(SKColors.White);


            // HeatExchangers must hold at least one item, since Max on an empty sequence throws;
            // Pumps is optional and is only included when present.
            var maxX = HeatExchangers.Max(x => x.StartXInches + x.WidthInches);
            var maxY = HeatExchangers.Max(x => x.StartYInches + x.HeightInches);
            if (Pumps.Any())
            {
                var maxPumpX = Pumps.Max(x => x.StartXInches + x.WidthInches);
                var maxPumpY = Pumps.Max(x => x.StartYInches + x.HeightInches);
                maxX = Math.Max(maxX, maxPumpX);
                maxY = Math.Max(maxY, maxPumpY);
            }

            // The smaller ratio keeps the whole layout inside both dimensions. For example, an
            // 800x400 canvas with a 100x100 inch layout gives min(8, 4) = 4, so the drawing is 400
            // wide and offsetX = (800 - 400) / 2 = 200. Only x is centered; any spare height stays
            // below.
            var inchScale = Math.Min(size.Width / maxX, size.Height / maxY);
            var offsetX = 0d;
            if (maxX * inchScale < size.Width)
            {
                offsetX = (size.Width - maxX * inchScale) / 2;
            }

            foreach (var hx in HeatExchangers)
            {
                DrawHeatExchanger(hx, canvas, size, inchScale, offsetX);
            }
            // Pumps are drawn after heat exchangers, so they paint over any exchanger they
            // overlap.
            foreach (var p in Pumps)
            {
                DrawPump(p, canvas, inchScale, offsetX);
            }
        }

        /// <summary>
        /// The rectangle uses the shared inchScale, with the horizontal offset added to x only.
        /// Fans and then controllers are drawn inside it, so controllers cover fans where they
        /// meet.
        /// </summary>
        private void DrawHeatExchanger(HeatExchanger h, SKCanvas canvas, SKSize size, double inchScale, double offset)
        {
            var paint = new SKPaint()
            {
                Color = SKColor.Parse("#bdbdbd"),
                Style = SKPaintStyle.Fill
            };

            var top = h.StartYInches * inchScale;
            var bottom = h.HeightInches * inchScale + top;
            var startX = (float)(h.StartXInches * inchScale + offset);
            var rect = new SKRect(startX, (float)top, (float)(h.WidthInches * inchScale) + startX, (float)bottom);
            canvas.DrawRect(rect, paint);

            foreach (var f in h.Fans)
            {
                DrawFan(rect, f, canvas, inchScale);
            }

            foreach (var c in h.Controllers)
            {
                DrawController(rect, c, canvas, inchScale);
            }
        }

        private void DrawController(SKRect hx, Controller cntrl, SKCanvas canvas, double scale)
        {
            var paint = new SKPaint()
            {
                IsAntialias = true,
                Color = SKColors.Blue,
                Style = SKPaintStyle.Fill
            };

            // Xpct and Ypct give the center as fractions of the exchanger rectangle, while the
            // size is in inches. For example, Xpct 0.5 on a rect with left 50 and width 200
            // centers at 150, and 2 inches at scale 4 gives a box from 146 to 154.
            var xCenter = cntrl.Xpct * hx.Width;
            var yCenter = cntrl.Ypct * hx.Height;
            var width = cntrl.WidthInches * scale;
            var x = (float)xCenter + hx.Left - width / 2;
            var height = cntrl.HeightInches * scale;
            var y = (float)yCenter + hx.Top - height / 2;
            canvas.DrawRect((float)x, (float)y, (float)width, (float)height, paint);

            // The label is white to stand out on the blue box.
            DrawTextInBox(canvas, cntrl.Text, height, x, width, y, SKColors.White);
        }

        private void DrawPump(Pump pump, SKCanvas canvas, double scale, double centerOffset)
        {
            var paint = new SKPaint()
            {
                Color = SKColor.Parse("#bdbdbd"),
                Style = SKPaintStyle.Fill
            };

            // Placed the same way as a heat exchanger, with the black label spread over the whole
            // pump box.
            var top = pump.StartYInches * scale;
            var bottom = pump.HeightInches * scale + top;
            var startX = (float)(pump.StartXInches * scale + centerOffset);
            var width = (float)(pump.WidthInches * scale);
            var rect = new SKRect(startX, (float)top, width + startX, (float)bottom);

            canvas.DrawRect(rect, paint);
            DrawTextInBox(canvas, pump.PumpNumber, bottom - top, startX, width, top);
        }

        private void DrawFan(SKRect hx, Fan f, SKCanvas canvas, double scale)
        {
            var paint = new SKPaint()
            {
                IsAntialias = true,
                Color = SKColors.White,
                Style = SKPaintStyle.Fill
            };

            // One inch is added to the diameter before halving, so Diameter 10 at scale 4 gives
            // radius 22. The center is a fraction of the exchanger rectangle, as with controllers.
            var rad = (f.Diameter + 1) / 2 * scale;
            var xCenter = f.Xpct * hx.Width;
            var yCenter = f.Ypct * hx.Height;
            var x = (float)xCenter + hx.Left;
            var y = (float)yCenter + hx.Top;

            var center = new SKPoint(x, y);
            canvas.DrawCircle(center, (float)rad, paint);

            // The label box is the circle's bounding square, so text rows are spaced over the full
            // diameter.
            var boxX = center.X - rad;
            var boxY = center.Y - rad;
            var boxSide = rad * 2;

            DrawTextInBox(canvas, f.FanNumber, boxSide, boxX, boxSide, boxY);
        }

        /// <summary>
        /// Black-label overload, used by pumps and fans.
        /// </summary>
        private static void DrawTextInBox(SKCanvas canvas, string text, double textBoxSideHeight, double textBoxX, double textBoxSideWidth, double textBoxY)
        {
            DrawTextInBox(canvas, text, textBoxSideHeight, textBoxX, textBoxSideWidth, textBoxY, SKColors.Black);
        }

        private static void DrawTextInBox(SKCanvas canvas, string text, double textBoxSideHeight, double textBoxX, double textBoxSideWidth, double textBoxY, SKColor color)
        {
            var textPaint = new SKPaint
            {
                Color = color,
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                TextAlign = SKTextAlign.Left,
                Typeface = SKTypeface.FromFamilyName("Roboto", SKTypefaceStyle.Normal),
            };

            //Split text at whitespace, one row per word
            var words = Regex.Split(text, @"\s");
            // Splitting at each single whitespace character means two adjacent spaces yield an
            // empty word that still takes a row, and text must not be null. Glyph size is 60% of
            // the box height shared among the rows, so a 40-high box with two words gives 12.
            var textSize = (textBoxSideHeight * 0.6) / words.Length;
            textPaint.TextSize = (float)textSize;

            var height = (textPaint.FontMetrics.CapHeight) / 2;
            // Rows sit at i+1 of n+1 equal divisions of the box height, so two words fall at 1/3
            // and 2/3. Adding half the cap height to the baseline centers the capitals on each row
            // line.
            var rowSpacing = 1d / (words.Length + 1) * textBoxSideHeight;

            var indexedWords = words.Select((value, i) => new { i, value });
            foreach (var wordItem in indexedWords)
            {
                var measuredBox = new SKRect();
                textPaint.MeasureText(wordItem.value, ref measuredBox);

                // Subtracting the measured left bearing and half the ink width centers the visible
                // glyphs, not the advance, on the box's midline.
                var textPos = new SKPoint((float)(textBoxX + textBoxSideWidth / 2 - measuredBox.Left - measuredBox.Width / 2),
                    (float)(textBoxY + ((wordItem.i + 1) * rowSpacing + height)));

                canvas.DrawText(wordItem.value, textPos, textPaint);
            }
        }
    }
}

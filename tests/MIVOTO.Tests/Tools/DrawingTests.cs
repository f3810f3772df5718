using System;
using System.Collections.Generic;
using MIVOTO.Core.Data.Diagnostics;
using MIVOTO.Tools.Dashboard;
using MIVOTO.Tools.Diagnostics.DiagGauge;
using MIVOTO.Tools.Diagnostics.Diagnostics;
using Newtonsoft.Json;
using SkiaSharp;
using Xunit;

namespace MIVOTO.Tests.Tools
{
    public class DrawingTests
    {
        private const string DashboardJson = @"{""HeatExchangers"":[{""StartXInches"":0,""StartYInches"":0,""WidthInches"":60,""HeightInches"":30,
            ""Fans"":[{""FanNumber"":""Fan 1"",""Xpct"":0.25,""Ypct"":0.5,""Diameter"":20}],
            ""Controllers"":[{""Text"":""Main"",""Xpct"":0.75,""Ypct"":0.5,""WidthInches"":8,""HeightInches"":4}]}],
            ""Pumps"":[{""PumpNumber"":""P1"",""StartXInches"":62,""StartYInches"":5,""WidthInches"":8,""HeightInches"":8}]}";

        private static SKBitmap Draw(Action<SKCanvas, SKImageInfo> draw)
        {
            var info = new SKImageInfo(700, 300);
            using (var surface = SKSurface.Create(info))
            {
                draw(surface.Canvas, info);
                surface.Canvas.Flush();
                var bitmap = new SKBitmap(info);
                surface.ReadPixels(info, bitmap.GetPixels(), info.RowBytes, 0, 0);
                if (Environment.GetEnvironmentVariable("MIVOTO_PNG") is string dir)
                {
                    using (var png = surface.Snapshot().Encode(SKEncodedImageFormat.Png, 100))
                    using (var file = System.IO.File.Create(System.IO.Path.Combine(dir, draw.Method.Name + ".png")))
                    {
                        png.SaveTo(file);
                    }
                }
                return bitmap;
            }
        }

        [Fact]
        public void DashboardDrawsHeatExchangerFanControllerAndPump()
        {
            var dashboard = JsonConvert.DeserializeObject<Dashboard>(DashboardJson);

            var bitmap = Draw((canvas, info) => dashboard.DrawDashboard(1, canvas, info));

            var grey = SKColor.Parse("#bdbdbd");
            Assert.Equal(grey, bitmap.GetPixel(300, 20));
            Assert.Equal(SKColors.White, bitmap.GetPixel(150, 60));
            Assert.Equal(SKColors.Blue, bitmap.GetPixel(415, 135));
            Assert.Equal(grey, bitmap.GetPixel(625, 55));
            Assert.Equal(SKColors.White, bitmap.GetPixel(650, 250));
        }

        [Fact]
        public void GaugeDrawsTimelineSpanAndActiveCycles()
        {
            var info = new DiagnosticInfo(true)
            {
                Count = 2,
                CntrlHours = TimeSpan.FromHours(100),
                FirstTime = TimeSpan.FromHours(25),
                RecentTime = TimeSpan.FromHours(70),
                RecentDuration = TimeSpan.FromHours(5),
                TimeSinceFirstOccurance = TimeSpan.FromHours(75),
                TimeSinceLastOccurance = TimeSpan.FromHours(25),
                PctTimeActive = 50
            };

            var bitmap = Draw((canvas, size) => new DiagGauge().UpdateGauge(1, canvas, new SKSize(size.Width, size.Height), info));

            var grey = SKColor.Parse("#bdbdbd");
            Assert.Equal(grey, bitmap.GetPixel(350, 50));
            Assert.Equal(SKColors.White, bitmap.GetPixel(150, 40));
            Assert.Equal(SKColors.White, bitmap.GetPixel(550, 40));
            Assert.Equal(grey, bitmap.GetPixel(600, 150));
            Assert.Equal(SKColor.Parse("#1b499e"), bitmap.GetPixel(150, 120));
            Assert.Equal(SKColor.Parse("#1b499e"), bitmap.GetPixel(300, 120));
            Assert.Equal(grey, bitmap.GetPixel(225, 120));
        }
    }
}

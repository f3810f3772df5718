// Stand-in for the Android platform: SkiaSharp.Views.Android, painting with the real SkiaSharp on a
// fixed 800x400 surface (density 1) and saving what was drawn as a PNG in the data folder.
using System;
using System.IO;
using StandIn;

namespace SkiaSharp.Views.Android
{
    public class SKCanvasView : global::Android.Views.View
    {
        internal string PngPath;
        bool _painted;

        internal SKCanvasView(global::Android.Content.Context context) : base(context)
        {
        }

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>Paints once, on the first frame that shows the view, into {data}/{view id}.png.</summary>
        internal override void Layout()
        {
            if (_painted)
            {
                return;
            }

            _painted = true;
            var info = new SKImageInfo(800, 400);
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
                using (var image = surface.Snapshot())
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                {
                    var path = Path.Combine(Platform.DataDir, (IdName ?? "canvas") + ".png");
                    File.WriteAllBytes(path, data.ToArray());
                    PngPath = path;
                }
            }
        }
    }

    public class SKPaintSurfaceEventArgs : EventArgs
    {
        internal SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }
}

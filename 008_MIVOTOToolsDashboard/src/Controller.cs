/*
 * Holds a controller's label, its center as fractions of the exchanger rectangle, and its size in
 * inches.
 */
namespace MIVOTO.Tools.Dashboard
{
    public class Controller
    {
        public string Text { get; set; }
        public double Xpct { get; set; }
        public double Ypct { get; set; }
        public float WidthInches { get; set; }
        public float HeightInches { get; set; }
    }
}

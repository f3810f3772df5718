/*
 * Holds a pump's label and its rectangle in layout inches, drawn with the heat exchangers' scale
 * and offset.
 */
namespace MIVOTO.Tools.Dashboard
{
    public class Pump
    {
        public string PumpNumber { get; set; }
        public float StartXInches { get; set; }
        public float StartYInches { get; set; }
        public float HeightInches { get; set; }
        public float WidthInches { get; set; }
    }
}

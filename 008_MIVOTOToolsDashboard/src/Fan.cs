/*
 * Holds a fan's label, its center as fractions of its exchanger, and its diameter.
 */
namespace MIVOTO.Tools.Dashboard
{
    public class Fan
    {
        public string FanNumber { get; set; }
        public double Xpct { get; set; }
        public double Ypct { get; set; }
        public float Diameter { get; set; }
    }
}

/*
 * Holds a heat exchanger's position and size in layout inches, plus the fans and controllers drawn
 * inside it, each positioned by fractions of this rectangle.
 */
using System.Collections.Generic;

namespace MIVOTO.Tools.Dashboard
{
    public class HeatExchanger
    {
        public float StartXInches { get; set; }
        public float StartYInches { get; set; }
        public float HeightInches { get; set; }
        public float WidthInches { get; set; }
        public List<Fan> Fans { get; set; } = new List<Fan>();
        public List<Controller> Controllers { get; set; } = new List<Controller>();
    }
}

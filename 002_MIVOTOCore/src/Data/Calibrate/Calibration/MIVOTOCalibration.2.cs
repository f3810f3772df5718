using System.Collections.Concurrent;
using System.Xml.Serialization;

namespace MIVOTO.Core.Data.Calibrate.Calibration
{
    /// <summary>
    /// This is the dummy value we now use to remove the GetMivotoCalibration Method. Do not use it in public.
    /// </summary>
    public interface MIVOTOCalibration
    {
        
    }
}

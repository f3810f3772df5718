/*
 * Holds a calibration together with a part-number command and the name of a compatibility variable
 * section.
 */
using MIVOTO.Core.Data.Legacy.Enums;

namespace MIVOTO.Core.Data.Calibrate.Calibration
{
    public class CombinedCalibrationData
    {
        public MIVOTOCalibration Calibration{ get;set;}

        public lv_cmd_t PartNumberCommand{ get;set;}

        public string CompatVarSection{ get;set;}
    }
}

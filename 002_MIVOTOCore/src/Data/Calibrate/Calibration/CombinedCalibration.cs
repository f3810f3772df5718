/*
 * Pairs the application and configuration calibrations taken from a kit file with the kit's part
 * number. SNumber is not set here and is left for callers.
 */
using System.Xml.Serialization;
using MIVOTO.Core.PartNumber;

namespace MIVOTO.Core.Data.Calibrate.Calibration
{
    public class CombinedCalibration : MIVOTOCalibration
    {
        public CombinedCalibration(MivotoSwKitKFile kFile)
        {
            Application = kFile.AppSW.SW;
            Configuration = kFile.ConfigSW.SW;
            KNumber = kFile.PartNumber;
        }

        public ApplicationCalibration Application { get; }

        public ConfigurationCalibration Configuration { get; }
        public CalibrationPartNumber SNumber { get; set; }
        public CalibrationPartNumber KNumber { get; }
    }
}

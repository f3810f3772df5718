/*
 * Results of the reflash init and data phases, plus unsupported reflash and invalid hardware
 * configuration.
 */
namespace MIVOTO.Core.Data.Calibrate
{
    public enum ReflashStatus
    {
        ReflashInitOK = 0,
        ReflashInitFail = 1,
        ReflashDataOK = 2,
        ReflashDataFail = 3,
        ReflashUnsupported = 4,
        InvalidHardwareConfig = 5
    }
}

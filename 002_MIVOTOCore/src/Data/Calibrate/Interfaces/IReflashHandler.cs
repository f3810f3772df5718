using MIVOTO.Core.Data.Calibrate.Calibration;
using JetBrains.Annotations;

namespace MIVOTO.Core.Data.Calibrate.Interfaces
{
    /// <summary>
    /// Reflash from a stream of S-records, and preparation of the controller for reflash.
    /// </summary>
    public interface IReflashHandler
    {
        /// <summary>
        /// Provide Reflashing capabilities using a defined API.
        /// </summary>
        /// <param name="sRecFileIn">S-Record file as a stream.</param>
        /// <param name="progress">(Optional) Reporting progress callback method.</param>
        /// <param name="isBlindReflash">Indicates reflash should be performed without making sure device is in correct state.  Note:  Currently not used.</param>
        /// <param name="reflashTargetId">(Optional) targetId for the reflash.</param>
        /// <returns>ReflashReturn Object</returns>
        [NotNull] 
        ReflashReturn ReflashHandler([NotNull] System.IO.Stream sRecFileIn, [CanBeNull] System.IProgress<ProgressInfo> progress, bool isBlindReflash = false, uint reflashTargetId = 0);

        /// <summary>
        /// Prepares MIVOTO Controller For Reflashing
        /// </summary>
        /// <param name="isBlindInit">Indicates reflash should be performed without making sure device is in correct state.  Note:  Currently not used.</param>
        /// <param name="progress">Optional call back function for reporting progress</param>
        /// <returns>ReflashReturn Return Status.</returns>
        [NotNull]
        ReflashReturn ReflashInit([CanBeNull] System.IProgress<ProgressInfo> progress, bool isBlindInit = false);
    }
}

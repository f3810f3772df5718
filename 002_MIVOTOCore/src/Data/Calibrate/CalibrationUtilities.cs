using System;
using System.Collections.Generic;
using System.Linq;
using MIVOTO.Core.PartNumber;

namespace MIVOTO.Core.Data.Calibrate
{
    public class CalibrationUtilities
    {
        // Check a hardware compatibility part number versus the different builds in an SREC file
        // If the builds have hardware flags set in addition to the hardware compat part number, then
        // they are checked as well
        public static bool CheckHardwareCompatibility(IEnumerable<SRecordLine> parsedSrec, uint hwCompatNumber)
        {
            var s0record = parsedSrec.First(x => x.RecordType == SRecordType.S0);
            // The first four bytes of the S0 record data are the build part number.
            var build = new byte[] { s0record.Data[0], s0record.Data[1], s0record.Data[2], s0record.Data[3] };
            // The Microchip LE calculators are arranged with the lowest address
            // on the left, so we need to reverse the bytes on a typical windows box
            if (BitConverter.IsLittleEndian)
            {
                build = build.Reverse().ToArray();
            }
            // The four bytes are read big-endian. The top byte holds the hardware flags, then come
            // the build number, the SW byte and the rev byte.
            uint CalBuildNumber = BitConverter.ToUInt32(build, 0);

            // The compatibility number has the same layout: the top byte holds the hardware flags,
            // then the build number, then the value compared against SW and rev.
            uint aHWCNo = (hwCompatNumber >> 24) & 0xFF;

            uint aHWCBNo = (hwCompatNumber >> 16) & 0xFF;
            uint aHWCHW = (hwCompatNumber >> 8) & 0xFF;

            uint aBNo = (CalBuildNumber >> 16) & 0xFF;
            uint aHW = (CalBuildNumber >> 24) & 0xFF;
            uint aSW = (CalBuildNumber >> 8) & 0xFF;
            uint aRev = CalBuildNumber & 0xFF;

            // Check against hardware Compatibility part number:
            bool isCompatible = (((aHWCBNo == aBNo) && (aHWCHW <= aSW)) && (aHWCHW >= aRev));

            // Don't check any further if either is unset
            if ((aHW != 0x00) && (aHWCNo != 0x00))
            {
                //Check any additional hardware flags.
                isCompatible &= ((aHW & aHWCNo) > 0);
            }

            // If the build part number is unset, we can be sure it's compatible.
            if (CalBuildNumber == 0)
            {
                isCompatible = true;
            }
            return isCompatible;
        }
    }

    public class NVarArgs
    {
        public CalibrationPartNumber SPartNumber { get; set; }
        public CalibrationPartNumber KPartNumber { get; set; }
        public string UserName { get; set; }
        public string PCName { get; set; }
    }

    public class ProgressInfo
    {
        public string Status { get; }
        public int PercentDone { get; }

        public ProgressInfo(string status, int percentDone)
        {
            this.Status = status;
            this.PercentDone = percentDone;
        }
    }

    /// <summary>
    /// Defaults to ReflashInitFail, so a result that is never assigned reports failure; Detail
    /// starts as an empty string, not null.
    /// </summary>
    public class ReflashReturn
    {
        private ReflashStatus _status = ReflashStatus.ReflashInitFail;
        private string _detail = "";

        public ReflashStatus Status 
        {
            get => _status;
            set => _status = value;
        }

        public string Detail 
        {
            get => _detail;
            set => _detail = value;
        }

        public string FullErrorDetail { get; set; }
    }
}

/*
 * Legacy LabVIEW message contract: a byte read/write loop and its list of supported commands. The
 * delegate has the same signature as ReadWriteLoop.
 */
using MIVOTO.Core.Data.Legacy.Enums;
using System.Collections.Generic;

namespace MIVOTO.Core.Data.Legacy
{
    public delegate byte[] ReadWriteLoopDelegate(byte[] data, bool waitForResp);

    public interface ILabVIEWMessage
    {
        byte[] ReadWriteLoop(byte[] dataIn, bool waitForResponse);
        List<lv_cmd_t> SupportedCommands { get; }
    }
}

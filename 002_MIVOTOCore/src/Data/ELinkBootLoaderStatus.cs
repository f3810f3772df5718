/*
 * Boot-loader status codes, not listed in numeric order and with gaps between them. Unknown is
 * zero, so an unset value reads as Unknown.
 */
namespace MIVOTO.Core.Data
{
    public enum ELinkBootLoaderStatus
    {
        Unknown = 0,
        Reflash_Start = 37,
        Operation_Complete = 35,
        Programming_Error = 88,
        Data_Missing = 67,
        ApplicationCodeOK = 96,
        InvalidHWPlatform = 97,
        InvalidHWCompat = 98,
        InvalidHWConfig = 99,
        InvalidChecksum = 100,
        InfiniteResets = 101
    }
}

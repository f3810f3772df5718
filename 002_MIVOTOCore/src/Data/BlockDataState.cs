/*
 * Ordered steps of a block-data exchange, from Start through seed, key and read/write to Done.
 */
namespace MIVOTO.Core.Data
{
    public enum BlockDataState
    {
        Start = 0,
        ReadSeed = 1,
        ReadSeedRsp = 2,
        WriteKey = 3,
        WriteKeyRsp = 4,
        OriginalReadWrite = 5,
        OriginalReadWriteRsp = 6,
        Done = 7
    }
}

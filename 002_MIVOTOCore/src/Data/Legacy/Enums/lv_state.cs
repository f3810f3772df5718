/*
 * Eight states numbered by order, Start at zero through Done at seven.
 */
namespace MIVOTO.Core.Data.Legacy.Enums {
    public enum lv_state {
        Start,
        ReadSeed,
        ReadSeedRsp,
        WriteKey,
        WriteKeyRsp,
        OriginalReadWrite,
        OriginalReadWriteRsp,
        Done
    }
}

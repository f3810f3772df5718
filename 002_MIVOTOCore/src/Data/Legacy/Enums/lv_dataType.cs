/*
 * Declares two data kinds, u32 at zero and fp at one.
 */
namespace MIVOTO.Core.Data.Legacy.Enums {
    public enum lv_dataType {
        u32,
        fp
    }
}

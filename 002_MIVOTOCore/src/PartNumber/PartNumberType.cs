/*
 * Ten part-number kinds, numbered by order from Base zero to MissingLetter nine.
 */
namespace MIVOTO.Core.PartNumber {
    public enum PartNumberType {
        Base,
        Config,
        App,
        K,
        S,
        Std,
        SalesKit,
        Exa,
        Invalid,
        MissingLetter
    }
}

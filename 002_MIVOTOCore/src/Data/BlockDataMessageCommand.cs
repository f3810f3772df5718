/*
 * Block-data command codes: Read, Write and SeedKey, numbered 0 to 2.
 */
namespace MIVOTO.Core.Data
{
    public enum BlockDataMessageCommand
    {
        Read = 0,
        Write = 1,
        SeedKey = 2
    }
}

/*
 * Boot-loader command codes 0 to 7 for program, reset, checksum, erase and reads, with
 * StatusRequest set apart at 255.
 */
namespace MIVOTO.Core.Data
{
    public enum ELinkBootLoaderCmd
    {
        Program = 0,
        Reset = 1,
        Checksum = 2,
        Erase = 3,
        HW_Compatibility = 4,
        PCB_Serial_Num = 5,
        Read_RAM = 6,
        Read_Flash = 7,
        StatusRequest = 255
    }
}

/*
 * Physical links a connection can use, with Unavailable as zero: two CAN channels, two link
 * channels, TTL variants, MODBUS and two auxiliaries.
 */
namespace MIVOTO.Core.Data
{
    public enum DataLinkPhysicalType
    {
        Unavailable = 0,
        CANChannel1 = 1,
        CANChannel2 = 2,
        MIVOTOLinkChannel1 = 3,
        MIVOTOLinkChannel2 = 4,
        MIVOTO_TTL = 5,
        MIVOTO_TTL1Wire = 6,
        MODBUS = 7,
        Aux1 = 8,
        Aux2 = 9
    }
}

/*
 * Names RP1210 command numbers; every value is explicit, and the values are not contiguous.
 */
namespace MIVOTO.RP1210.API
{
    public enum Rp1210Commands
    {
        ResetDevice = 0,
        SetAllFilterStatesToPass = 3,
        SetMessageFilteringForJ1939 = 4,
        SetMessageFilteringForCAN = 5,
        GenericDriverCommand = 14,
        SetEchoTransmittedMessages = 16,
        SetAllFilterStatesToDiscard = 17,
        SetMessageReceive = 18,
        ProtectJ1939Address = 19,
        SetBroadcastListForJ1939 = 22,
        SetJ1939FilterType = 25,
        SetJ1939InterPacketTime = 27,
        ReleaseJ1939Address = 31,
        Set1939BaudRate = 37,
        /// <summary>
        /// This entry sits among much lower values, but each value is set explicitly, so
        /// declaration order does not change any number.
        /// </summary>
        SetBlockingTimeout = 215,
        FlushRxTxBuffer = 39,
        GetProtocolConnectionSpeed = 45,
    }
}

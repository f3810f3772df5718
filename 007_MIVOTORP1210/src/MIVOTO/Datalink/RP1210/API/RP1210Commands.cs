namespace MIVOTO.Datalink.RP1210.API
{
    /// <summary>
    /// Holds a subset of the codes in MIVOTO.RP1210.API.Rp1210Commands, with matching values.
    /// </summary>
    public enum Rp1210Commands
    {
        SetAllFilterStatesToPass = 3,
        SetMessageFilteringForJ1939 = 4,
        SetMessageFilteringForCAN = 5,
        GenericDriverCommand = 14,
        SetEchoTransmittedMessages = 16,
        SetAllFilterStatesToDiscard = 17,
        SetMessageReceive = 18,
        ProtectJ1939Address = 19,
    }
}

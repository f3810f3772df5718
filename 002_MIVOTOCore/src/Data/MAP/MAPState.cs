namespace MIVOTO.Core.Data.MAP {
    /// <summary>
    /// Values are implicit, running from Init at zero to Done at five.
    /// </summary>
    public enum MAPState {
        Init,
        SendMARequest,
        WaitForMAResponse,
        ProcessMA,
        SendKey,
        Done
    }
}

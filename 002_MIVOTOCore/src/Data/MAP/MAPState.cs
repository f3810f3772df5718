namespace MIVOTO.Core.Data.MAP {
    /// <summary>
    /// Values are implicit, running from Init at zero to Proceed at seven.
    /// </summary>
    public enum MAPState {
        Init,
        SendMARequest,
        WaitForMAResponse,
        ProcessMA,
        SendKey,
        Done,
        Read,
        Proceed
    }
}

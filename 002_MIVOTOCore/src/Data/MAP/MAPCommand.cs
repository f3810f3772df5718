namespace MIVOTO.Core.Data.MAP {
    /// <summary>
    /// Values are explicit, so a member may move without changing its number.
    /// </summary>
    public enum MAPCommand {
        Erase = 0,
        Read = 1,
        Write = 2,
        StatusRequest = 3,
        OperationCompleted = 4,
        OperationFailed = 5,
        BootLoad = 6,
        EdcpGeneration = 7,

        /// <summary>
        /// The 3-bit command field has no code of its own left for these two, so they go on the
        /// wire as Erase and EdcpGeneration.
        /// </summary>
        UnMapJobWrite = Erase,
        Configure = EdcpGeneration,
    }
}

namespace MIVOTO.Core.Data.MAP {
    public enum MAPStatus {
        /// <summary>
        /// OperationCompleted and OperationFailed share numbers four and five with the matching
        /// MAPCommand members.
        /// </summary>
        Proceed = 0,
        Busy = 1,
        OperationCompleted = 4,
        OperationFailed = 5,
        ErrorUnknown = 500,

        /// <summary>
        /// Never on the wire: set when a session ends with an error text.
        /// </summary>
        Timeout = 501
    }
}

using MIVOTO.Core.Data.J1939;

namespace MIVOTO.J1939.DM
{
    /// <summary>
    /// DM13 Signal for Stopping and Starting Broadcast Messages
    /// </summary>
    public class DM13
    {
        #region Public Enums

        public enum Dm13Action
        {
            StopBroadcast,
            StartBroadcast,
            Reserved,
            TakeNoAction
        }

        public enum Dm13HoldState
        {
            AllDevices,
            DevicesModified,
            NotAvailable = 0x0F
        }

        public enum Dm13SuspendState
        {
            IndefiniteSuspensionOfAllBroadcast,
            IndefiniteSuspensionOfSomeMsgs,
            TemporarySuspensionofAllBroadcast,
            TemporarySuspensionOfSomeMsgs,
            ResumingNormalBroadcastPattern = 0x0E,
            NotAvailable = 0x0F
        }

        #endregion Public Enums

        #region Public Properties

        public static uint Pgn
        {
            get { return 0xDF00; }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Generate DM13 Setup Message
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="source"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public static J1939TxMsgType GenerateDM13SetupMsg(byte destination, byte source, Dm13Action action)
        {
            var data = PackData(action, Dm13HoldState.NotAvailable, Dm13SuspendState.NotAvailable);
            return new J1939TxMsgType(0, Pgn, 6, destination, source, data);
        }

        /// <summary>
        /// Generate DM13 Hold or Suspend Message
        /// </summary>
        /// <param name="sourceAddress"></param>
        /// <param name="hold"></param>
        /// <param name="suspend"></param>
        /// <returns></returns>
        public static J1939TxMsgType GenerateDM13HoldSuspend(byte sourceAddress, Dm13HoldState hold,
            Dm13SuspendState suspend)
        {
            var data = PackData(Dm13Action.TakeNoAction, hold, suspend);
            // Hold and suspend are sent to the global address 0xFF.
            return new J1939TxMsgType(0, Pgn, 6, 0xFF, sourceAddress, data);
        }

        #endregion Public Methods

        #region Private Methods

        private static byte[] PackData(Dm13Action action, Dm13HoldState hold, Dm13SuspendState suspend)
        {
            var actionCode = (byte)action;
            var retVal = new byte[8];
            // The first byte places the action code in bits 6 and 7 and again in bits 0 and 1;
            // bits 2 to 5 stay 1 (take no action). Bytes left as 0xFF mean not available or no
            // change.
            retVal[0] = (byte)(((actionCode << 6) | 0x3C | actionCode));
            retVal[1] = 0xFF;
            retVal[2] = 0xFF;
            // Hold goes in the high nibble and suspend in the low nibble. With both NotAvailable
            // the byte is 0xFF.
            retVal[3] = (byte)((((byte)hold) << 4) | (byte)suspend);
            retVal[4] = 0xFF;
            retVal[5] = 0xFF;
            retVal[6] = 0xFF;
            retVal[7] = 0xFF;
            return retVal;
        }

        #endregion Private Methods
    }
}

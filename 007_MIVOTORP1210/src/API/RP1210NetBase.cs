using System;
using System.Text;
using MIVOTO.Core.Data.J1939;

namespace MIVOTO.RP1210.API
{
    /// <summary>
    /// The IRP1210Net members that are only a driver command with its data bytes, for every
    /// driver access; each access sends the command its own way.
    /// </summary>
    public abstract class RP1210NetBase : IRP1210Net
    {
        public RP1210Preference Preference { get; protected set; }

        public bool EchoEnabled { get; protected set; }

        public bool IsConnected { get; set; }

        public abstract short ClearRxBuffer();
        public abstract RP1210NetReturn ClientConnect();
        public abstract RP1210NetReturn ClientDisconnect();
        public abstract void Dispose();
        public abstract RP1210NetReturn EnableEcho(bool echo);
        public abstract RP1210HardwareStatusInfo GetHardwareStatus();
        public abstract RP1210NetReturnRx J1939MsgRx();
        public abstract RP1210NetReturnRx J1939MsgRxNonBlocking();
        public abstract RP1210NetReturn J1939MsgTx(J1939TxMsgType txMsg);
        public abstract RP1210NetReturn ProtectJ1939Address(byte address);
        public abstract string ReadVersion();
        public abstract RP1210NetReturn SetAllFilterStatesToPass();
        public abstract RP1210NetReturn SetMessageFilteringForJ1939SourceAddress(byte sourceAddress);

        public RP1210NetReturn FlushRxTxBuffer()
        {
            return Command(Rp1210Commands.FlushRxTxBuffer, new byte[0]);
        }

        public RP1210NetReturn GetProtocolConnectionSpeed()
        {
            var speed = new byte[17];
            var ret = Command(Rp1210Commands.GetProtocolConnectionSpeed, speed);
            ret.CommandDataReturn = Encoding.ASCII.GetString(speed).TrimEnd('\0');
            return ret;
        }

        public RP1210NetReturn ReleaseJ1939Address(byte address)
        {
            return Command(Rp1210Commands.ReleaseJ1939Address, new[] { address });
        }

        public RP1210NetReturn SetAllFilterStatesToDiscard()
        {
            return Command(Rp1210Commands.SetAllFilterStatesToDiscard, new byte[0]);
        }

        public RP1210NetReturn SetBlockTimeout(ushort millisecondTimeout)
        {
            return Command(Rp1210Commands.SetBlockingTimeout, BitConverter.GetBytes(millisecondTimeout));
        }

        public RP1210NetReturn SetJ1939BaudRate(Rp1210BaudChangeMode mode, Rp1210Baud baud)
        {
            return Command(Rp1210Commands.Set1939BaudRate, new[] { (byte)mode, (byte)baud });
        }

        public RP1210NetReturn SetMessageFilteringForJ1939PGN(uint pgn)
        {
            // Filter flags: 0x01 compares the PGN, 0x04 the source address.
            return Command(Rp1210Commands.SetMessageFilteringForJ1939, new byte[] { 0x01, (byte)pgn, (byte)(pgn >> 8), (byte)(pgn >> 16), 0, 0, 0 });
        }

        public RP1210NetReturn SetMessageFilteringForJ1939PGN(uint pgn, byte source)
        {
            return Command(Rp1210Commands.SetMessageFilteringForJ1939, new byte[] { 0x05, (byte)pgn, (byte)(pgn >> 8), (byte)(pgn >> 16), 0, source, 0 });
        }

        public RP1210NetReturn SetMessageReceive(bool isEnabled)
        {
            return Command(Rp1210Commands.SetMessageReceive, new[] { (byte)(isEnabled ? 1 : 0) });
        }

        /// <summary>
        /// Sends a driver command with its data; a driver error comes back as a failed result.
        /// </summary>
        protected abstract RP1210NetReturn Command(Rp1210Commands command, byte[] data);
    }
}

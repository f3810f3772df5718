using System.Net.Sockets;

namespace MIVOTO.RP1210.API
{
    /// <summary>
    /// One adapter connection; calls returning RP1210NetReturn report success through Status and
    /// failure detail through ReturnCode and ErrorString.
    /// </summary>
    public interface IRP1210Net
    {
        RP1210Preference Preference { get; }

        bool EchoEnabled { get; }
        /// <summary>
        /// Settable so that connect and disconnect logic can record the link state.
        /// </summary>
        bool IsConnected { get; set; }

        /// <summary>
        /// Returns a raw short code instead of a result object.
        /// </summary>
        short ClearRxBuffer();
        RP1210NetReturn ClientConnect();
        RP1210NetReturn ClientDisconnect();
        /// <summary>
        /// Listed here directly rather than through IDisposable, so using blocks cannot take this
        /// interface.
        /// </summary>
        void Dispose();
        RP1210NetReturn EnableEcho(bool echo);
        RP1210NetReturn FlushRxTxBuffer();
        RP1210HardwareStatusInfo GetHardwareStatus();
        RP1210NetReturn GetProtocolConnectionSpeed();
        /// <summary>
        /// Blocking receive; use J1939MsgRxNonBlocking to poll without waiting.
        /// </summary>
        RP1210NetReturnRx J1939MsgRx();
        RP1210NetReturnRx J1939MsgRxNonBlocking();
        RP1210NetReturn J1939MsgTx(MIVOTO.Core.Data.J1939.J1939TxMsgType txMsg);
        /// <summary>
        /// Claim the specified address for this device. 
        /// </summary>
        /// <param name="address"></param>
        RP1210NetReturn ProtectJ1939Address(byte address);
        /// <summary>
        /// Returns the version
        /// </summary>
        string ReadVersion();
        /// <summary>
        /// Releases the address claim for the specified address.
        /// </summary>
        /// <param name="address"></param>
        RP1210NetReturn ReleaseJ1939Address(byte address);
        /// <summary>
        /// Discard blocks all traffic until filters open it again; Pass lets everything through.
        /// </summary>
        RP1210NetReturn SetAllFilterStatesToDiscard();
        RP1210NetReturn SetAllFilterStatesToPass();
        /// <summary>
        /// Sets the protocol level blocking timeout. (0-65535)
        /// </summary>
        /// <param name="millisecondTimeout"></param>
        RP1210NetReturn SetBlockTimeout(ushort millisecondTimeout);
        /// <summary>
        /// Sets the J1939 baud rate using the selected change mode.
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="baud"></param>
        RP1210NetReturn SetJ1939BaudRate(Rp1210BaudChangeMode mode, Rp1210Baud baud);
        /// <summary>
        /// Sets a J1939 message filter for the specified PGN.
        /// </summary>
        /// <param name="pgn"></param>
        RP1210NetReturn SetMessageFilteringForJ1939PGN(uint pgn);
        /// <summary>
        /// Sets a J1939 message filter for the specified PGN and source address.
        /// </summary>
        /// <param name="pgn"></param>
        /// <param name="source"></param>
        RP1210NetReturn SetMessageFilteringForJ1939PGN(uint pgn, byte source);
        /// <summary>
        /// Sets a J1939 message filter for the specified source address.
        /// </summary>
        RP1210NetReturn SetMessageFilteringForJ1939SourceAddress(byte sourceAddress);
        /// <summary>
        /// Turns delivery of received messages to this client on or off.
        /// </summary>
        RP1210NetReturn SetMessageReceive(bool isEnabled);
    }
}

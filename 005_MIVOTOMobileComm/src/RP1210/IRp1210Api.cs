/*
 * Declares a contract that mirrors the RP1210 vehicle-communication API as C# methods, using short
 * status codes and caller-supplied byte buffers in place of native pointers, so callers can work
 * against an interface instead of a native library.
 */
namespace MIVOTO.Mobile.Comm.RP1210
{
    public interface IRp1210Api
    {
        /// <summary>
        /// In RP1210, the returned short is the new client id on success, which later calls take as
        /// clientId.
        /// </summary>
        short ClientConnect(int client, short deviceId, string protocol, int txBufferSize, int rxBufferSize, short isAppPacketizingIncomingMsgs);
        short ClientDisconnect(short clientId);
        short SendMessage(short clientId, byte[] clientMessage, short messageSize, short notifyStatusOnTx, short blockOnSend);
        short ReadMessage(short clientId, byte[] apiMessage, short bufferSize, short blockOnRead);
        short SendCommand(short commandNumber, short clientId, byte[] clientCommand, short messageSize);
        void ReadVersion(byte[] dllMajor, byte[] dllMinor, byte[] apiMajor, byte[] apiMinor);
        short GetErrorMsg(short errorCode, byte[] description);
        short GetHardwareStatus(short clientId, byte[] clientInfo, short infoSize, short blockOnRequest);
        short ReadDetailedVersion(short clientId, byte[] apiVersion, byte[] dllVersion, byte[] fwVersion);
        /// <summary>
        /// Input and output are raw native pointers, so what they must point to depends on ioctlId.
        /// </summary>
        short Ioctl(short clientId, int ioctlId, nint input, nint output);
        void SetImplementation(string implementation);
    }
}

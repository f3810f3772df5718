/*
 * Binds the RP1210 client functions to one of four native libraries chosen at run time, after
 * first copying the app's bundled "Files" assets into private storage. The constructor copies the
 * assets. SetImplementation then loads the chosen library on the UI thread, points every delegate
 * field at that library's entry points and passes it the data path, while the caller waits. Each
 * public IRp1210Api method only passes its arguments to the matching delegate field and returns
 * the result unchanged. The four extern families share signatures and differ only in library name
 * and entry-point prefix, so every call goes to whichever library was bound last.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Android.App;
using MIVOTO.Mobile.Comm.RP1210;
using Environment = System.Environment;

namespace FendeVan
{
    /// <summary>
    /// SetImplementation must finish before any forwarding method is called. Until then every
    /// delegate field is null, and invoking one throws NullReferenceException.
    /// </summary>
    public class Rp1210Api : IRp1210Api
    {
        /// <summary>
        /// The activity has three roles: it supplies the asset manager, it is the target of
        /// OpenFileOutput, and it provides the UI thread that SetImplementation dispatches to.
        /// </summary>
        private readonly Activity _context;

        public Rp1210Api(Activity context)
        {
            _context = context;
            // Extraction runs synchronously inside the constructor. Building this object therefore
            // does file I/O on the calling thread, and the copied files exist before
            // SetImplementation passes the native library its data path.
            ExtractAssets();
        }

        /// <summary>
        /// Copies each entry listed directly under the asset folder "Files" into the app's private
        /// files directory under the same name. Nothing here recurses into deeper folders.
        /// </summary>
        private void ExtractAssets()
        {
            var assets = _context.Assets;
            // List returns bare entry names rather than paths, which is why each one is combined
            // with "Files" before it is opened.
            foreach (var asset in assets.List("Files"))
            {
                // Asset paths are relative to the asset root. For example, entry "a.bin" is opened
                // as "Files/a.bin" but written as plain "a.bin", because OpenFileOutput takes a
                // bare file name.
                var assetFilePath = Path.Combine("Files", asset);
                // A new 32000-byte buffer for each asset caps the memory used by a copy, whatever
                // the asset's size.
                var bytes = new byte[32000];
                int count;

                // With `using var`, both streams are disposed at the end of each loop iteration,
                // so each output file is closed before the next asset is opened.
                using var assetInput = assets.Open(assetFilePath);
                // FileCreationMode.Private creates the file or truncates an existing one.
                // Constructing this class again therefore overwrites the earlier copies instead of
                // appending to them.
                using var fileOutputStream = _context.OpenFileOutput(asset, FileCreationMode.Private);
                do
                {
                    // Read can return fewer bytes than requested, so only count bytes are written.
                    // Example: a 70000-byte asset is copied in chunks of 32000, 32000 and 6000
                    // bytes, and a following read of 0 ends the loop.
                    count = assetInput.Read(bytes, 0, bytes.Length);
                    if (count > 0)
                    {
                        fileOutputStream.Write(bytes, 0, count);
                    }
                } while (count > 0);
            }
        }


        /// <summary>
        /// Passes all six arguments to whichever ClientConnect entry point SetImplementation bound.
        /// The returned short is given back as is, with no error translation in this class.
        /// </summary>
        public short ClientConnect(int client, short deviceId, string protocol, int txBufferSize, int rxBufferSize,
            short isAppPacketizingIncomingMsgs)
        {
            return clientConnectDelegate(client, deviceId, protocol, txBufferSize, rxBufferSize,
                isAppPacketizingIncomingMsgs);
        }

        public short ClientDisconnect(short clientId)
        {
            return clientDisconnectDelegate(clientId);
        }

        /// <summary>
        /// messageSize is passed separately from clientMessage, so the native side works from that
        /// count rather than the array's length. Because it is a short, lengths above 32767 cannot
        /// be expressed.
        /// </summary>
        public short SendMessage(short clientId, byte[] clientMessage, short messageSize, short notifyStatusOnTx,
            short blockOnSend)
        {
            return sendMessageDelegate(clientId, clientMessage, messageSize, notifyStatusOnTx, blockOnSend);
        }

        /// <summary>
        /// The buffer is handed over as a pointer to its first element, with bufferSize as the
        /// separate size argument. The returned short comes straight from the library.
        /// </summary>
        public short ReadMessage(short clientId, byte[] buffer, short bufferSize, short blockOnRead)
        {
            return readMessageDelegate(clientId, buffer, bufferSize, blockOnRead);
        }

        /// <summary>
        /// All four arguments pass through unchanged. clientCommand is handed over as a pointer to
        /// its first element, and messageSize is a separate count, as in SendMessage.
        /// </summary>
        public short SendCommand(short commandNumber, short clientId, byte[] clientCommand, short messageSize)
        {
            return sendCommandDelegate(commandNumber, clientId, clientCommand, messageSize);
        }

        /// <summary>
        /// ReadVersion has no return value. The native side can only report through the four
        /// caller-supplied arrays.
        /// </summary>
        public void ReadVersion(byte[] dllMajor, byte[] dllMinor, byte[] apiMajor, byte[] apiMinor)
        {
            readVersionDelegate(dllMajor, dllMinor, apiMajor, apiMinor);
        }

        /// <summary>
        /// description is an array the caller provides for the library to fill. Any text in it
        /// comes from the native side, not from this class.
        /// </summary>
        public short GetErrorMsg(short errorCode, byte[] description)
        {
            return getErrorMsgDelegate(errorCode, description);
        }

        public short GetHardwareStatus(short clientId, byte[] clientInfo, short infoSize, short blockOnRequest)
        {
            return getHardwareStatusDelegate(clientId, clientInfo, infoSize, blockOnRequest);
        }

        public short ReadDetailedVersion(short clientId, byte[] apiVersion, byte[] dllVersion, byte[] fwVersion)
        {
            return readDetailedVersionDelegate(clientId, apiVersion, dllVersion, fwVersion);
        }

        /// <summary>
        /// input and output are raw pointers passed through without marshaling. The caller decides
        /// their layout and must keep that memory valid for the duration of the call.
        /// </summary>
        public short Ioctl(short clientId, int ioctlId, IntPtr input, IntPtr output)
        {
            return ioctlDelegate(clientId, ioctlId, input, output);
        }

        /// <summary>
        /// Null until SetImplementation assigns it, as is every delegate field in this class. Each
        /// field is assigned only inside the UI-thread action.
        /// </summary>
        ClientConnectDelegate clientConnectDelegate;

        /// <summary>
        /// The four ClientConnect externs have identical signatures and differ only in library and
        /// entry-point prefix. protocol is marshalled as a null-terminated char* string.
        /// </summary>
        [DllImport("cil7r32", EntryPoint = "cil7r32_RP1210_ClientConnect")]
        private static extern short cil7r32_RP1210_ClientConnect(int client, short deviceId,
            [MarshalAs(UnmanagedType.LPStr)] string protocol,
            int transmitBufferSize, int receiveBufferSize, short isAppPacketizing);

        [DllImport("cimr32", EntryPoint = "cimr32_RP1210_ClientConnect")]
        private static extern short cimr32_RP1210_ClientConnect(int client, short deviceId,
            [MarshalAs(UnmanagedType.LPStr)] string protocol,
            int transmitBufferSize, int receiveBufferSize, short isAppPacketizing);

        [DllImport("nuln2r32", EntryPoint = "nuln2r32_RP1210_ClientConnect")]
        private static extern short nuln2r32_RP1210_ClientConnect(int client, short deviceId,
            [MarshalAs(UnmanagedType.LPStr)] string protocol,
            int transmitBufferSize, int receiveBufferSize, short isAppPacketizing);

        [DllImport("nblr32", EntryPoint = "nblr32_RP1210_ClientConnect")]
        private static extern short nblr32_RP1210_ClientConnect(int client, short deviceId,
            [MarshalAs(UnmanagedType.LPStr)] string protocol,
            int transmitBufferSize, int receiveBufferSize, short isAppPacketizing);

        /// <summary>
        /// Same pattern for disconnect: one field and four externs, one per library.
        /// </summary>
        ClientDisconnectDelegate clientDisconnectDelegate;

        [DllImport("cil7r32", EntryPoint = "cil7r32_RP1210_ClientDisconnect")]
        private static extern short cil7r32_RP1210_ClientDisconnect(short clientId);

        [DllImport("cimr32", EntryPoint = "cimr32_RP1210_ClientDisconnect")]
        private static extern short cimr32_RP1210_ClientDisconnect(short clientId);

        [DllImport("nuln2r32", EntryPoint = "nuln2r32_RP1210_ClientDisconnect")]
        private static extern short nuln2r32_RP1210_ClientDisconnect(short clientId);

        [DllImport("nblr32", EntryPoint = "nblr32_RP1210_ClientDisconnect")]
        private static extern short nblr32_RP1210_ClientDisconnect(short clientId);

        GetErrorMsgDelegate getErrorMsgDelegate;

        [DllImport("cil7r32", EntryPoint = "cil7r32_RP1210_GetErrorMsg")]
        private static extern short cil7r32_RP1210_GetErrorMsg(short errorCode, byte[] description);

        [DllImport("cimr32", EntryPoint = "cimr32_RP1210_GetErrorMsg")]
        private static extern short cimr32_RP1210_GetErrorMsg(short errorCode, byte[] description);

        [DllImport("nuln2r32", EntryPoint = "nuln2r32_RP1210_GetErrorMsg")]
        private static extern short nuln2r32_RP1210_GetErrorMsg(short errorCode, byte[] description);

        [DllImport("nblr32", EntryPoint = "nblr32_RP1210_GetErrorMsg")]
        private static extern short nblr32_RP1210_GetErrorMsg(short errorCode, byte[] description);

        GetHardwareStatusDelegate getHardwareStatusDelegate;

        [DllImport("cil7r32", EntryPoint = "cil7r32_RP1210_GetHardwareStatus")]
        private static extern short cil7r32_RP1210_GetHardwareStatus(short clientId, byte[] clientInfo, short infoSize,
            short blockOnRequest);

        [DllImport("cimr32", EntryPoint = "cimr32_RP1210_GetHardwareStatus")]
        private static extern short cimr32_RP1210_GetHardwareStatus(short clientId, byte[] clientInfo, short infoSize,
            short blockOnRequest);

        [DllImport("nuln2r32", EntryPoint = "nuln2r32_RP1210_GetHardwareStatus")]
        private static extern short nuln2r32_RP1210_GetHardwareStatus(short clientId, byte[] clientInfo, short infoSize,
            short blockOnRequest);

        [DllImport("nblr32", EntryPoint = "nblr32_RP1210_GetHardwareStatus")]
        private static extern short nblr32_RP1210_GetHardwareStatus(short clientId, byte[] clientInfo, short infoSize,
            short blockOnRequest);

        ReadDetailedVersionDelegate readDetailedVersionDelegate;

        [DllImport("cil7r32", EntryPoint = "cil7r32_RP1210_ReadDetailedVersion")]
        private static extern short cil7r32_RP1210_ReadDetailedVersion(short clientId, byte[] apiVersion,
            byte[] dllVersion, byte[] firmwareVersion);

        [DllImport("cimr32", EntryPoint = "cimr32_RP1210_ReadDetailedVersion")]
        private static extern short cimr32_RP1210_ReadDetailedVersion(short clientId, byte[] apiVersion,
            byte[] dllVersion, byte[] firmwareVersion);

        [DllImport("nuln2r32", EntryPoint = "nuln2r32_RP1210_ReadDetailedVersion")]
        private static extern short nuln2r32_RP1210_ReadDetailedVersion(short clientId, byte[] apiVersion,
            byte[] dllVersion, byte[] firmwareVersion);

        [DllImport("nblr32", EntryPoint = "nblr32_RP1210_ReadDetailedVersion")]
        private static extern short nblr32_RP1210_ReadDetailedVersion(short clientId, byte[] apiVersion,
            byte[] dllVersion, byte[] firmwareVersion);

        /// <summary>
        /// Every ReadMessage extern and ReadMessageDelegate use the same [In] LPArray declaration
        /// for the buffer, so the externs convert to the delegate type by method group.
        /// </summary>
        ReadMessageDelegate readMessageDelegate;

        [DllImport("cil7r32", EntryPoint = "cil7r32_RP1210_ReadMessage")]
        private static extern short cil7r32_RP1210_ReadMessage(short clientId, [In] [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, short bufferSize,
            short blockOnRead);

        [DllImport("cimr32", EntryPoint = "cimr32_RP1210_ReadMessage")]
        private static extern short cimr32_RP1210_ReadMessage(short clientId, [In] [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, short bufferSize,
            short blockOnRead);

        [DllImport("nuln2r32", EntryPoint = "nuln2r32_RP1210_ReadMessage")]
        private static extern short nuln2r32_RP1210_ReadMessage(short clientId, [In] [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, short bufferSize,
            short blockOnRead);

        [DllImport("nblr32", EntryPoint = "nblr32_RP1210_ReadMessage")]
        private static extern short nblr32_RP1210_ReadMessage(short clientId, [In] [MarshalAs(UnmanagedType.LPArray)] byte[] buffer, short bufferSize, short blockOnRead);

        /// <summary>
        /// Unlike the other RP1210 families here, ReadVersion returns void in both its externs and
        /// its delegate type.
        /// </summary>
        ReadVersionDelegate readVersionDelegate;

        [DllImport("cil7r32", EntryPoint = "cil7r32_RP1210_ReadVersion")]
        private static extern void cil7r32_RP1210_ReadVersion(byte[] dllMajor, byte[] dllMinor, byte[] apiMajor,
            byte[] apiMinor);

        [DllImport("cimr32", EntryPoint = "cimr32_RP1210_ReadVersion")]
        private static extern void cimr32_RP1210_ReadVersion(byte[] dllMajor, byte[] dllMinor, byte[] apiMajor,
            byte[] apiMinor);

        [DllImport("nuln2r32", EntryPoint = "nuln2r32_RP1210_ReadVersion")]
        private static extern void nuln2r32_RP1210_ReadVersion(byte[] dllMajor, byte[] dllMinor, byte[] apiMajor,
            byte[] apiMinor);

        [DllImport("nblr32", EntryPoint = "nblr32_RP1210_ReadVersion")]
        private static extern void nblr32_RP1210_ReadVersion(byte[] dllMajor, byte[] dllMinor, byte[] apiMajor,
            byte[] apiMinor);

        SendCommandDelegate sendCommandDelegate;

        [DllImport("cil7r32", EntryPoint = "cil7r32_RP1210_SendCommand")]
        private static extern short cil7r32_RP1210_SendCommand(short commandNumber, short clientId, [In] [MarshalAs(UnmanagedType.LPArray)] byte[] clientCommand,
            short messageSize);

        [DllImport("cimr32", EntryPoint = "cimr32_RP1210_SendCommand")]
        private static extern short cimr32_RP1210_SendCommand(short commandNumber, short clientId, [In] [MarshalAs(UnmanagedType.LPArray)] byte[] clientCommand,
            short messageSize);

        [DllImport("nuln2r32", EntryPoint = "nuln2r32_RP1210_SendCommand")]
        private static extern short nuln2r32_RP1210_SendCommand(short commandNumber, short clientId, [In] [MarshalAs(UnmanagedType.LPArray)] byte[] clientCommand,
            short messageSize);

        [DllImport("nblr32", EntryPoint = "nblr32_RP1210_SendCommand")]
        private static extern short nblr32_RP1210_SendCommand(short commandNumber, short clientId, [In] [MarshalAs(UnmanagedType.LPArray)] byte[] clientCommand,
            short messageSize);

        SendMessageDelegate sendMessageDelegate;

        [DllImport("cil7r32", EntryPoint = "cil7r32_RP1210_SendMessage")]
        private static extern short cil7r32_RP1210_SendMessage(short clientId,[In] [MarshalAs(UnmanagedType.LPArray)] byte[] message, short messageLength,
            short notify, short block);

        [DllImport("cimr32", EntryPoint = "cimr32_RP1210_SendMessage")]
        private static extern short cimr32_RP1210_SendMessage(short clientId,[In] [MarshalAs(UnmanagedType.LPArray)] byte[] message, short messageLength,
            short notify, short block);

        [DllImport("nuln2r32", EntryPoint = "nuln2r32_RP1210_SendMessage")]
        private static extern short nuln2r32_RP1210_SendMessage(short clientId,[In] [MarshalAs(UnmanagedType.LPArray)] byte[] message, short messageLength,
            short notify, short block);

        [DllImport("nblr32", EntryPoint = "nblr32_RP1210_SendMessage")]
        private static extern short nblr32_RP1210_SendMessage(short clientId,[In] [MarshalAs(UnmanagedType.LPArray)] byte[] message, short messageLength, short notify, short block);

        /// <summary>
        /// ioctlId is an int, while clientId stays a short as in the other families.
        /// </summary>
        IoctlDelegate ioctlDelegate;

        [DllImport("cil7r32", EntryPoint = "cil7r32_RP1210_Ioctl")]
        private static extern short cil7r32_RP1210_Ioctl(short clientId, int ioctlId, IntPtr input, IntPtr output);

        [DllImport("cimr32", EntryPoint = "cimr32_RP1210_Ioctl")]
        private static extern short cimr32_RP1210_Ioctl(short clientId, int ioctlId, IntPtr input, IntPtr output);

        [DllImport("nuln2r32", EntryPoint = "nuln2r32_RP1210_Ioctl")]
        private static extern short nuln2r32_RP1210_Ioctl(short clientId, int ioctlId, IntPtr input, IntPtr output);

        [DllImport("nblr32", EntryPoint = "nblr32_RP1210_Ioctl")]
        private static extern short nblr32_RP1210_Ioctl(short clientId, int ioctlId, IntPtr input, IntPtr output);

        /// <summary>
        /// All four set-data-path externs use the same entry point name. Only the library named in
        /// DllImport tells them apart.
        /// </summary>
        SetDataPath setDataPathDelegate;

        [DllImport("cil7r32", EntryPoint = "NexiqSetDataPath")]
        private static extern void cil7r32_NexiqSetDataPath([MarshalAs(UnmanagedType.LPStr)] string path);

        [DllImport("cimr32", EntryPoint = "NexiqSetDataPath")]
        private static extern void cimr32_NexiqSetDataPath([MarshalAs(UnmanagedType.LPStr)] string path);

        [DllImport("nuln2r32", EntryPoint = "NexiqSetDataPath")]
        private static extern void nuln2r32_NexiqSetDataPath([MarshalAs(UnmanagedType.LPStr)] string path);

        [DllImport("nblr32", EntryPoint = "NexiqSetDataPath")]
        private static extern void nblr32_NexiqSetDataPath([MarshalAs(UnmanagedType.LPStr)] string path);

        /// <summary>
        /// Binds all eleven delegate fields to the library named by implementation, matched
        /// case-insensitively against four names, and then passes that library the data path. The
        /// work runs on the UI thread while the calling thread blocks until it is done.
        /// </summary>
        public void SetImplementation(string implementation)
        {
            // The event starts unset. The UI-thread action sets it as its last step, and the
            // caller waits on it at the end of this method.
            var mre = new ManualResetEventSlim(false);

            // RunOnUiThread runs the action immediately when called on the UI thread, so in that
            // case the event is already set before Wait. From any other thread the action is
            // queued, and the caller blocks until it runs.
            _context.RunOnUiThread(() =>
            {
                // A null or empty name is rejected here, before any library is loaded or any field
                // is changed.
                if (string.IsNullOrEmpty(implementation))
                {
                    throw new ArgumentNullException(nameof(implementation));
                }

                // OrdinalIgnoreCase means "nblr32", "NBLR32" and "Nblr32" all take this branch,
                // because Compare returns 0 only when the strings match.
                if (string.Compare("NBLR32", implementation, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // The name is lower-cased before loading; for example, "NBLR32" loads
                    // "nblr32", which Android resolves to libnblr32.so. That is the same
                    // lower-case library name the nblr32 DllImport attributes use.
                    Java.Lang.JavaSystem.LoadLibrary(implementation.ToLower());
                    // Every branch assigns the same eleven fields in the same order. After any
                    // successful branch, no field still points at a library bound by an earlier
                    // call.
                    clientConnectDelegate = new ClientConnectDelegate(nblr32_RP1210_ClientConnect);
                    clientDisconnectDelegate = new ClientDisconnectDelegate(nblr32_RP1210_ClientDisconnect);
                    sendMessageDelegate = new SendMessageDelegate(nblr32_RP1210_SendMessage);
                    readMessageDelegate = new ReadMessageDelegate(nblr32_RP1210_ReadMessage);
                    sendCommandDelegate = new SendCommandDelegate(nblr32_RP1210_SendCommand);
                    readVersionDelegate = new ReadVersionDelegate(nblr32_RP1210_ReadVersion);
                    getErrorMsgDelegate = new GetErrorMsgDelegate(nblr32_RP1210_GetErrorMsg);
                    getHardwareStatusDelegate = new GetHardwareStatusDelegate(nblr32_RP1210_GetHardwareStatus);
                    readDetailedVersionDelegate = new ReadDetailedVersionDelegate(nblr32_RP1210_ReadDetailedVersion);
                    ioctlDelegate = new IoctlDelegate(nblr32_RP1210_Ioctl);
                    setDataPathDelegate = new SetDataPath(nblr32_NexiqSetDataPath);
                }
                else if (string.Compare("NULN2R32", implementation, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Same eleven assignments as above, bound to the nuln2r32 externs.
                    Java.Lang.JavaSystem.LoadLibrary(implementation.ToLower());
                    clientConnectDelegate = new ClientConnectDelegate(nuln2r32_RP1210_ClientConnect);
                    clientDisconnectDelegate = new ClientDisconnectDelegate(nuln2r32_RP1210_ClientDisconnect);
                    sendMessageDelegate = new SendMessageDelegate(nuln2r32_RP1210_SendMessage);
                    readMessageDelegate = new ReadMessageDelegate(nuln2r32_RP1210_ReadMessage);
                    sendCommandDelegate = new SendCommandDelegate(nuln2r32_RP1210_SendCommand);
                    readVersionDelegate = new ReadVersionDelegate(nuln2r32_RP1210_ReadVersion);
                    getErrorMsgDelegate = new GetErrorMsgDelegate(nuln2r32_RP1210_GetErrorMsg);
                    getHardwareStatusDelegate = new GetHardwareStatusDelegate(nuln2r32_RP1210_GetHardwareStatus);
                    readDetailedVersionDelegate = new ReadDetailedVersionDelegate(nuln2r32_RP1210_ReadDetailedVersion);
                    ioctlDelegate = new IoctlDelegate(nuln2r32_RP1210_Ioctl);
                    setDataPathDelegate = new SetDataPath(nuln2r32_NexiqSetDataPath);
                }
                else if (string.Compare("CIL7R32", implementation, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Same eleven assignments, bound to the cil7r32 externs.
                    Java.Lang.JavaSystem.LoadLibrary(implementation.ToLower());
                    clientConnectDelegate = new ClientConnectDelegate(cil7r32_RP1210_ClientConnect);
                    clientDisconnectDelegate = new ClientDisconnectDelegate(cil7r32_RP1210_ClientDisconnect);
                    sendMessageDelegate = new SendMessageDelegate(cil7r32_RP1210_SendMessage);
                    readMessageDelegate = new ReadMessageDelegate(cil7r32_RP1210_ReadMessage);
                    sendCommandDelegate = new SendCommandDelegate(cil7r32_RP1210_SendCommand);
                    readVersionDelegate = new ReadVersionDelegate(cil7r32_RP1210_ReadVersion);
                    getErrorMsgDelegate = new GetErrorMsgDelegate(cil7r32_RP1210_GetErrorMsg);
                    getHardwareStatusDelegate = new GetHardwareStatusDelegate(cil7r32_RP1210_GetHardwareStatus);
                    readDetailedVersionDelegate = new ReadDetailedVersionDelegate(cil7r32_RP1210_ReadDetailedVersion);
                    ioctlDelegate = new IoctlDelegate(cil7r32_RP1210_Ioctl);
                    setDataPathDelegate = new SetDataPath(cil7r32_NexiqSetDataPath);
                }
                else if (string.Compare("CIMR32", implementation, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Same eleven assignments, bound to the cimr32 externs.
                    Java.Lang.JavaSystem.LoadLibrary(implementation.ToLower());
                    clientConnectDelegate = new ClientConnectDelegate(cimr32_RP1210_ClientConnect);
                    clientDisconnectDelegate = new ClientDisconnectDelegate(cimr32_RP1210_ClientDisconnect);
                    sendMessageDelegate = new SendMessageDelegate(cimr32_RP1210_SendMessage);
                    readMessageDelegate = new ReadMessageDelegate(cimr32_RP1210_ReadMessage);
                    sendCommandDelegate = new SendCommandDelegate(cimr32_RP1210_SendCommand);
                    readVersionDelegate = new ReadVersionDelegate(cimr32_RP1210_ReadVersion);
                    getErrorMsgDelegate = new GetErrorMsgDelegate(cimr32_RP1210_GetErrorMsg);
                    getHardwareStatusDelegate = new GetHardwareStatusDelegate(cimr32_RP1210_GetHardwareStatus);
                    readDetailedVersionDelegate = new ReadDetailedVersionDelegate(cimr32_RP1210_ReadDetailedVersion);
                    ioctlDelegate = new IoctlDelegate(cimr32_RP1210_Ioctl);
                    setDataPathDelegate = new SetDataPath(cimr32_NexiqSetDataPath);
                }
                else
                {
                    // Any other non-empty name throws before any field is assigned, so the fields
                    // keep whatever an earlier call bound.
                    throw new ArgumentException("The specified implementation '" + implementation + "' isn't valid");
                }

                // The data path is set last, after all bindings are in place. It points at the
                // app's files folder (Personal), the same private storage ExtractAssets wrote the
                // asset files to.
                var path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                // Called through the field assigned just above, so the path goes to the library
                // loaded in this call and not to a previously bound one.
                setDataPathDelegate(path);
                // Reached only after loading, binding and the data-path call have all completed.
                // This is the signal that releases the waiting caller.
                mre.Set();
            });
            // Blocks the calling thread, with no timeout, until the UI-thread action sets the
            // event. Once Wait returns, the delegate fields written on the UI thread are visible
            // to this thread.
            mre.Wait();
        }

        // Private Delegates

        private delegate short ClientConnectDelegate(int client, short deviceId,
            [MarshalAs(UnmanagedType.LPStr)] string protocol,
            int txBufferSize, int rxBufferSize, short isAppPacketizingIncomingMsgs);

        /// <summary>
        /// Each delegate type matches its extern family's signature one to one, which lets
        /// SetImplementation create the delegates directly from the extern method groups.
        /// </summary>
        private delegate short ClientDisconnectDelegate(short clientId);

        private delegate short GetErrorMsgDelegate(short errorCode, byte[] description);

        private delegate short GetHardwareStatusDelegate(short clientId, byte[] clientInfo, short infoSize,
            short blockOnRequest);

        /// <summary>
        /// Carries raw IntPtr arguments, so no marshaling happens between the caller and the native
        /// Ioctl.
        /// </summary>
        private delegate short IoctlDelegate(short clientId, int ioctlId, IntPtr input, IntPtr output);

        private delegate short ReadDetailedVersionDelegate(short clientId, byte[] apiVersion, byte[] dllVersion,
            byte[] fwVersion);

        private delegate short ReadMessageDelegate(short clientId, [In] [MarshalAs(UnmanagedType.LPArray)] byte[] apiMessage, short bufferSize,
            short blockOnRead);

        private delegate void ReadVersionDelegate(byte[] dllMajor, byte[] dllMinor, byte[] apiMajor, byte[] apiMinor);

        private delegate short SendCommandDelegate(short commandNumber, short clientId, [In] [MarshalAs(UnmanagedType.LPArray)] byte[] clientCommand,
            short messageSize);

        private delegate short SendMessageDelegate(short clientId, [In] [MarshalAs(UnmanagedType.LPArray)] byte[] clientMessage, short messageSize,
            short notifyStatusOnTx, short blockOnSend);

        /// <summary>
        /// Unlike the other delegate types, this one lacks the Delegate suffix. Its field,
        /// setDataPathDelegate, is only invoked inside SetImplementation.
        /// </summary>
        private delegate void SetDataPath([MarshalAs(UnmanagedType.LPStr)] string path);
    }
}

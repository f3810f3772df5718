using System;
using MIVOTO.Core;
using MIVOTO.Core.Comm.Support;
using MIVOTO.Core.Data;
using MIVOTO.Core.Data.Legacy;
using MIVOTO.Core.Data.MAP;
using MIVOTO.J1939.MAP;
using MIVOTO.RP1210;
using MIVOTO.RP1210.API;
using NLog;

namespace MIVOTO.Comm.J1939
{
    /// <summary>
    /// The connection to controllers on a J1939 bus. It is itself the top of its stack, a layer
    /// with no sink, so the support classes and callers read replies from its ReceiveQueue:
    /// this, then J1939 MAP, then the RP1210 adapter.
    /// </summary>
    public class SystemComm : ProtocolLayer, IEMPCommunication
    {
        /// <summary>
        /// Longer than the MAP handler's own budget of three attempts with their waits.
        /// </summary>
        private const int MapSessionTimeout = 10000;

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private readonly object _dataManagerLock = new object();
        private readonly IRP1210Net _rp1210Net;
        private readonly ICompatibilityFileHelper _compatHelper;
        private readonly ProtocolStack2 _stack = new ProtocolStack2();
        private RP1210ProtocolLayer _physicalLayer;
        private J1939MAPProtocolLayer _mapLayer;
        private LegacySupport _legacySupport;
        private BlockDataSupport _blockDataSupport;
        private ReflashSupport _reflashSupport;
        private bool _supportsBlockData;

        public SystemComm(uint targetId, IRP1210Net rp1210Net, ICompatibilityFileHelper compatHelper)
        {
            TargetID = targetId;
            ToolID = rp1210Net.Preference.ToolAddress;
            _rp1210Net = rp1210Net;
            _compatHelper = compatHelper;
        }

        public uint TargetID { get; private set; }
        public uint ToolID { get; private set; }
        public bool IsNI { get; set; }
        public bool UseFirstFoundController { get; set; }
        public MIVOTOProtocolType Protocol => MIVOTOProtocolType.J1939_MAP;
        public IPhysicalLayer PhysicalLayer => _physicalLayer;
        public ControllerInformationObject ControllerInfo { get; private set; }

        public MIVOTO.Core.InitStatus Initilize()
        {
            try
            {
                RefreshStack();
                _physicalLayer.Initialize();
                return new MIVOTO.Core.InitStatus { IsOk = true };
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return new MIVOTO.Core.InitStatus { IsOk = false, ErrorInfo = ex.Message };
            }
        }

        /// <summary>
        /// Builds the stack from the bottom up, once.
        /// </summary>
        public void RefreshStack()
        {
            if (_physicalLayer != null) return;
            _physicalLayer = new RP1210ProtocolLayer((byte)ToolID, (byte)TargetID, _rp1210Net, _rp1210Net.Preference);
            _mapLayer = new J1939MAPProtocolLayer();
            _stack.AddProtocolLayer(_physicalLayer, ProtocolPosition.TOP, null);
            _stack.AddProtocolLayer(_mapLayer, ProtocolPosition.TOP, null);
            _stack.AddProtocolLayer(this, ProtocolPosition.TOP, null);
            _legacySupport = new LegacySupport((byte)ToolID, TargetID, this);
            _blockDataSupport = new BlockDataSupport((byte)ToolID, TargetID, this);
            _reflashSupport = new ReflashSupport(TargetID, this);
            _reflashSupport.SetSourceId((byte)ToolID);
        }

        public CloseStatus Close()
        {
            try
            {
                _physicalLayer?.Close();
                return new CloseStatus { IsOk = true };
            }
            catch (Exception ex)
            {
                return new CloseStatus { IsOk = false, ErrorInfo = ex.Message };
            }
        }

        public void SetSupportsBlockData(bool doesSupportBlockData)
        {
            _supportsBlockData = doesSupportBlockData;
        }

        public void SetTargetId(uint targetId)
        {
            TargetID = targetId;
            _legacySupport?.SetTargetId(targetId);
            _blockDataSupport?.SetTargetId(targetId);
            _reflashSupport?.SetTargetId(targetId);
        }

        public byte SetToolId(byte toolId)
        {
            var old = (byte)ToolID;
            ToolID = toolId;
            return old;
        }

        /// <summary>
        /// The message type picks the support class; a MAP session is sent here and answered
        /// with its completed session.
        /// </summary>
        public DataManagerResponse DataManager(object message)
        {
            lock (_dataManagerLock)
            {
                switch (message)
                {
                    case MAPSession session:
                        return SendMapSession(session);
                    case LabVIEWMessageType lvMsg:
                        return _legacySupport.HandleLabviewMessageDataManager(lvMsg);
                    case TTLStyleReflashMessage ttlMsg:
                        return _legacySupport.HandleTTLStyleReflashMessage(ttlMsg);
                    case ComponentElinkBlockData blockData:
                        return _blockDataSupport.HandleBlockDataMessageDataManager(blockData);
                    case ProtocolPacket packet:
                        return _reflashSupport.HandleProtocolPacket(packet);
                    default:
                        return new DataManagerResponse { MivotoStatus = MIVOTOStatusType.DataBAD, ErrorInformation = "Unsupported message " + message?.GetType().Name };
                }
            }
        }

        public ControllerInformationObject GetControllerInfo()
        {
            ControllerInfo = new GetControllerInfoContext(new MAPGetControllerInfoHandler(this)).Execute();
            return ControllerInfo;
        }

        /// <summary>
        /// Other J1939 traffic reaches this queue too (echoes, broadcasts), so it is drained first
        /// and read until the session itself comes back.
        /// </summary>
        private DataManagerResponse SendMapSession(MAPSession session)
        {
            while (ReceiveQueue.TryTake(out _)) { }

            var request = new ProtocolPacket(session);
            request.SetSourceId((byte)ToolID);
            request.SetTargetId(TargetID);
            Transmit(request);

            var deadline = DateTime.UtcNow.AddMilliseconds(MapSessionTimeout);
            while (ReceiveQueue.TryTake(out var reply, Math.Max(0, (int)(deadline - DateTime.UtcNow).TotalMilliseconds)))
            {
                if (reply.MessageBody is MAPSession done)
                {
                    var isOk = done.Status == MAPStatus.OperationCompleted && string.IsNullOrEmpty(done.ErrorInformation);
                    return new DataManagerResponse
                    {
                        MivotoStatus = isOk ? MIVOTOStatusType.DataOK : MIVOTOStatusType.DataBAD,
                        Data = done.Data,
                        Source = (byte)TargetID,
                        ErrorInformation = done.ErrorInformation
                    };
                }
            }

            return new DataManagerResponse { MivotoStatus = MIVOTOStatusType.DataBAD, ErrorInformation = "MAP session timed out." };
        }

        protected override void Dispose(bool isSafeToDisposeManagedCode)
        {
            if (isSafeToDisposeManagedCode && !IsDisposed)
            {
                _mapLayer?.Dispose();
                _physicalLayer?.Dispose();
            }
            base.Dispose(isSafeToDisposeManagedCode);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using MIVOTO.Comm.J1939.Gateway;
using MIVOTO.Core;
using MIVOTO.Core.Comm.Support;
using MIVOTO.Core.Data;
using MIVOTO.Core.Data.LIN;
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
    /// this, then J1939 MAP, then the RP1210 adapter. For LIN components behind a gateway the
    /// stack is this, the LabVIEW or block-data security layer, the gateway security layer, the
    /// gateway layer, then the RP1210 adapter.
    /// </summary>
    public class SystemComm : ProtocolLayer, IEMPCommunication
    {
        /// <summary>
        /// Longer than the MAP handler's own budget of three attempts with their waits.
        /// </summary>
        private const int MapSessionTimeout = 10000;

        private static readonly MIVOTOProtocolType[] LinProtocols =
        {
            MIVOTOProtocolType.MIVOTO_LIN, MIVOTOProtocolType.MIVOTO_LIN_SYSTEM, MIVOTOProtocolType.MIVOTO_LIN_COMP_VIA_GATEWAY_CH1,
            MIVOTOProtocolType.MIVOTO_LIN_COMP_VIA_GATEWAY_CH2, MIVOTOProtocolType.MIVOTO_LIN_BLOCKDATA
        };

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private readonly object _dataManagerLock = new object();
        private readonly IRP1210Net _rp1210Net;
        private readonly ICompatibilityFileHelper _compatHelper;
        private readonly ProtocolStack2 _stack = new ProtocolStack2();
        private RP1210ProtocolLayer _physicalLayer;
        /// <summary>
        /// The layers between this and the adapter, top first; replaced ones are kept until
        /// Dispose, since the adapter's receiver may still be handing them a frame.
        /// </summary>
        private ProtocolLayer[] _layers = new ProtocolLayer[0];
        private readonly List<ProtocolLayer> _builtLayers = new List<ProtocolLayer>();
        private byte _gatewayId;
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
        /// <summary>
        /// The protocol of the stack in use: set by RefreshStack from the compatibility file of
        /// ControllerInfo, J1939 MAP until then.
        /// </summary>
        public MIVOTOProtocolType Protocol { get; private set; } = MIVOTOProtocolType.J1939_MAP;
        /// <summary>
        /// The access that the LabVIEW and block-data security layers unlock with (level-2 locks
        /// need Factory); RefreshStack hands it to them.
        /// </summary>
        public AccessInfo AccessInfo { get; set; } = new AccessInfo();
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
        /// Builds the stack for the protocol that the compatibility file of ControllerInfo lists:
        /// a LIN protocol there (the first one counts) gives the LIN stack, to the gateway that is
        /// the target when it is first built (later targets are the components behind that
        /// gateway: their address, plus 200 on link 2); a list without one gives J1939 MAP; no
        /// file keeps the protocol. The block-data security layer replaces the LabVIEW one after
        /// SetSupportsBlockData(true) or for MIVOTO_LIN_BLOCKDATA.
        /// </summary>
        public void RefreshStack()
        {
            if (_physicalLayer == null)
            {
                _physicalLayer = new RP1210ProtocolLayer((byte)ToolID, (byte)TargetID, _rp1210Net, _rp1210Net.Preference);
                _stack.AddProtocolLayer(_physicalLayer, ProtocolPosition.TOP, null);
                _stack.AddProtocolLayer(this, ProtocolPosition.TOP, null);
                _legacySupport = new LegacySupport((byte)ToolID, TargetID, this);
                _blockDataSupport = new BlockDataSupport((byte)ToolID, TargetID, this);
                _reflashSupport = new ReflashSupport(TargetID, this);
                _reflashSupport.SetSourceId((byte)ToolID);
            }

            var protocols = ControllerInfo?.CompatibilityFile?.SoftwareInfo?.CommProtocolList;
            if (protocols != null && protocols.Count > 0)
            {
                Protocol = protocols.Where(LinProtocols.Contains).DefaultIfEmpty(MIVOTOProtocolType.J1939_MAP).First();
            }

            if (Protocol == MIVOTOProtocolType.J1939_MAP)
            {
                UseLayers(new J1939MAPProtocolLayer());
                return;
            }
            if (!(_layers.LastOrDefault() is MIVOTOLinkGatewayLayer))
            {
                _gatewayId = (byte)TargetID;
            }
            var security = _supportsBlockData || Protocol == MIVOTOProtocolType.MIVOTO_LIN_BLOCKDATA
                ? (ProtocolLayer)new BlockDataMessageSecurityLayer(AccessInfo)
                : new LabVIEWMessageSecurityLayer(AccessInfo);
            UseLayers(security, new GatewaySecurityLayer(), new MIVOTOLinkGatewayLayer(_gatewayId, (byte)ToolID));
        }

        private void UseLayers(params ProtocolLayer[] layers)
        {
            foreach (var layer in _layers)
            {
                _stack.RemoveProtocolLayer(layer);
            }
            foreach (var layer in layers.Reverse())
            {
                _stack.AddProtocolLayer(layer, ProtocolPosition.BELOW, this);
            }
            _layers = layers;
            _builtLayers.AddRange(layers);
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

        /// <summary>
        /// Takes effect at the next RefreshStack.
        /// </summary>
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

        /// <summary>
        /// Over MAP, or from a LIN component over block data (HeaderRead) or LabVIEW, as the stack
        /// in use speaks.
        /// </summary>
        public ControllerInformationObject GetControllerInfo()
        {
            var handler = Protocol == MIVOTOProtocolType.J1939_MAP ? new MAPGetControllerInfoHandler(this)
                : _layers[0] is BlockDataMessageSecurityLayer ? new ComponentELinkBlockDataGetControllerInfo(this)
                : (IGetControllerInfoHandler)new LabVIEWMessageGetControllerInfoHandler(this);
            ControllerInfo = new GetControllerInfoContext(handler).Execute();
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
                _builtLayers.ForEach(x => x.Dispose());
                _physicalLayer?.Dispose();
            }
            base.Dispose(isSafeToDisposeManagedCode);
        }
    }
}

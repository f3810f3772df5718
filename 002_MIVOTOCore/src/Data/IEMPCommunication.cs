/*
 * Disposable connection contract that initializes and closes a link and holds the tool and target
 * ids. It routes any message object through DataManager into a DataManagerResponse and exposes its
 * protocol type and physical layer. Controller information may be null, both from
 * GetControllerInfo and from ControllerInfo.
 */
using System;
using System.Collections.Concurrent;
using JetBrains.Annotations;

namespace MIVOTO.Core.Data
{
    public interface IEMPCommunication : IDisposable
    {
        MIVOTO.Core.InitStatus Initilize();
        void RefreshStack();
        CloseStatus Close();

        void SetSupportsBlockData(bool doesSupportBlockData);
        void SetTargetId(uint targetId);

        uint TargetID { get; }
        uint ToolID { get; }
        bool IsNI { get; set; }
        bool UseFirstFoundController { get; set; }
        byte SetToolId(byte toolId);
        DataManagerResponse DataManager(object message);

        [CanBeNull]
        ControllerInformationObject GetControllerInfo();

        [CanBeNull]
        ControllerInformationObject ControllerInfo { get; }

        [NotNull]
        MIVOTOProtocolType Protocol { get; }
        [NotNull]
        IPhysicalLayer PhysicalLayer { get; }
    }
}

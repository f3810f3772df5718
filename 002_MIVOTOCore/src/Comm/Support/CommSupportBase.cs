/*
 * Holds the protocol layer and the addressing shared by the support classes. TargetId is set at
 * construction and can be changed later. SourceId stays zero until SetSourceId is called.
 */
using MIVOTO.Core.Data;

namespace MIVOTO.Core.Comm.Support
{
    public abstract class CommSupportBase
    {
        protected IProtocolLayer Layer;
        public uint TargetId { get; internal set; }
        public byte SourceId { get; internal set; }

        protected CommSupportBase(IProtocolLayer layer, uint targetId)
        {
            Layer = layer;
            TargetId = targetId;
        }

        public void SetTargetId(uint targetId)
        {
            TargetId = targetId;
        }

        public void SetSourceId([JetBrains.Annotations.NotNull] byte sourceId)
        {
            SourceId = sourceId;
        }
    }
}

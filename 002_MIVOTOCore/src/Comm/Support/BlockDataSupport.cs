/*
 * Sends one component block-data message down a protocol layer and turns the reply into a
 * DataManagerResponse. The handler wraps the message in a ProtocolPacket that carries the tool id
 * given at construction and the target id held by the base class. It transmits the packet, then
 * waits on the layer's receive queue for a time that grows with the read/write length. The reply's
 * status and command decide the result: DataOK with data, DataBAD with error text, or a response
 * left at its defaults. A data-link exception is caught and its message returned.
 */
using System;
using MIVOTO.Core.Data;
using JetBrains.Annotations;

namespace MIVOTO.Core.Comm.Support
{
    /// <summary>
    /// Handle all block data packet related tasks.
    /// </summary>
    public class BlockDataSupport : CommSupportBase
    {
        /// <summary>
        /// Source id written into every request this class sends. It is fixed at construction; the
        /// base class's separate SourceId is not used here.
        /// </summary>
        public byte ToolID { get; }

        public BlockDataSupport(byte toolId, uint targetId, [NotNull] IProtocolLayer layer) : base(layer, targetId)
        {
            ToolID = toolId;
        }

        /// <summary>
        /// Every path returns the same response object. On a data-link exception only
        /// ErrorInformation is set, so MivotoStatus keeps whatever default a new
        /// DataManagerResponse has.
        /// </summary>
        public DataManagerResponse HandleBlockDataMessageDataManager(ComponentElinkBlockData msg)
        {
            var response = new DataManagerResponse();

            try
            {
                var request = new ProtocolPacket(msg);
                request.SetSourceId(ToolID);
                request.SetTargetId(TargetId);
                // GoToBoot never waits for a reply, and Write waits only when the message asks to.
                // Every other command keeps the packet's own default wait flag.
                if (msg.Command == ComponentElinkBlockData.ComponentCommand.GoToBoot || (!msg.WaitForResponse && msg.Command == ComponentElinkBlockData.ComponentCommand.Write))
                {
                    request.WaitForMessageResponse = false;
                }
            
                var readWriteLength = msg.ReadWriteLength;
                // The floating divisor keeps short transfers from rounding down to zero. For
                // example, a length of 256 gives 1000 * 0.5 + 1000 = 1500 ms, 1024 gives 3000 ms,
                // and 0 gives the 1000 ms floor.
                var timeout = (1000 * (readWriteLength / 512.0)) + 1000; // 512 == 1 sec;  irregular read/writes will require more time.

                Layer.Transmit(request);

                // The receive queue is still read even when no response was requested, so a reply
                // that does come is taken here; without one, those commands end as sent.
                if (Layer.ReceiveQueue.TryTake(out var data, TimeSpan.FromMilliseconds(timeout)))
                {
                    // A reply whose body is not block data is treated as a failure, and the
                    // packet's own ErrorString is reported.
                    if (data.MessageBody is ComponentElinkBlockData dataResponse)
                    {
                        var cmd = dataResponse.Command;
                        var status = dataResponse.Status;
                        // Success codes for commands outside the listed branches leave
                        // MivotoStatus at its default and Data unset.
                        if (status == ComponentElinkBlockData.ComponentCommandStatus.SUCCESS)
                        {
                            // Holds the raw byte of the SUCCESS status.
                            response.Status = (byte) status; // We really want to deprecate this.

                            if (( cmd == ComponentElinkBlockData.ComponentCommand.Read ) || ( cmd == ComponentElinkBlockData.ComponentCommand.HeaderRead ))
                            {
                                response.MivotoStatus = MIVOTOStatusType.DataOK;
                                response.Data = dataResponse.Data;
                            }
                            else if (cmd == ComponentElinkBlockData.ComponentCommand.Write)
                            {
                                response.MivotoStatus = MIVOTOStatusType.DataOK;
                                // A successful write returns an empty array, not null, so callers
                                // can read its Length.
                                response.Data = Array.Empty<byte>();
                            }
                            else if (( cmd == ComponentElinkBlockData.ComponentCommand.KeepAlivePing ) || ( cmd == ComponentElinkBlockData.ComponentCommand.ClearDiag))
                            {
                                response.MivotoStatus = MIVOTOStatusType.DataOK;
                            }
                            else if (cmd == ComponentElinkBlockData.ComponentCommand.DiagnosticStatus)
                            {
                                response.MivotoStatus = MIVOTOStatusType.DataOK;
                                response.Data = dataResponse.Data;
                            }
                        }
                        else
                        {
                            // The error text is the status enum's name.
                            response.MivotoStatus = MIVOTOStatusType.DataBAD;
                            response.ErrorInformation = status.ToString();
                        }
                    }
                    else
                    {
                        response.MivotoStatus = MIVOTOStatusType.DataBAD;
                        response.ErrorInformation = data.ErrorString;
                    }
                }
                else if (!request.WaitForMessageResponse)
                {
                    // Nothing arrived within the timeout, but no reply was requested, so the send
                    // alone counts as success.
                    response.MivotoStatus = MIVOTOStatusType.DataOK;
                }
                else
                {
                    // A reply was expected and none arrived in time.
                    response.MivotoStatus = MIVOTOStatusType.DataBAD;
                    response.ErrorInformation = $"Timed Out";
                }
                return response;
            }
            catch (MIVOTODataLinkException e)
            {
                // MivotoStatus is left untouched here; only the exception message is reported.
                response.ErrorInformation = e.Message;
                return response;
            }
        }
    }
}

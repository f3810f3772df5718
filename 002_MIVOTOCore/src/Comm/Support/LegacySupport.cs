/*
 * Sends LabVIEW-style legacy messages and TTL-style reflash messages through a protocol layer and
 * converts the replies into DataManagerResponse objects. Each handler builds a ProtocolPacket
 * addressed from the tool id to the current target id, transmits it, and then takes the next
 * packet from the layer's receive queue with a timeout. The LabVIEW handler can send up to four
 * times when retries are enabled. The reflash handler makes a single attempt and reports DataOK
 * only when the reply carries output data. SetTargetId changes the address used by later calls.
 */
using MIVOTO.Core.Data;
using MIVOTO.Core.Data.Legacy;
using MIVOTO.Core.Data.Legacy.Enums;
using NLog;
using System;
using System.Threading.Tasks;

namespace MIVOTO.Core.Comm.Support
{
    /// <summary>
    /// Handle all Legacy packet related tasks.
    /// </summary>
    public class LegacySupport
    {
        private readonly NLog.ILogger Log = NLog.LogManager.GetCurrentClassLogger();
        private readonly IProtocolLayer _layer;
        private readonly byte _toolId;
        /// <summary>
        /// The only address that can change after construction, through SetTargetId.
        /// </summary>
        private uint _targetId;

        public LegacySupport(byte toolId, uint targetId, IProtocolLayer layer)
        {
            _toolId = toolId;
            _targetId = targetId;
            _layer = layer;
        }

        public void SetTargetId(uint targetId)
        {
            _targetId = targetId;
        }

        /// <summary>
        /// Handler for Traditional LabView Messages being passed to the Data Manager
        /// </summary>
        /// <param name="lvMsg"></param>
        /// <returns></returns>
        public DataManagerResponse HandleLabviewMessageDataManager(LabVIEWMessageType lvMsg)
        {
            var response = new DataManagerResponse();

            try
            {
                // Declared outside the loop and only ever moved to DataOK; a successful reply
                // therefore ends the loop.
                MIVOTOStatusType statusType = MIVOTOStatusType.DataBAD;

                int tries = 0;

                if (lvMsg.RetryEnable)
                {
                    // The loop runs while tries is at least zero. With retries on, that is tries
                    // 3, 2, 1 and 0, so up to four sends; with retries off, tries 0 gives a single
                    // send.
                    tries = 3;
                }

                // The loop depends on MivotoStatus starting as DataBAD on a new response;
                // otherwise it would not run at all.
                while ( ( response.MivotoStatus == MIVOTOStatusType.DataBAD ) && ( tries >= 0 ) )
                {
                    // Each attempt builds and sends a new packet from the same message.
                    var request = new ProtocolPacket(lvMsg);

                    request.SetSourceId(_toolId);
                    request.SetTargetId(_targetId);
                    request.WaitForMessageResponse = lvMsg.WaitForResponse;

                    Log.Debug("Tx Msg: {0} {1} ToolId:{2} TargetId:{3}", lvMsg.Action, lvMsg.Command, _toolId, _targetId);
                
                    _layer.Transmit(request);
                
                    // Each attempt waits up to 3100 ms for the next queued packet.
                    if (_layer.ReceiveQueue.TryTake(out var data, 3100))
                    {
                        if (data.MessageBody is LabVIEWMessageType returnMsg)
                        {
                            Log.Debug("Received Legacy Packet {0}", returnMsg.Command);

                            // Only these two actions count as success. Any other LabVIEW reply
                            // still fills Source, Data and Status but stays DataBAD, which causes
                            // another send if tries remain.
                            if (returnMsg.Action == lv_action_t.LV_RSP_SUCCESS || returnMsg.Action == lv_action_t.LV_RSP_SUCCESS_BLOCK_DATA)
                            {
                                statusType = MIVOTOStatusType.DataOK;
                            }
                        
                            response.Source = (byte) returnMsg.Source;
                            // Data carries the four bytes of the reply's u32 value in the
                            // machine's byte order, as BitConverter produces them.
                            response.Data = BitConverter.GetBytes(returnMsg.Data.u32);
                            response.Status = returnMsg.Action.ToValueByte();
                        
                            response.MivotoStatus = statusType;
                            response.ErrorInformation = data.ErrorString;

                        }
                        else
                        {
                            Log.Debug("Received non-Legacy Packet");
                            // A reply of another type ends the handler at once with no retry,
                            // returning a new response instead of the one being filled.
                            return new DataManagerResponse {MivotoStatus = MIVOTOStatusType.DataBAD, ErrorInformation = data.ErrorString};
                        }
                    }
                    else
                    {
                        // On a timeout only the status changes. Source, Data and Status from an
                        // earlier attempt's reply stay in the response.
                        response.MivotoStatus = MIVOTOStatusType.DataBAD;
                    }

                    tries--;

                    if (response.MivotoStatus == MIVOTOStatusType.DataBAD)
                    {
                        // The 100 ms pause follows every failed attempt, including the last one,
                        // just before the loop exits.
                        Task.Delay(100).Wait();
                    }

                }
            
                return response;
            }
            catch (MIVOTODataLinkException e)
            {
                // Fields filled by an earlier attempt are kept; the exception message overwrites
                // ErrorInformation.
                response.ErrorInformation = e.Message;
                return response;
            }
        }

        /// <summary>
        /// Handle partial legacy reflash messages passed into Data Layer as a TTL-Style Reflash Message.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public DataManagerResponse HandleTTLStyleReflashMessage(TTLStyleReflashMessage message)
        {
            // Single attempt with no retry, and unlike the LabVIEW handler this method catches no
            // exceptions.
            var request = new ProtocolPacket(message)
            {
                WaitForMessageResponse = message.WaitForResponse
            };

            request.SetSourceId(_toolId);
            request.SetTargetId(_targetId);

            _layer.Transmit(request);

            // The wait time comes from the message itself, not a fixed value.
            var timeout = message.ReadTimeout;
            if ( _layer.ReceiveQueue.TryTake(out var data, timeout))
            {
                if (data.MessageBody is TTLStyleReflashMessage responseMessage)
                {
                    // DataOK only when the reply's DataOut is non-null; otherwise DataBAD with
                    // null Data.
                    return new DataManagerResponse() {Data = responseMessage.DataOut, MivotoStatus = responseMessage.DataOut != null ? MIVOTOStatusType.DataOK : MIVOTOStatusType.DataBAD};
                }
            }

            // Reached on a timeout or on a reply of another type, and both give a response with
            // default fields.
            return new DataManagerResponse();
        }
    }
}

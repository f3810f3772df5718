using System;
using System.Collections.Concurrent;
using System.Linq;
using MIVOTO.Core;
using MIVOTO.Core.Comm.Support;
using MIVOTO.Core.Data;
using MIVOTO.Core.Data.Legacy;
using MIVOTO.Core.Data.Legacy.Enums;
using Xunit;
using Status = MIVOTO.Core.Data.ComponentElinkBlockData.ComponentCommandStatus;
using Command = MIVOTO.Core.Data.ComponentElinkBlockData.ComponentCommand;

namespace MIVOTO.Tests.Core
{
    /// <summary>
    /// The block-data and LabVIEW security handlers between two plain layers: the one above
    /// collects what is handed up, the one below records what is sent down.
    /// </summary>
    public class SecurityHandlerTests
    {
        private class Layer : ProtocolLayer
        {
            public readonly BlockingCollection<string> Sent = new BlockingCollection<string>();

            public override void Transmit(IProtocolPacket txPacket)
            {
                Sent.Add(txPacket.MessageBody is LabVIEWMessageType lv ? lv.Action + " " + lv.Command : ((ComponentElinkBlockData)txPacket.MessageBody).Command.ToString());
            }
        }

        private static (BlockDataMessageSecurityHandler, Layer, Layer) BlockData()
        {
            Layer up = new Layer(), middle = new Layer(), down = new Layer();
            middle.SetUpperLayer(up);
            middle.SetLowerLayer(down);
            return (new BlockDataMessageSecurityHandler(middle, new AccessInfo()), up, down);
        }

        private static (LabVIEWMessageSecurityHandler, Layer, Layer) LabVIEW()
        {
            Layer up = new Layer(), middle = new Layer(), down = new Layer();
            middle.SetUpperLayer(up);
            middle.SetLowerLayer(down);
            return (new LabVIEWMessageSecurityHandler(middle, new AccessInfo()), up, down);
        }

        private static ComponentElinkBlockData Locked(params byte[] seed)
        {
            return new ComponentElinkBlockData { Command = Command.SeedKey, Status = Status.LockedL1, Data = seed };
        }

        private static LabVIEWMessageType Lv(lv_action_t action, lv_cmd_t command, uint data = 0)
        {
            return new LabVIEWMessageType { Action = action, Command = command, Data = new lv_data_t { u32 = data } };
        }

        private static object Handed(Layer up)
        {
            return Assert.Single(up.ReceiveQueue).MessageBody;
        }

        [Fact]
        public void UnlockEndsWhenTheRetriesRunOut()
        {
            var (bd, bdUp, bdDown) = BlockData();
            bd.HandleTxRequest(new ProtocolPacket(new ComponentElinkBlockData { Command = Command.Read }));
            bd.HandleRxRequest(new ProtocolPacket(Locked(0x12, 0x34)));
            var stillLocked = Locked(0x12, 0x34);
            bd.HandleRxRequest(new ProtocolPacket(stillLocked));

            Assert.Same(stillLocked, Handed(bdUp));
            Assert.Equal(new[] { "Read", "SeedKey" }, bdDown.Sent);

            var (lv, lvUp, lvDown) = LabVIEW();
            lv.HandleTxRequest(new ProtocolPacket(Lv(lv_action_t.LV_READ, lv_cmd_t.LV_PART_NUMBER)));
            lv.HandleRxRequest(new ProtocolPacket(Lv(lv_action_t.LV_RSP_LOCKED, lv_cmd_t.LV_PART_NUMBER)));
            lv.HandleRxRequest(new ProtocolPacket(Lv(lv_action_t.LV_RSP_SUCCESS, lv_cmd_t.LV_UNLOCK_ID, 0x1234)));
            lv.HandleRxRequest(new ProtocolPacket(Lv(lv_action_t.LV_RSP_SUCCESS, lv_cmd_t.LV_UNLOCK_ID)));
            var lvLocked = Lv(lv_action_t.LV_RSP_LOCKED, lv_cmd_t.LV_PART_NUMBER);
            lv.HandleRxRequest(new ProtocolPacket(lvLocked));

            Assert.Same(lvLocked, Handed(lvUp));
            Assert.Equal(new[] { "LV_READ LV_PART_NUMBER", "LV_READ LV_UNLOCK_ID", "LV_WRITE LV_UNLOCK_ID", "LV_READ LV_PART_NUMBER" }, lvDown.Sent);
        }

        [Theory]
        [InlineData(1, false)]
        [InlineData(0, false)]
        [InlineData(2, true)]
        public void BlockDataUnlockThatCannotGoOnHandsUpItsLastReply(int seedLength, bool keyRefused)
        {
            var (handler, up, _) = BlockData();
            handler.HandleTxRequest(new ProtocolPacket(new ComponentElinkBlockData { Command = Command.Read }));
            var last = Locked(new byte[] { 0x12, 0x34 }.Take(seedLength).ToArray());
            handler.HandleRxRequest(new ProtocolPacket(last));
            if (keyRefused)
            {
                last = new ComponentElinkBlockData { Command = Command.SeedKey, Status = Status.FAILED };
                handler.HandleRxRequest(new ProtocolPacket(last));
            }

            Assert.Same(last, Handed(up));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LabVIEWUnlockThatFailsHandsUpTheFailure(bool keyRefused)
        {
            var (handler, up, _) = LabVIEW();
            handler.HandleTxRequest(new ProtocolPacket(Lv(lv_action_t.LV_READ, lv_cmd_t.LV_PART_NUMBER)));
            handler.HandleRxRequest(new ProtocolPacket(Lv(lv_action_t.LV_RSP_LOCKED, lv_cmd_t.LV_PART_NUMBER)));
            if (keyRefused)
            {
                handler.HandleRxRequest(new ProtocolPacket(Lv(lv_action_t.LV_RSP_SUCCESS, lv_cmd_t.LV_UNLOCK_ID, 0x1234)));
            }
            var failed = Lv(lv_action_t.LV_RSP_FAILED, lv_cmd_t.LV_UNLOCK_ID);
            handler.HandleRxRequest(new ProtocolPacket(failed));

            Assert.Same(failed, Handed(up));
        }

        [Fact]
        public void AnotherHandlerDoesNotDisturbAnUnlockUnderWay()
        {
            var (bd, _, bdDown) = BlockData();
            bd.HandleTxRequest(new ProtocolPacket(new ComponentElinkBlockData { Command = Command.Read }));
            bd.HandleRxRequest(new ProtocolPacket(Locked(0x12, 0x34)));
            BlockData();
            bd.HandleRxRequest(new ProtocolPacket(new ComponentElinkBlockData { Command = Command.SeedKey, Status = Status.SUCCESS }));

            Assert.Equal(new[] { "Read", "SeedKey", "Read" }, bdDown.Sent);

            var (lv, _, lvDown) = LabVIEW();
            lv.HandleTxRequest(new ProtocolPacket(Lv(lv_action_t.LV_READ, lv_cmd_t.LV_PART_NUMBER)));
            lv.HandleRxRequest(new ProtocolPacket(Lv(lv_action_t.LV_RSP_LOCKED, lv_cmd_t.LV_PART_NUMBER)));
            LabVIEW();
            lv.HandleRxRequest(new ProtocolPacket(Lv(lv_action_t.LV_RSP_SUCCESS, lv_cmd_t.LV_UNLOCK_ID, 0x1234)));

            Assert.Equal(new[] { "LV_READ LV_PART_NUMBER", "LV_READ LV_UNLOCK_ID", "LV_WRITE LV_UNLOCK_ID" }, lvDown.Sent);
        }

        [Fact]
        public void BlockDataHandlerHandsUpAShortRawReply()
        {
            var (handler, up, _) = BlockData();
            var raw = new byte[] { 0x00, 0x04, 0x00, 0x04, 0x01, 0x02, 0x03, 0x04 };

            handler.HandleRxRequest(new ProtocolPacket(raw));

            Assert.Same(raw, Handed(up));
        }

        [Fact]
        public void BlockDataLayerGoesOnAfterAnErrorWithNoLayerAbove()
        {
            var down = new Layer();
            using (var layer = new BlockDataMessageSecurityLayer(new AccessInfo()))
            {
                layer.SetLowerLayer(down);
                layer.ReceiveQueue.Add(new ProtocolPacket(null) { Status = ProtocolPacketStatus.Error, ErrorString = "Bus off" });
                layer.ReceiveQueue.Add(new ProtocolPacket(Lv(lv_action_t.LV_READ, lv_cmd_t.LV_PART_NUMBER)));

                Assert.True(down.Sent.TryTake(out var sent, 5000));
                Assert.Equal("LV_READ LV_PART_NUMBER", sent);
            }
        }

        [Theory]
        [InlineData(Command.GoToBoot)]
        [InlineData(Command.Write)]
        public void BlockDataCommandThatAsksNoResponseEndsAsSent(Command command)
        {
            var support = new BlockDataSupport(250, 2, new Layer());

            var response = support.HandleBlockDataMessageDataManager(new ComponentElinkBlockData { Command = command, WaitForResponse = false });

            Assert.Equal(MIVOTOStatusType.DataOK, response.MivotoStatus);
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using MIVOTO.Core.Data.J1939;
using MIVOTO.J1939;
using MIVOTO.J1939.DM;
using MIVOTO.J1939.MIVOTO;
using MIVOTO.J1939.SAE;
using Xunit;
using J1939Request = MIVOTO.J1939.Request;
using MeasurementStatus = MIVOTO.J1939.MessageBase.MeasurementStatus;

namespace MIVOTO.Tests.J1939
{
    public class J1939MessageTests
    {
        internal static J1939RxMsgType Rx(uint pgn, params byte[] data)
        {
            return new J1939RxMsgType(0, pgn, 0xFF, 0x26, 0, data);
        }

        private static void AssertFrame(J1939TxMsgType msg, uint pgn, byte dest, byte src, params byte[] data)
        {
            Assert.Equal(pgn, msg.MsgPgn);
            Assert.Equal(6, msg.Priority);
            Assert.Equal(dest, msg.MsgDestination);
            Assert.Equal(src, msg.MsgSource);
            Assert.Equal(data, msg.MsgData);
        }

        [Fact]
        public void DM1_Parse_ReadsLampsAndEveryDtcSkippingPadding()
        {
            var data = new List<byte> { 0x04, 0xFF, 0xBE, 0x00, 0x02, 0x05, 0x6E, 0x00, 0x03, 0x01, 0xFF, 0xFF };

            var dm1 = DM1.Parse(data);

            Assert.True(dm1.IsActiveLamps);
            Assert.Equal(DMLampStatus.On, dm1.Lamp.StatusAmberLamp);
            Assert.Equal(new uint[] { 190, 110 }, dm1.TroubleCodes.Select(d => d.SPN));
            Assert.Equal(new uint[] { 2, 3 }, dm1.TroubleCodes.Select(d => d.FMI));
        }

        [Fact]
        public void LampStatus_Parse_MapsEachLampFromItsBitPairAndFlashCode()
        {
            // Every lamp is on (01); flash codes: malfunction 11, red stop 01, amber 00, protect 10.
            var lamps = LampStatus.Parse(new byte[] { 0x55, 0xD2 });

            Assert.Equal(DMLampStatus.On, lamps.StatusMalfuntionLamp);
            Assert.Equal(DMLampStatus.FastFlash, lamps.StatusRedStopLamp);
            Assert.Equal(DMLampStatus.SlowFlash, lamps.StatusAmberLamp);
            Assert.Equal(DMLampStatus.Off, lamps.StatusProtectLamp);
        }

        [Fact]
        public void DTC_Parse_Unpacks19BitSpnFmiConversionFlagAndCount()
        {
            var dtc = DTC.Parse(new byte[] { 0x6E, 0x02, 0xA3, 0x85 });

            Assert.Equal(0x5026Eu, dtc.SPN);
            Assert.Equal(3u, dtc.FMI);
            Assert.True(dtc.SPNConvertionMethod);
            Assert.Equal(5, dtc.Count);
            Assert.Equal("SPN: 0x5026E -- FMI: 3 -- OC: 5", dtc.ToString());
        }

        [Fact]
        public void DM3_GenerateRequest_RequestsPgnFECCFromTarget()
        {
            AssertFrame(DM3.GenerateDM3Request(0x00, 0xF9), 0xEA00, 0x00, 0xF9, 0xCC, 0xFE, 0x00);
        }

        [Fact]
        public void DM13_SetupMsg_PacksActionTwiceAndLeavesHoldSuspendNotAvailable()
        {
            var msg = DM13.GenerateDM13SetupMsg(0x00, 0xF9, DM13.Dm13Action.StartBroadcast);

            AssertFrame(msg, 0xDF00, 0x00, 0xF9, 0x7D, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF);
        }

        [Fact]
        public void DM13_HoldSuspend_IsGlobalWithHoldHighNibbleAndSuspendLowNibble()
        {
            var msg = DM13.GenerateDM13HoldSuspend(0xF9, DM13.Dm13HoldState.DevicesModified,
                DM13.Dm13SuspendState.TemporarySuspensionofAllBroadcast);

            AssertFrame(msg, 0xDF00, 0xFF, 0xF9, 0xFF, 0xFF, 0xFF, 0x12, 0xFF, 0xFF, 0xFF, 0xFF);
        }

        [Fact]
        public void DM19_Parse_ReadsCvnAndCalIdUpToTerminator()
        {
            var dm19 = DM19.Parse(Rx(0xD300, 0xEF, 0xCD, 0xAB, 0x89, (byte)'C', (byte)'A', (byte)'L', (byte)'1', 0x00, (byte)'X'));

            Assert.Equal(0x89ABCDEFu, dm19.CVN);
            Assert.Equal("CAL1", dm19.CalID);
        }

        [Fact]
        public void Acknowledgement_Parse_ReadsControlAddressAndThreeBytePgn()
        {
            var ack = Acknowledgement.Parse(Rx(0xE800, 0x01, 0xFF, 0xFF, 0xFF, 0x26, 0xCA, 0xFE, 0x01));

            Assert.Equal(Acknowledgement.ControlByte.NACK, ack.Control);
            Assert.Equal(0x26, ack.AddressOf);
            Assert.Equal(0x1FECAu, ack.PgnOfRequest);
        }

        [Fact]
        public void Request_GenerateRequest_SendsLow3PgnBytesOnEA00()
        {
            AssertFrame(J1939Request.GenerateRequest(0x17, 0xF9, 0xAB01FEF1), 0xEA00, 0x17, 0xF9, 0xF1, 0xFE, 0x01);
        }

        [Fact]
        public void MotorCommand_GenerateMsg_PacksStateBitsAndHalfStepSpeeds()
        {
            var msg = new MotorCommandMessage().GenerateMsg(0xF9, 0x40, MotorCommandMessage.MotorOnOffDirCommand.On,
                MotorCommandMessage.PowerHoldCommand.On, 1000, 50);

            AssertFrame(msg, 0xEF00, 0x40, 0xF9, 0xF5, 0xD0, 0x07, 0x64, 0xFF, 0xFF, 0xFF, 0xFF);
        }

        [Fact]
        public void MotorStatus1_Parse_ReadsFiveBitStatusRawPowerAndHalfStepSpeeds()
        {
            var status = MotorStatus1.Parse(Rx(0xFF03, 0xC1, 0xD0, 0x07, 0x12, 0x34, 0x23, 0x01, 0xC8));

            Assert.Equal(MotorStatus1.OnOffDirStatus.On, status.OnOffStatus);
            Assert.Equal(MotorStatus1.ControllerStatus.NormalOperation, status.CtrlStatus);
            Assert.Equal(1000.0, status.MeasuredMotorSpeed);
            Assert.Equal(0x0123u, status.MeasuredMotorPower);
            Assert.Equal(100.0, status.MeasuredMotorPctSpeed);
        }

        [Fact]
        public void MotorStatus2_Parse_UnpacksStatusBitsAndScalesTemperatureAndPower()
        {
            var status = MotorStatus2.Parse(Rx(0xFF23, 0x9E, 0xD0, 0x07, 0xA0, 0x24, 0x90, 0x01, 0xF9));

            Assert.Equal(MotorStatus2.OnOffDirStatus.Reverse, status.OnOffStatus);
            Assert.Equal(MotorStatus2.ControllerStatus.SpeedLimitedDueToTorqueLimit, status.CtrlStatus);
            Assert.Equal(MotorStatus2.CommandStatus.CommandDefault, status.CmdStatus);
            Assert.Equal(1000.0, status.MeasuredMotorSpeed);
            Assert.Equal(20.0, status.MeasuredExternalTemp);
            Assert.Equal(MeasurementStatus.Ok, status.MeasuredExternalTempStatus);
            Assert.Equal(200.0, status.MeasuredMotorPower);
            Assert.Equal(MeasurementStatus.Ok, status.MeasuredMotorPowerStatus);
            Assert.Equal(MotorStatus2.ServiceIndicator.ServiceRequired, status.SvcIndicator);
            Assert.Equal(MotorStatus2.OperationStatus.NotOperable, status.OpStatus);
        }

        [Fact]
        public void MeasuredExternalTemperature_Parse_ScalesBytes1And2ToCelsius()
        {
            var temp = MeasuredExternalTemperature.Parse(Rx(0xFF43, 0x00, 0xA0, 0x24, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF));

            Assert.Equal(20.0, temp.MeasuredTemperature);
            Assert.Equal(MeasurementStatus.Ok, temp.Status);
        }

        [Fact]
        public void EAFamilyCommand_GenerateMsg_UsesFamilyPgnAndNotAvailableDefaults()
        {
            var cmd = new ElectrifiedAccFamilyCommandMsg(ElectrifiedAccFamilyCommandMsg.CommandPgn.EAPECF1C_ElectrifiedAccessoryPowerElectronicsCoolanFan1);

            var msg = cmd.GenerateMsg(0xF9, 0x50, ElectrifiedAccFamilyCommandMsg.MotorOnOffDirCommand.Reverse);

            AssertFrame(msg, 30720, 0x50, 0xF9, 0xFE, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF);
        }

        [Fact]
        public void EAFamilyStatus_Parse_KeepsPgnAndFlagsNotAvailableAndErrorValues()
        {
            var pgn = ElectrifiedAccFamilyStatusMsg.StatusPgn.EAPMCF2S_ElectrifiedAccessoryPropulsionMotorCoolantFan2Status;

            var status = new ElectrifiedAccFamilyStatusMsg(pgn).Parse(Rx(64504, 0x45, 0x64, 0x00, 0xFF, 0xFF, 0x10, 0xFE, 0xF4));

            Assert.Equal(pgn, status.PgnEnum);
            Assert.Equal(ElectrifiedAccFamilyStatusMsg.OnOffDirStatus.On, status.OnOffStatus);
            Assert.Equal(ElectrifiedAccFamilyStatusMsg.ControllerStatus.UnableToStart, status.CtrlStatus);
            Assert.Equal(ElectrifiedAccFamilyStatusMsg.CommandStatus.CommandExternal, status.CmdStatus);
            Assert.Equal(50.0, status.MeasuredMotorSpeed);
            Assert.Equal(MeasurementStatus.NotAvailable, status.MeasuredExternalTempStatus);
            Assert.Equal(MeasurementStatus.Error, status.MeasuredMotorPowerStatus);
            Assert.Equal(ElectrifiedAccFamilyStatusMsg.ServiceIndicator.ServiceNotRequired, status.SvcIndicator);
            Assert.Equal(ElectrifiedAccFamilyStatusMsg.OperationStatus.DeratedOperation, status.OpStatus);
        }

        [Theory]
        [InlineData(110, 50.0, new byte[] { 0x5A, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF })]
        [InlineData(190, 1500.0, new byte[] { 0xFF, 0xFF, 0xFF, 0xE0, 0x2E, 0xFF, 0xFF, 0xFF })]
        public void DataBase_ToJ1939TxMsg_ScalesValueIntoRecordPosition(int spn, double value, byte[] expected)
        {
            var record = J1939DataBase.DefaultDb.Single(r => r.SPN == spn);

            var msg = record.ToJ1939TxMsg(0xFF, 0xF9, value);

            Assert.Equal(record.PGN, msg.MsgPgn);
            Assert.Equal(expected, msg.MsgData);
        }
    }
}

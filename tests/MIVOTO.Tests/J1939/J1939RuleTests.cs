using System;
using System.Collections.Generic;
using System.Linq;
using MIVOTO.J1939;
using MIVOTO.J1939.DM;
using MIVOTO.J1939.MIVOTO;
using MIVOTO.J1939.SAE;
using Xunit;

namespace MIVOTO.Tests.J1939
{
    /// <summary>
    /// Rules and error paths shared by the J1939 messages.
    /// </summary>
    public class J1939RuleTests
    {
        [Fact]
        public void DTC_Parse_ShortPayload_Throws()
        {
            Assert.Throws<ArgumentException>(() => DTC.Parse(new byte[] { 0xBE, 0x00, 0x02 }));
        }

        [Theory]
        [InlineData(6, 1)]
        [InlineData(2, 0)]
        [InlineData(9, 1)]
        public void DM1_Parse_SingleDtcOrLampOnlyPayload(int length, int dtcCount)
        {
            var data = new List<byte> { 0x00, 0xFF, 0xBE, 0x00, 0x02, 0x05, 0xFF, 0xFF, 0xFF }.Take(length).ToList();

            var dm1 = DM1.Parse(data);

            Assert.Equal(dtcCount, dm1.TroubleCodes.Count);
            Assert.All(dm1.TroubleCodes, d => Assert.Equal(190u, d.SPN));
        }

        [Fact]
        public void DM1_LampFieldsNotAvailable_AreOffAndNotActive()
        {
            var dm1 = DM1.Parse(new List<byte> { 0xFF, 0xFF });

            Assert.False(dm1.IsActiveLamps);
            Assert.Equal(DMLampStatus.Off, dm1.Lamp.StatusMalfuntionLamp);
        }

        [Fact]
        public void DM19_CalIdWithoutTerminator_RunsToEndOfDataAsLatin1()
        {
            var dm19 = DM19.Parse(J1939MessageTests.Rx(0xD300, 0x01, 0x00, 0x00, 0x00, (byte)'A', 0xE9));

            Assert.Equal(1u, dm19.CVN);
            Assert.Equal("A\u00E9", dm19.CalID);
        }

        [Theory]
        [InlineData(0xFDFFu, MessageBase.MeasurementStatus.Ok)]
        [InlineData(0xFE00u, MessageBase.MeasurementStatus.Error)]
        [InlineData(0xFFFFu, MessageBase.MeasurementStatus.NotAvailable)]
        public void GetMeasurementStatus_RangeEdges(uint raw, MessageBase.MeasurementStatus expected)
        {
            Assert.Equal(expected, MessageBase.GetMeasurementStatus(raw));
        }

        [Fact]
        public void MotorStatus1_Parse_WrongPgn_Throws()
        {
            var rx = J1939MessageTests.Rx(MotorStatus2.Pgn, 0, 0, 0, 0, 0, 0, 0, 0);

            Assert.Throws<ArgumentException>(() => MotorStatus1.Parse(rx));
        }

        [Fact]
        public void EAFamilyStatus_Parse_OtherFamilyMemberPgn_Throws()
        {
            var parser = new ElectrifiedAccFamilyStatusMsg(ElectrifiedAccFamilyStatusMsg.StatusPgn.EAMS_ElectrifiedAccessoryMotorStatus);
            var rx = J1939MessageTests.Rx((uint)ElectrifiedAccFamilyStatusMsg.StatusPgn.EAPECF1S_ElectrifiedAccessoryPowerElectronicsCoolanFan1Status,
                0, 0, 0, 0, 0, 0, 0, 0);

            Assert.Throws<ArgumentException>(() => parser.Parse(rx));
        }

        [Fact]
        public void DataBase_ToJ1939TxMsg_ValueOutOfFieldRange_Throws()
        {
            var coolant = J1939DataBase.DefaultDb.Single(r => r.SPN == 110);

            Assert.Throws<OverflowException>(() => coolant.ToJ1939TxMsg(0xFF, 0xF9, 300));
        }
    }
}

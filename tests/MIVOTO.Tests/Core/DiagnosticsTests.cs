using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using MIVOTO.Core.Data;
using MIVOTO.Core.Data.Diagnostics;
using MIVOTO.Core.Data.Diagnostics.Info;
using MIVOTO.Core.Data.Diagnostics.Json;
using MIVOTO.Tools.Diagnostics;
using MIVOTO.Tools.Diagnostics.Diagnostics;
using MIVOTO.Tools.Diagnostics.Model;
using Newtonsoft.Json;
using Xunit;

namespace MIVOTO.Tests.Core
{
    public class DiagnosticsTests
    {
        public class Holder
        {
            [XmlElement("Diagnostics")]
            public DiagnosticList Diagnostics { get; set; }
        }

        public const string CpJson = @"{""Diags"":[
            {""Code"":""03-07"",""Active"":1,""PreviousActive"":1,""Pending"":1,""PreviousPending"":1,""History"":0,""Reconfirm"":1,""IsUserVisible"":true,
             ""Description"":""Fan stalled"",""Detail"":""Fan 1"",""TS1"":""Check the fan"",""TS2"":""Check the wiring""},
            {""Code"":""04-01"",""Active"":1,""PreviousActive"":1,""Pending"":1,""PreviousPending"":1,""History"":0,""Reconfirm"":1,""IsUserVisible"":true,
             ""Description"":""Pump open circuit""}]}";

        private static DiagnosticCollection Decoded()
        {
            var section = CompatibilityTests.Load()["D"];
            var values = new MIVOTOConvert(true).DecodeByteArray(CompatibilityTests.SectionD(), section);
            return DiagnosticCollection.Parse(values, section);
        }

        [Fact]
        public void SectionDataGivesDiagnostics()
        {
            var diags = Decoded();

            var first = (Diagnostic)diags[0];
            Assert.Equal(3, first.FaultCode.PrimaryCode);
            Assert.Equal(7, first.FaultCode.SecondaryCode);
            Assert.Equal(StatusCode.StatusEnum.Active, first.Status.StatusCode.StatusValue);
            Assert.Equal(2, first.Count);
            Assert.Equal(TimeSpan.FromHours(10), first.FirstTime);
            Assert.Equal(TimeSpan.FromHours(1.5), first.Duration);
            Assert.Equal(StatusCode.StatusEnum.History, ((Diagnostic)diags[1]).Status.StatusCode.StatusValue);
        }

        [Fact]
        public void StateRecordsGiveExtendedDiagnosticsAndSecondsWithoutAUnit()
        {
            var section = new CompatibilitySection("D", "1", new List<CompatibilityVariable>(), 0);
            var values = new MIVOTOConvertReturnDictionary
            {
                { "D_Diag_Code[0]", new MIVOTOConvertReturn("1025", 1025) },
                { "D_Diag_State[0]", new MIVOTOConvertReturn("12", 12) },
                { "D_Diag_Count[0]", new MIVOTOConvertReturn("300", 300) },
                { "D_Diag_ActiveIgnCounter[0]", new MIVOTOConvertReturn("70", 70) },
                { "D_Diag_Recent_Time[0]", new MIVOTOConvertReturn("90", 90) },
                { "D_Diag_First_Clock[0]", new MIVOTOConvertReturn("807540870", 807540870) }
            };

            var diag = (DiagnosticExt)DiagnosticCollection.Parse(values, section)[0];

            Assert.Equal(State.StateEnum.ReconfirmingActive, diag.State.Value);
            Assert.Equal(300, diag.Count);
            Assert.Equal(6, diag.ActiveIgnCounter);
            Assert.Equal(TimeSpan.FromSeconds(90), diag.RecentTime);
            Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 12, DateTimeKind.Utc), diag.EcuFirstClock);
            Assert.Empty(DiagnosticCollection.Parse(new MIVOTOConvertReturnDictionary(), section));
        }

        [Fact]
        public void DiagnosticListRoundTripsThroughXmlAndJson()
        {
            var list = new DiagnosticList(Decoded().Values.Append(new DiagnosticExt { FaultCode = new FaultCode(0x0502), State = new State(State.StateEnum.Pending) }));

            var serializer = new XmlSerializer(typeof(Holder));
            var text = new StringWriter();
            serializer.Serialize(text, new Holder { Diagnostics = list });
            var fromXml = ((Holder)serializer.Deserialize(new StringReader(text.ToString()))).Diagnostics;

            var settings = new JsonSerializerSettings { Converters = { new DiagnosticListJsonConverter() } };
            var fromJson = JsonConvert.DeserializeObject<List<IDiagnosticBase>>(JsonConvert.SerializeObject(list), settings);

            foreach (var back in new[] { fromXml.ToList(), fromJson })
            {
                Assert.Equal(new[] { typeof(Diagnostic), typeof(Diagnostic), typeof(DiagnosticExt) }, back.Select(x => x.GetType()));
                Assert.Equal(TimeSpan.FromHours(12.5), back[0].RecentTime);
                Assert.Equal(StatusCode.StatusEnum.Active, ((Diagnostic)back[0]).Status.StatusCode.StatusValue);
                Assert.Equal(State.StateEnum.Pending, ((DiagnosticExt)back[2]).State.Value);
            }
        }

        [Fact]
        public void ReadingDiagnosticListsBuildsNoSerializerPerEntry()
        {
            var serializer = new XmlSerializer(typeof(Holder));
            var text = new StringWriter();
            serializer.Serialize(text, new Holder { Diagnostics = new DiagnosticList(Decoded().Values) });
            serializer.Deserialize(new StringReader(text.ToString()));
            int Generated() => AppDomain.CurrentDomain.GetAssemblies().Count(a => a.IsDynamic);
            var before = Generated();

            for (var i = 0; i < 10; i++)
            {
                serializer.Deserialize(new StringReader(text.ToString()));
            }

            Assert.InRange(Generated() - before, 0, 5);
        }

        [Fact]
        public void DiagInfosFindsDescriptions()
        {
            var infos = DiagInfos.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(
                @"{""Diags"":[{""primary"":5,""secondary"":0,""source"":""Pump"",""description"":""Pump fault""},
                             {""primary"":1,""secondary"":0,""source"":""Fan"",""description"":""Any fan""},
                             {""primary"":1,""secondary"":2,""source"":""Fan 2"",""description"":""Fan two""}]}")));

            Assert.Equal("Pump 3", infos.GetDiagDetailInfo(5, 3).source);
            Assert.Equal("Fan two", infos.GetDiagDetailInfo(1, 2).description);
            Assert.Equal("Any fan", infos.GetDiagDetailInfo(1, 11).description);
            Assert.Equal("Unknown Diagnostic.", infos.GetDiagDetailInfo(9, 9).source);
        }

        [Fact]
        public void CatalogueMapsDiagnosticsForDisplay()
        {
            var catalogue = CPDiagInfos.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(CpJson)));
            var diags = Decoded();

            var active = diags[0].MapFromIDiagnosticBase(TimeSpan.FromHours(20), catalogue);
            var history = diags[1].MapFromIDiagnosticBase(TimeSpan.FromHours(20), catalogue);

            Assert.True(active.IsUserVisible);
            Assert.Equal("ACTIVE", active.Status);
            Assert.Equal("Fan stalled", active.DiagInfo.Description);
            Assert.Equal(-65536, active.Colors.BackColor);
            Assert.Equal(15, active.PctTimeActive, 6);
            Assert.False(history.IsUserVisible);
            Assert.Null(catalogue.GetDiagDetailInfo(9, 9));
        }

        [Fact]
        public void StatusAndStateNamesShowEachVisibleState()
        {
            Assert.Equal("PREVIOUS ACTIVE", StatusCode.StatusEnum.Inactive.ToDiagStateString());
            Assert.Equal("PENDING", StatusCode.StatusEnum.ActivePending.ToDiagStateString());
            Assert.Equal("PREVIOUS PENDING", StatusCode.StatusEnum.InactivePending.ToDiagStateString());
            Assert.Equal("RECONFIRM ACTIVE", State.StateEnum.ReconfirmingActive.ToDiagStateString());
            Assert.Equal("N/A", State.StateEnum.Invalid.ToDiagStateString());

            var catalogue = CPDiagInfos.Load(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(CpJson)));
            var pending = new DiagnosticExt { FaultCode = new FaultCode(0x0307), State = new State(State.StateEnum.PreviousPending) };
            var info = pending.MapFromIDiagnosticBase(TimeSpan.FromHours(1), catalogue);
            Assert.True(info.IsUserVisible);
            Assert.Equal(-256, info.Colors.BackColor);
        }
    }
}

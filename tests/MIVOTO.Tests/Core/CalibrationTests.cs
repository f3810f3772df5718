using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MIVOTO.Core;
using MIVOTO.Core.Data;
using MIVOTO.Core.Data.Calibrate.Calibration;
using MIVOTO.Core.Data.ConfigDef;
using MIVOTO.Core.PartNumber;
using Xunit;

namespace MIVOTO.Tests.Core
{
    public class CalibrationTests
    {
        private const string AppCal = @"<configuration>
  <header><description>demo</description><compatibility>0xA1000D09</compatibility><pn>A0001-00002-003</pn></header>
  <calibration calibrationType=""application"" protocol=""MAP"">
    <parameter><name>A_CAC_Hi_Temp</name><value>90.5</value></parameter>
    <parameter><lvCommandName>LV_X</lvCommandName><lvData>5</lvData></parameter>
  </calibration>
</configuration>";

        private const string ConfigCal = @"<configuration>
  <header><description>cfg</description><compatibility>0xA1000D09</compatibility><pn>C0001-00002-003</pn></header>
  <calibration calibrationType=""configuration"" protocol=""MAP"">
    <parameter><name>C_Fan[1]</name><value>1</value></parameter>
    <parameter><name>C_Fan[2]</name><value>2</value></parameter>
  </calibration>
</configuration>";

        private const string BaseCal = @"<configuration>
  <header><description>base</description><compatibility>0xA1000D09</compatibility><pn>B0001-00002-003</pn></header>
  <code>S00600000FC</code>
</configuration>";

        private static readonly string Kit = @"<swKit pn=""S0001-00002-003""><description>system kit</description>
  <swKit pn=""K0001-00002-003""><description>k kit</description>
    <commProtocol>J1939_MAP</commProtocol>
    <A>" + AppCal + @"</A>
    <C>" + ConfigCal + @"</C>
    <B>" + BaseCal + @"</B>
  </swKit>
  <component type=""master"">
    <location>Left</location><address>23</address><swKitPn>K0001-00002-003</swKitPn>
    <DataLinks/><physicalLink>CANChannel1</physicalLink>
  </component>
</swKit>";

        private const string Metadata = @"<ConfigurationMetadata ConfigurationNumber=""C0001-00002-003"">
  <UserInput UserEntry=""x""/>
  <EngrNames><EngrName Partial=""Fan"" Assignment=""F""/></EngrNames>
  <PrettyNames><PrettyName Var=""A_CAC_Hi_Temp"" LongName=""CAC High"" ShortName=""CACH"" Unit=""degC"" Security=""Programmer"" Sequence=""1""/></PrettyNames>
  <CalibrationFeatures><CalibrationFeature VariableName=""A_X"" PrettyName=""X"" Value=""{A_X, degC, 0, 1, &quot;On&quot;, 2, &quot;Off&quot;}"" Description=""d""/></CalibrationFeatures>
  <Gauges><Gauge Name=""g"" MinMetric=""0"" MaxMetric=""{A_CAC_Hi_Temp}"" Setpoint=""5"" VarName=""A_T"" Units=""C"" GaugeType=""dial"" GaugeInstance=""1"" Scale=""1"" Offset=""0"" PadMax=""1"" PadMin=""0""/></Gauges>
  <Relationships>
    <MultiHisto><Var index=""1"">B</Var><Var index=""0"">A</Var></MultiHisto>
    <Event_Active><Event>E</Event><Active>Ac</Active></Event_Active>
  </Relationships>
  <HatItems>
    <HistoEnum VariableName=""v""><XBin Index=""0"" Type=""String"" Value=""Off""/></HistoEnum>
    <Accumulator LongName=""acc""><Time Whole=""1"" Fraction=""2"" XUnit=""h""/><Value Whole=""3"" Fraction=""4""/></Accumulator>
  </HatItems>
</ConfigurationMetadata>";

        // Jobs: load and save calibration files, kit files and configuration metadata.

        [Fact]
        public void ApplicationCalibrationLoadsHeaderAndBothParameterStyles()
        {
            var cal = XmlUtility.LoadFromXElement<ApplicationCalibration>(XElement.Parse(AppCal));

            Assert.Equal("A0001-00002-003", cal.PartNumber.FullPartNumber);
            Assert.Equal("A1000D09", cal.CompatibilityNumber);
            Assert.Equal(new[] { "A_CAC_Hi_Temp", "LV_X" }, cal.Parameters.Select(p => p.Name));
            Assert.Equal("5", cal["LV_X"].Value);
            Assert.Equal(90.5f, cal.cacMAX);
        }

        [Fact]
        public void CalibrationSavesToFileAndLoadsBack()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var path = Path.Combine(dir, "cal.xml");
            var cal = XmlUtility.LoadFromXElement<ConfigurationCalibration>(XElement.Parse(ConfigCal));

            XmlUtility.SaveAsXml(path, XmlUtility.GetXElementFromSerialization<ConfigurationCalibration>(cal));
            var back = XmlUtility.LoadFromXMLFile<ConfigurationCalibration>(path);
            var saved = XmlUtility.LoadXml(path);
            Directory.Delete(dir, true);

            Assert.Equal("C0001-00002-003", back.PartNumber.ToString());
            Assert.Equal(cal.Parameters, back.Parameters);
            Assert.Equal("configuration", back.CalSections[0].CalType);
            Assert.Equal("C_Fan[1]", saved.Descendants("name").First().Value);
        }

        [Fact]
        public void SwKitSystemLoadsNestedKitAndComponents()
        {
            var system = MivotoSwKitSystem.Load(XElement.Parse(Kit));

            Assert.Equal(PartNumberType.S, system.PartNumber.NumberType);
            var kFile = Assert.Single(system.KFiles);
            Assert.Equal("K0001-00002-003", kFile.PartNumber.ToString());
            Assert.Equal(MIVOTOProtocolType.J1939_MAP, Assert.Single(kFile.CommProtocolList));
            Assert.Equal("B0001-00002-003", kFile.BaseSoftwarePN.ToString());
            Assert.Equal("S00600000FC", kFile.BaseSW.SW.SRecordCode);
            Assert.Equal("A0001-00002-003", kFile.ApplicationSoftwarePN.ToString());
            Assert.Equal(new[] { "C_Fan[0]", "C_Fan[1]" }, kFile.ConfigSW.SW.Parameters.Select(p => p.Name));
            var component = Assert.Single(system.Ingredients);
            Assert.Equal(MIVOTO.Core.Data.IngredientType.master, component.Type);
            Assert.Equal(23, component.Address);
            Assert.Equal(DataLinkPhysicalType.CANChannel1, component.DataLinkPhysicalType);
        }

        [Fact]
        public void SwKitSystemSavesUnderPartNumberAndLoadsBack()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var system = MivotoSwKitSystem.Load(XElement.Parse(Kit));

            system.Save(dir);
            var path = Path.Combine(dir, "S0001-00002-003.xml");
            var back = MivotoSwKitSystem.Load(path);
            var text = File.ReadAllText(path);
            Directory.Delete(dir, true);

            Assert.Contains("<base>B0001-00002-003</base>", text);
            Assert.Equal("S0001-00002-003", back.PartNumber.ToString());
            Assert.Equal(system.KFiles[0].AppSW.SW.Parameters, back.KFiles[0].AppSW.SW.Parameters);
            Assert.Equal(system.KFiles[0].ConfigSW.SW.Parameters, back.KFiles[0].ConfigSW.SW.Parameters);
            Assert.Equal(system.Ingredients, back.Ingredients);
        }

        [Fact]
        public void ConfigurationMetadataLoadsAndSaves()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var path = Path.Combine(dir, "meta.xml");
            var meta = XmlUtility.LoadFromXElement<ConfigurationMetadata>(XElement.Parse(Metadata));

            meta.Save(path);
            var back = XmlUtility.Load<ConfigurationMetadata>(path);
            Directory.Delete(dir, true);

            foreach (var m in new[] { meta, back })
            {
                Assert.Equal("C0001-00002-003", m.PartNumber);
                Assert.Equal("F", m.EngineeringNames[0].Assignment);
                Assert.Equal(UserLevel.Programmer, m.PrettyNames[0].Security);
                Assert.True(m.Gauges[0].IsUsingExpressions);
                Assert.Equal(new[] { "A", "B" }, m.Relationships.MultiHistograms[0].Vars.Select(v => v.Name));
                Assert.Equal("Off", m.HatItems.HistoEnums[0].XBins[0].Value);
                Assert.Equal("3", m.HatItems.Accumulators[0].Value.Whole);
            }
        }

        // Rules and error paths.

        [Fact]
        public void NormalizeArrayNamesShiftsOnlyOneBasedArrays()
        {
            var xml = AppCal.Replace("<parameter><name>A_CAC", @"<parameter><name>A_Zero[0]</name><value>3</value></parameter>
    <parameter><name>A_Zero[1]</name><value>4</value></parameter>
    <parameter><name>A_One[1]</name><value>1</value></parameter>
    <parameter><name>A_One[2]</name><value>2</value></parameter>
    <parameter><name>A_CAC");
            var cal = XmlUtility.LoadFromXElement<ApplicationCalibration>(XElement.Parse(xml));

            cal.NormalizeArrayNames();

            Assert.Equal(new[] { "A_Zero[0]", "A_Zero[1]", "A_One[0]", "A_One[1]", "A_CAC_Hi_Temp", "LV_X" },
                cal.Parameters.Select(p => p.Name));
        }

        [Fact]
        public void KFileRejectsNonKPartNumberWithKMessage()
        {
            var ex = Assert.Throws<ArgumentOutOfRangeException>(
                () => new MivotoSwKitKFile("A0001-00002-003", null, null, null, null, "d"));

            Assert.Equal("partNumber", ex.ParamName);
            Assert.StartsWith("Was expecting a K part number.", ex.Message);
        }

        [Fact]
        public void KitWithBadPartNumberFailsToLoad()
        {
            var ex = Assert.Throws<InvalidOperationException>(
                () => MivotoSwKitSystem.Load(XElement.Parse(Kit.Replace("K0001-00002-003\"", "K0001-0002-003\""))));

            Assert.IsType<ArgumentException>(ex.InnerException);
        }

        [Theory]
        [InlineData("X[007]", "true", "X[7]", "1", true)]
        [InlineData("X[7]", "2", "X[7]", "2.5", false)]
        [InlineData("X", "On", "X", "On", true)]
        [InlineData("X", "On", "Y", "On", false)]
        public void CalibrationParameterEqualityIsNumericAndIndexAware(string name, string value, string otherName, string otherValue, bool equal)
        {
            var a = new MIVOTOCalibration.CalibrationParameter(name, value);
            var b = new MIVOTOCalibration.CalibrationParameter(otherName, otherValue);

            Assert.Equal(equal, a.Equals(b));
        }

        [Fact]
        public void ValueExpressionsReadVariableUnitAndPairs()
        {
            var expr = Assert.Single(ConfigurationMetadata.GetValueExpressions("x {A_X, degC, 0, 1, \"On\", 2, \"Off\"} y"));

            Assert.Equal("A_X", expr.VariableName);
            Assert.Equal("degC", expr.Unit);
            Assert.Equal("0", expr.DisableValue);
            Assert.Equal(new[] { "On", "Off" }, expr.ValuePairs.Select(p => p.Text));
            Assert.Equal(new[] { 1.0, 2.0 }, expr.ValuePairs.Select(p => p.Value));
        }
    }
}

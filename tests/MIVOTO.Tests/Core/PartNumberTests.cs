using System;
using MIVOTO.Core.PartNumber;
using Xunit;
using PnType = MIVOTO.Core.PartNumber.PartNumberType;
using PnKind = MIVOTO.Core.PartNumber.MivotoPn.MivotoPnType;

#pragma warning disable CS0618 // StandardPartNumber and PAPartNumber are obsolete but still in use

namespace MIVOTO.Tests.Core
{
    public class PartNumberTests
    {
        // Jobs: parse, validate and format each kind.

        [Fact]
        public void CalibrationPartNumberParsesTextAndPacksFields()
        {
            var pn = CalibrationPartNumber.Parse("K0001-00002-003M");

            Assert.Equal(PnType.K, pn.NumberType);
            Assert.Equal((1u << 21) | (1u << 20) | (2u << 6) | 3u, pn.ValueAsUInt);
            Assert.Equal("K0001-00002-003M", pn.ToString());
            Assert.Throws<ArgumentException>(() => CalibrationPartNumber.Parse("X0001-00002-003"));
        }

        [Fact]
        public void CalibrationPartNumberUnpacksUintWithGivenLetter()
        {
            var pn = CalibrationPartNumber.Parse((2047u << 21) | (8191u << 6) | 63u, PnType.App);

            Assert.Equal("A2047-08191-063", pn.FullPartNumber);
            Assert.False(pn.IsModified);
            Assert.Equal(pn, CalibrationPartNumber.Parse("A2047-08191-063"));
        }

        [Theory]
        [InlineData("C0012-00034-005M", PnKind.ConfigSw, "C0012-00034-005M", (12u << 21) | (1u << 20) | (34u << 6) | 5u)]
        [InlineData("0012345678", PnKind.Std, "12345678", 12345678u)]
        [InlineData("EXA12345678", PnKind.Exa, "EXA12345678", 0u)]
        [InlineData("1234567890AB01", PnKind.SalesKit, "1234567890AB01", 0u)]
        [InlineData("9876543210", PnKind.Std, "9876543210", 0u)]
        [InlineData("12-34", PnKind.Std, "0", 0u)]
        public void MivotoPnParsesEachKind(string text, PnKind kind, string printed, uint value)
        {
            var pn = MivotoPn.Parse(text);

            Assert.Equal(kind, pn.PartNumberType);
            Assert.Equal(printed, pn.ToString());
            Assert.Equal(value, pn.ValueAsUint);
        }

        [Fact]
        public void MivotoPnFromUintFormatsAndSettersRepack()
        {
            var pn = MivotoPn.Parse((7u << 21) | (8u << 6) | 9u, PnKind.KitSw);

            Assert.Equal("K0007-00008-009", pn.ToString());
            pn.SetRevision(10).SetModified(true);
            Assert.Equal("K0007-00008-010M", pn.ToString());
            Assert.Equal((7u << 21) | (1u << 20) | (8u << 6) | 10u, pn.ValueAsUint);
            Assert.Null(MivotoPn.Parse(1u, PnKind.Invalid));
        }

        [Theory]
        [InlineData("A0001-00002-003", PnType.App)]
        [InlineData("B0001-00002-003", PnType.Base)]
        [InlineData("C0001-00002-003", PnType.Config)]
        [InlineData("K0001-00002-003", PnType.K)]
        [InlineData("S0001-00002-003", PnType.S)]
        [InlineData("0001-00002-003", PnType.MissingLetter)]
        [InlineData("EXA12345678AB01", PnType.SalesKit)]
        [InlineData("EXA12345678", PnType.Exa)]
        [InlineData("1234567890", PnType.Std)]
        [InlineData("123456789", PnType.Invalid)]
        public void GetPartNumberTypeSortsEachShape(string text, PnType expected)
        {
            Assert.Equal(expected, PartNumber.GetPartNumberType(text));
        }

        [Fact]
        public void StandardPartNumberParsesPrefixedForm()
        {
            var pn = StandardPartNumber.Parse("EXA00012345");

            Assert.True(pn.IsExa);
            Assert.Equal(12345ul, pn.PartNumber);
            Assert.Equal("EXA00012345", pn.ToString());
            Assert.Equal("EXP00012345", StandardPartNumber.Parse("EXP00012345").ToString());
            Assert.Null(StandardPartNumber.Parse("EXA1234567"));
        }

        [Theory]
        [InlineData("1234567890PA07", true, 7u, "A")]
        [InlineData("EXA12345678P0012B", false, 12u, "B")]
        [InlineData("EXP12345678P0012B", false, 12u, "B")]
        public void PAPartNumberParsesOldAndCurrentForm(string text, bool isOld, uint variant, string revision)
        {
            var pn = PAPartNumber.Parse(text);

            Assert.Equal(isOld, pn.IsOldFormat);
            Assert.Equal(variant, pn.Variant);
            Assert.Equal(revision, pn.Revision);
            Assert.Equal(text, pn.ToString());
        }

        [Theory]
        [InlineData("1234567890c", ProductPartNumber.PartNumberType.Hardware, "1234567890C", "1234567890", 0, "C")]
        [InlineData("1234567890PA07", ProductPartNumber.PartNumberType.ProgrammedAssembly, "1234567890PA07", "1234567890PA07", 7, "A")]
        [InlineData("exp12345678p0012b", ProductPartNumber.PartNumberType.ProgrammedAssembly, "EXP12345678P0012B", "EXP12345678P0012", 12, "B")]
        public void ProductPartNumberParsesEachForm(string text, ProductPartNumber.PartNumberType type, string full, string withoutRev, int variant, string revision)
        {
            var pn = ProductPartNumber.Parse(text).Value;

            Assert.Equal(type, pn.Type);
            Assert.Equal(full, pn.PartNumber);
            Assert.Equal(withoutRev, pn.PartNumberWithoutRevision);
            Assert.Equal(variant, pn.Variant);
            Assert.Equal(revision, pn.Revision);
        }

        [Fact]
        public void ProductPartNumberCreatesAssemblyFromHardware()
        {
            var result = ProductPartNumber.CreatePAPartNumber("1234567890C", 3, "b");

            Assert.True(result.IsSuccess);
            Assert.Equal("1234567890P0003B", result.Value.ToString());
            Assert.True(ProductPartNumber.Parse("1234567890-PA07").IsFailure);
        }

        [Fact]
        public void ProductPartNumberIncrementRevisionRebuildsInCurrentForm()
        {
            var next = ProductPartNumber.Parse("EXA12345678PA05").Value.IncrementRevision();

            Assert.Equal("EXA12345678P0005B", next.Value.PartNumber);
        }

        [Fact]
        public void ProductPartNumberIncrementVariantKeepsRevision()
        {
            var next = ProductPartNumber.Parse("1234567890P0009C").Value.IncrementVariant();

            Assert.Equal("1234567890P0010C", next.Value.PartNumber);
        }

        // Rules and error paths.

        [Fact]
        public void CalibrationPartNumberRejectsFieldsOutsideBitsAndNonLetterTypes()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => CalibrationPartNumber.Parse("S2048-00000-000"));
            Assert.Throws<ArgumentOutOfRangeException>(() => CalibrationPartNumber.Parse(1u, PnType.Std));
        }

        [Fact]
        public void PAPartNumberReturnsNullForUnmatchedText()
        {
            Assert.Null(PAPartNumber.Parse("1234567890PA7"));
        }

        [Fact]
        public void MivotoPnKeepsAllFourProductDigitsWithoutLetter()
        {
            var pn = MivotoPn.Parse("1234-00002-003");

            Assert.Equal(PnKind.MissingLetter, pn.PartNumberType);
            Assert.Equal(1234u, pn.ProductCode);
            Assert.Equal("1234-00002-003", pn.ToString());
        }

        [Fact]
        public void StandardPartNumberPrintsAllTenDigits()
        {
            var pn = StandardPartNumber.Parse("0012345678C");

            Assert.Equal("0012345678", pn.PartNumberWithoutSuffix);
            Assert.Equal("0012345678C", pn.ToString());
            Assert.Equal("0012345678PA01", PAPartNumber.Parse("0012345678PA01").ToString());
        }

        [Theory]
        [InlineData("12345", 1, "A", "hardwarePartNumber: Not a product part number.")]
        [InlineData("1234567890P0001A", 1, "A", "Not a hardware part number.")]
        [InlineData("1234567890", -1, "A", "Value must not be negative.")]
        [InlineData("1234567890", 10000, "A", "Value cannot be greater than 9999")]
        [InlineData("1234567890", 1, "", "Should not be empty.")]
        [InlineData("1234567890", 1, "AB", "Revision must contain a alphabetic letter (A-Z).")]
        public void CreatePAPartNumberReportsFirstBadInput(string hardware, int variant, string revision, string error)
        {
            var result = ProductPartNumber.CreatePAPartNumber(hardware, variant, revision);

            Assert.True(result.IsFailure);
            Assert.Equal(error, result.Error);
        }

        [Fact]
        public void ProductPartNumberRejectsHardwareIncrementsAndEmptyText()
        {
            var hardware = ProductPartNumber.Parse("1234567890C").Value;

            Assert.Equal("Only Programmed Assemblies can increment revisions.", hardware.IncrementRevision().Error);
            Assert.Equal("Only Programmed Assemblies can increment variants.", hardware.IncrementVariant().Error);
            Assert.Throws<ArgumentNullException>(() => ProductPartNumber.Parse(""));
        }
    }
}

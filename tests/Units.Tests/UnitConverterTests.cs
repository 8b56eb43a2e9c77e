using System.Globalization;
using calnera.units;
using calnera.units.text;
using Xunit;

namespace Units.Tests
{
    public class UnitConverterTests
    {
        [Theory]
        [InlineData(0.0012, "1.2 mm")]
        [InlineData(0.0000025, "2.5 µm")]
        [InlineData(4200, "4.2 km")]
        public void LengthIsShownInTheBestUnit(double meters, string expected)
        {
            Assert.Equal(expected, Length.Meters(meters).ToString(CultureInfo.InvariantCulture));
        }

        [Fact]
        public void NegativeLengthIsShownInTheUnitOfItsMagnitude()
        {
            Assert.Equal("-1.2 mm", Length.Meters(-0.0012).ToString(CultureInfo.InvariantCulture));
        }

        [Fact]
        public void ParsedTextGivesBaseValue()
        {
            // "mm" must not be read as "m" with a trailing "m" in the number.
            Assert.Equal(0.0025, UnitConverter.BaseValueFromString("2,5 mm", CultureInfo.InvariantCulture, KnownMeasureInfos.Length), 12);
            Assert.False(UnitConverter.TryParseValue("2.5", CultureInfo.InvariantCulture, KnownMeasureInfos.Length, out _, out int index));
            Assert.Equal(-1, index);
        }

        [Fact]
        public void UnitValueFollowsTypedText()
        {
            var value = Length.Micrometers(2).AsUnitValue();
            Assert.Equal("µm", value.Symbol);
            value.StringValue = "3 mm";
            Assert.True(value.IsValid);
            Assert.Equal(0.003, value.NumericBaseValue, 12);
            value.StringValue = "3 parsec";
            Assert.False(value.IsValid);
            Assert.Equal(0.003, value.NumericBaseValue, 12);
        }

        [Fact]
        public void QuantitiesCombine()
        {
            Speed speed = Length.Meters(3) / Time.Seconds(5);
            Assert.Equal(0.6, speed.Value, 12);
            Assert.Equal(3, (Time.MilliSeconds(5000) * speed).Value, 12);
            Assert.Equal(1.2, (Length.Meters(3) * Length.Millimeters(400)).Value, 12);
        }
    }
}

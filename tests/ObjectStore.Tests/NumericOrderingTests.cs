using System;
using calnera.objectstore.features.aggregation.columnTypes;
using Xunit;

namespace ObjectStore.Tests
{
    public class NumericOrderingTests
    {
        [Theory]
        [InlineData("Image2", "Image10", -1)]
        [InlineData("Image10", "Image2", 1)]
        [InlineData("Image007", "Image7", 0)]
        [InlineData("a2b", "a2c", -1)]
        [InlineData("Well", "Well1", -1)]
        public void DigitRunsCompareByValue(string a, string b, int sign)
        {
            Assert.Equal(sign, Math.Sign(NumericString.Compare(a, b)));
        }
    }
}

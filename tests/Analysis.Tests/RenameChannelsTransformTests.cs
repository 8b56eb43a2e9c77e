using calnera.analysis.core;
using calnera.ImageAbstraction;
using Xunit;

namespace Analysis.Tests
{
    // The channel names an operation gives its outputs through the default rename pattern.
    public class RenameChannelsTransformTests
    {
        [Fact]
        public void DefaultPatternKeepsBracesInTheOperationNameAsText()
        {
            var channel = new ChannelIdentifier("input.DAPI", "DAPI", "Input", PixelType.UInt8, null, 0, null, null, false);
            var transform = new RenameChannelsTransform(RenameChannelsTransform.DefaultPattern, "Smooth {2}");

            Assert.Equal("Smooth {2} (DAPI)", transform.ApplyPattern(channel, 0));
        }
    }
}

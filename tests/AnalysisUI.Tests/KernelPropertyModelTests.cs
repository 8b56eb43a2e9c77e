using calnera.analysis.ui.wpf;
using Xunit;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// Kernel sizes entered in pixels, stored as lengths and read back as pixels.
    /// </summary>
    public class KernelPropertyModelTests
    {
        [Fact]
        public void AKernelSizeEnteredInPixelsReadsBackUnchanged()
        {
            var kernel = new KernelPropertyModel { Id = "diameter", PixelSize = 0.1 };
            kernel.KernelSize = 3;
            Assert.Equal(3, kernel.KernelSize);

            var range = new KernelRangePropertyModel { Id = "size", PixelSize = 0.1 };
            range.UpperKernelSize = 6;
            range.LowerKernelSize = 3;
            Assert.Equal(3, range.LowerKernelSize);
            Assert.Equal(6, range.UpperKernelSize);
        }
    }
}

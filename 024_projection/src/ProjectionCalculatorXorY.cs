using calnera.browser;

namespace projection
{
    /// <summary>
    /// Base class for calculators that project along the X or Y axis.
    /// </summary>
    internal abstract class ProjectionCalculatorXorY : ProjectionCalculator
    {
        /// <summary>
        /// Writes the result for one source buffer into row targetRow of the target buffer.
        /// </summary>
        protected abstract unsafe void ProcessSourceBuffer(DataBuffer* source, DataBuffer* target, int targetRow);
    }
}

namespace imagecore.interop
{
    public static partial class ChannelSettingsExtensions
    {
        /// <summary>
        /// Maps normalized intensities through gamma, brightness and contrast in the engine.
        /// </summary>
        public static unsafe float[] TransformIntensity(float[] normalizedValues, float gamma, float brightness, float contrast)
        {
            float[] result = new float[normalizedValues.Length];
            if (normalizedValues.Length == 0)
                return result;

            fixed (float* bufferIn = normalizedValues, bufferOut = result)
            {
                NativeMethods.Check(NativeMethods.Intensity_Transform(bufferIn, normalizedValues.Length, gamma, brightness, contrast, bufferOut));
            }
            return result;
        }
    }
}

/*
 * Defines a statistics accumulator over a native pixel buffer and a factory that builds one for a
 * pixel type. The factory hands the open generic Processor<> type, a component count and a
 * component index, matching Processor's constructor, to the pixel type info's
 * CreateNativeInstance. It throws NullReferenceException when nothing is created. Callers give a
 * buffer to SetData, run the summing methods over index ranges, then read GetResult.
 */
using calnera.ImageAbstraction;
using System;

namespace calnera.objectstore.featureprovider.imagedata
{
    public interface IProcessor : IDisposable
    {
        void SetData(IntPtr data);

        double Threshold { get; set; }

        void Sum(int first, int last);
        void SumTh(int first, int last);
        void SumMinMax(int first, int last);
        void SumSquaredMinMax(int first, int last);
        void SumMinMaxTh(int first, int last);

        ProcessorResult GetResult();
    }

    /// <summary>
    /// Creates the processor of a pixel type (the static members of IProcessor; net48 has no
    /// static interface members).
    /// </summary>
    public static class ProcessorFactory
    {
        public static IProcessor Create(PixelType pixelType)
        {
            var pixelTypeInfo = pixelType.Info();

            return pixelTypeInfo.CreateNativeInstance<IProcessor>(typeof(Processor<>), 1, 0)
                ?? throw new NullReferenceException($"Could not create processor for pixel type: {pixelType}");
        }

        public static IProcessor Create(PixelType pixelType, int component)
        {
            var pixelTypeInfo = pixelType.Info();

            // For a compound pixel the processor is built for the component type with the pixel's
            // component count and the chosen component. For example, component 2 of a
            // three-component pixel gives count 3 and index 2, and SetData then starts two
            // component elements into the buffer.
            if (pixelTypeInfo.IsCompound)
            {
                return pixelTypeInfo.ComponentType.Info().CreateNativeInstance<IProcessor>(typeof(Processor<>),
                    pixelTypeInfo.ComponentCount, component)
                    ?? throw new NullReferenceException($"Could not create processor for pixel type: {pixelType}");
            }
            else
            {
                return pixelTypeInfo.CreateNativeInstance<IProcessor>(typeof(Processor<>), 1, 0)
                    ?? throw new NullReferenceException($"Could not create processor for pixel type: {pixelType}");
            }
        }
    }
}

/*
 * Describes 8-bit BGRA pixels with four byte channels and a byte range of 0 to 255. Component
 * access and reading or writing go through PixelTypeComponentAccessor with the BGRA32Pixel and
 * byte types. The HSI conversion converts only blue, green and red, and then carries each pixel's
 * alpha across to the output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace calnera.ImageAbstraction
{
    internal class Bgra32Information : IBGRPixelTypeInformation
    {
        private const string PixelTypeName = "BGRA Int 32-bit";
        /// <summary>
        /// The order gives B=0, G=1, R=2 and A=3, so the pointer overloads step 4 bytes per pixel.
        /// </summary>
        private PixelTypeComponentDictionary components = new PixelTypeComponentDictionary(PixelTypeName,
            [
                PixelTypeComponent.B,
                PixelTypeComponent.G,
                PixelTypeComponent.R,
                PixelTypeComponent.A,
            ]);

        public int ComponentCount => 4;
        public PixelType ComponentType => PixelType.UInt8;

        public bool IsComplex => false;

        public bool IsCompound => true;

        public bool IsFloatingPoint => false;

        public bool IsRGB => true;

        public string Name => PixelTypeName;

        public PixelType PixelType => PixelType.Bgra32;

        public Type NativePixelStructType => typeof(BGRA32Pixel);

        public int SizeInBytes => 4;

        public double MinValue => byte.MinValue;
        public double MaxValueRestricted => byte.MaxValue;
        public double MaxValue => byte.MaxValue;

        public Array CreateArray(long length) => new BGRA32Pixel[length];

        public IReadOnlyCollection<IPixelTypeComponent> Components => components.Components;
        public IPixelTypeComponent GetComponent(int index) => components.GetComponent(index);
        public int GetComponentIndex(IPixelTypeComponent component) => components.GetIndex(component);

        public void ExtractComponent(Array compoundData, Array componentData, IPixelTypeComponent component, int offset) =>
            PixelTypeComponentAccessor.ExtractComponent<BGRA32Pixel, byte>(this, compoundData, componentData, component, offset);

        public void ExtractComponent(IntPtr compoundData, IntPtr componentData, IPixelTypeComponent component, long length, int offset = 0) =>
            PixelTypeComponentAccessor.ExtractComponent<byte>(compoundData, componentData, length, offset, ComponentCount, GetComponentIndex(component));

        public void SetComponent(Array compoundData, Array componentData, IPixelTypeComponent component) =>
            PixelTypeComponentAccessor.SetComponent<BGRA32Pixel, byte>(this, compoundData, componentData, component);

        public void SetComponent(IntPtr compoundData, IntPtr componentData, IPixelTypeComponent component, long length) =>
            PixelTypeComponentAccessor.SetComponent<byte>(compoundData, componentData, length, ComponentCount, GetComponentIndex(component));

        public void BGRtoHSI(Array bgr, Array hsi)
        {
            // Only the blue, green and red indices are passed, so the converter is not given the
            // alpha index 3.
            PixelTypeComponentAccessor.BGRtoHSI<BGRA32Pixel, UInt8Pixel>(bgr as BGRA32Pixel[], hsi as BGRA32Pixel[], byte.MaxValue, ComponentCount, GetComponentIndex(PixelTypeComponent.B), GetComponentIndex(PixelTypeComponent.G), GetComponentIndex(PixelTypeComponent.R));
            // When both arguments are the same array, alpha is already in place. Otherwise it is
            // copied pixel by pixel from the source.
            if (bgr != hsi)
            {
                BGRA32Pixel[] srct = bgr as BGRA32Pixel[];
                BGRA32Pixel[] hsit = hsi as BGRA32Pixel[];
                // The loop runs over the source length, so hsi must be at least as long as bgr or
                // the indexing throws.
                for (int i = 0; i < bgr.Length; i++)
                {
                    hsit[i].A = srct[i].A;
                }
            }
        }

        /// <summary>
        /// Yields false without reading when data is not a BGRA32Pixel array. Otherwise the span
        /// covers data from dataIndex to its end.
        /// </summary>
        public bool ReadArray(IPixelReader2D reader, Rectangle scaledBounds, Rectangle region, Array data, int dataIndex, int t, int z, int c, Interpolation interpolation = Interpolation.Nearest) =>
            data is BGRA32Pixel[] d && reader.Read(scaledBounds, region, d.AsSpan(dataIndex, d.Length - dataIndex), t, z, c, interpolation);

        public bool WriteArray(IPixelWriter2D writer, Rectangle region, Array data, int dataIndex, int t, int z, int c) =>
            data is BGRA32Pixel[] d && writer.Write(region, d.AsSpan(dataIndex, d.Length - dataIndex), t, z, c);
    }
}

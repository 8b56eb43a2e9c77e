/*
 * Describes a pixel made of three complex float channels, where blue, green and red each have a
 * real and an imaginary float part stored side by side. Every data operation passes the
 * BGR192ComplexFloatPixel element type and the float component type to PixelTypeComponentAccessor.
 * The component dictionary supplies the positions of the parts, so the order of its list sets the
 * index and stride used by the pointer-based overloads. HSI conversion is done twice: once on the
 * real parts and once on the imaginary parts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace calnera.ImageAbstraction
{
    internal class Bgr192ComplexInformation : IBGRPixelTypeInformation
    {
        private const string PixelTypeName = "BGR Complex Float 192-bit";
        /// <summary>
        /// Each real part comes right before its imaginary part, which gives B=0, BImaginary=1,
        /// G=2, GImaginary=3, R=4, RImaginary=5. For example, extracting G through a pointer reads
        /// float 2 of every 6-float pixel.
        /// </summary>
        private PixelTypeComponentDictionary components = new PixelTypeComponentDictionary(PixelTypeName,
            [
                PixelTypeComponent.B,
                PixelTypeComponent.BImaginary,
                PixelTypeComponent.G,
                PixelTypeComponent.GImaginary,
                PixelTypeComponent.R,
                PixelTypeComponent.RImaginary,
            ]);
        public int ComponentCount => 6;
        public PixelType ComponentType => PixelType.Float32;

        public bool IsComplex => true;

        public bool IsCompound => true;

        public bool IsFloatingPoint => true;

        public bool IsRGB => true;

        public string Name => PixelTypeName;

        public PixelType PixelType => PixelType.Bgr192ComplexFloat;

        public Type NativePixelStructType => typeof(BGR192ComplexFloatPixel);

        /// <summary>
        /// Six float32 parts at 4 bytes each give 24 bytes, the 192 bits in the name.
        /// </summary>
        public int SizeInBytes => 6 * 4;

        public double MinValue => float.MinValue;
        public double MaxValueRestricted => 1;
        public double MaxValue => float.MaxValue;

        public Array CreateArray(long length) => new BGR192ComplexFloatPixel[length];

        public void ExtractComponent(Array compoundData, Array componentData, IPixelTypeComponent component, int offset = 0) =>
            PixelTypeComponentAccessor.ExtractComponent<BGR192ComplexFloatPixel, float>(this, compoundData, componentData, component, offset);

        public void ExtractComponent(IntPtr compoundData, IntPtr componentData, IPixelTypeComponent component, long length, int offset = 0) =>
            PixelTypeComponentAccessor.ExtractComponent<float>(compoundData, componentData, length, offset, ComponentCount, GetComponentIndex(component));


        public IReadOnlyCollection<IPixelTypeComponent> Components => components.Components;
        public IPixelTypeComponent GetComponent(int index) => components.GetComponent(index);
        public int GetComponentIndex(IPixelTypeComponent component) => components.GetIndex(component);

        public void SetComponent(Array compoundData, Array componentData, IPixelTypeComponent component) =>
            PixelTypeComponentAccessor.SetComponent<BGR192ComplexFloatPixel, float>(this, compoundData, componentData, component);

        public void SetComponent(IntPtr compoundData, IntPtr componentData, IPixelTypeComponent component, long length) =>
            PixelTypeComponentAccessor.SetComponent<float>(compoundData, componentData, length, ComponentCount, GetComponentIndex(component));

        /// <summary>
        /// The float range uses 1 as the channel maximum in both passes.
        /// </summary>
        public void BGRtoHSI(Array bgr, Array hsi)
        {
            // The first pass hands the converter the real-part indices 0, 2 and 4 as blue, green
            // and red.
            PixelTypeComponentAccessor.BGRtoHSI<BGR192ComplexFloatPixel, Float32Pixel>(bgr as BGR192ComplexFloatPixel[], hsi as BGR192ComplexFloatPixel[], 1, ComponentCount, GetComponentIndex(PixelTypeComponent.B), GetComponentIndex(PixelTypeComponent.G), GetComponentIndex(PixelTypeComponent.R));
            // The second pass runs on the same arrays with the imaginary indices 1, 3 and 5.
            PixelTypeComponentAccessor.BGRtoHSI<BGR192ComplexFloatPixel, Float32Pixel>(bgr as BGR192ComplexFloatPixel[], hsi as BGR192ComplexFloatPixel[], 1, ComponentCount, GetComponentIndex(PixelTypeComponent.BImaginary), GetComponentIndex(PixelTypeComponent.GImaginary), GetComponentIndex(PixelTypeComponent.RImaginary));
        }

        /// <summary>
        /// Returns false without calling the reader when data is not a BGR192ComplexFloatPixel
        /// array. Otherwise the span runs from dataIndex to the end, so a 100-pixel array with
        /// dataIndex 40 offers 60 pixels. A dataIndex past the end makes AsSpan throw.
        /// </summary>
        public bool ReadArray(IPixelReader2D reader, Rectangle scaledBounds, Rectangle region, Array data, int dataIndex, int t, int z, int c, Interpolation interpolation = Interpolation.Nearest) =>
            data is BGR192ComplexFloatPixel[] d && reader.Read(scaledBounds, region, d.AsSpan(dataIndex, d.Length - dataIndex), t, z, c, interpolation);

        /// <summary>
        /// Works like ReadArray: a wrong array type yields false, and the writer receives the tail
        /// of the array from dataIndex on.
        /// </summary>
        public bool WriteArray(IPixelWriter2D writer, Rectangle region, Array data, int dataIndex, int t, int z, int c) =>
            data is BGR192ComplexFloatPixel[] d && writer.Write(region, d.AsSpan(dataIndex, d.Length - dataIndex), t, z, c);
    }
}

/*
 * Describes a single-channel complex pixel with a real float part named Value and an imaginary
 * float part. It is compound but not RGB, so it offers component access and no HSI conversion. All
 * data work goes through PixelTypeComponentAccessor, typed as Gray64ComplexFloatPixel with float
 * components. The reader/writer calls take the array from a start index to its end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace calnera.ImageAbstraction
{
    internal class ComplexInformation : ICompoundPixelTypeInformation
    {
        private const string PixelTypeName = "Complex Float 64-bit";
        /// <summary>
        /// Value is at index 0 and Imaginary at index 1. The pointer overloads therefore read every
        /// second float, starting at that index.
        /// </summary>
        private PixelTypeComponentDictionary components = new PixelTypeComponentDictionary(PixelTypeName, [
                PixelTypeComponent.Value,
                PixelTypeComponent.Imaginary
                ]);

        public int ComponentCount => 2;
        public PixelType ComponentType => PixelType.Float32;

        public bool IsComplex => true;

        public bool IsCompound => true;

        public bool IsFloatingPoint => true;

        public bool IsRGB => false;

        public string Name => PixelTypeName;

        public PixelType PixelType => PixelType.Gray64ComplexFloat;

        public Type NativePixelStructType => typeof(Gray64ComplexFloatPixel);

        /// <summary>
        /// Two 4-byte floats make 8 bytes, the 64 bits in the name.
        /// </summary>
        public int SizeInBytes => 8; 

        public double MinValue => float.MinValue;
        public double MaxValueRestricted => 1;
        public double MaxValue => float.MaxValue;


        public Array CreateArray(long length) => new Gray64ComplexFloatPixel[length];


        /// <summary>
        /// The offset defaults to 0 and is passed on unchanged with the element and component
        /// types.
        /// </summary>
        public void ExtractComponent(Array compoundData, Array componentData, IPixelTypeComponent component, int offset = 0) =>
            PixelTypeComponentAccessor.ExtractComponent<Gray64ComplexFloatPixel, float>(this, compoundData, componentData, component, offset);

        public void ExtractComponent(IntPtr compoundData, IntPtr componentData, IPixelTypeComponent component, long length, int offset = 0) =>
            PixelTypeComponentAccessor.ExtractComponent<float>(compoundData, componentData, length, offset, ComponentCount, GetComponentIndex(component));


        public IReadOnlyCollection<IPixelTypeComponent> Components => components.Components;
        public IPixelTypeComponent GetComponent(int index) => components.GetComponent(index);
        public int GetComponentIndex(IPixelTypeComponent component) => components.GetIndex(component);

        public void SetComponent(Array compoundData, Array componentData, IPixelTypeComponent component) =>
            PixelTypeComponentAccessor.SetComponent<Gray64ComplexFloatPixel, float>(this, compoundData, componentData, component);

        public void SetComponent(IntPtr compoundData, IntPtr componentData, IPixelTypeComponent component, long length) =>
            PixelTypeComponentAccessor.SetComponent<float>(compoundData, componentData, length, ComponentCount, GetComponentIndex(component));

        /// <summary>
        /// Gives false for any array that is not a Gray64ComplexFloatPixel array; otherwise the
        /// reader fills from dataIndex onward.
        /// </summary>
        public bool ReadArray(IPixelReader2D reader, Rectangle scaledBounds, Rectangle region, Array data, int dataIndex, int t, int z, int c, Interpolation interpolation = Interpolation.Nearest) =>
            data is Gray64ComplexFloatPixel[] d && reader.Read(scaledBounds, region, d.AsSpan(dataIndex, d.Length - dataIndex), t, z, c, interpolation);

        public bool WriteArray(IPixelWriter2D writer, Rectangle region, Array data, int dataIndex, int t, int z, int c) =>
            data is Gray64ComplexFloatPixel[] d && writer.Write(region, d.AsSpan(dataIndex, d.Length - dataIndex), t, z, c);
    }


}

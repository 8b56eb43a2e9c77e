/*
 * Common base for three-channel BGR pixel types, where TCompound is the pixel struct and
 * TComponent is the type of one channel. The constructor fixes the component order to B, G, R.
 * Array and pointer component access, array creation and reader/writer calls are all built from
 * the two type parameters. Subclasses supply only the component type, pixel type, name, size and
 * HSI conversion. The value range is taken from the type information of the component type.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace calnera.ImageAbstraction
{
    internal abstract class BGRInformation<TCompound, TComponent> : IBGRPixelTypeInformation
        where TCompound : unmanaged
        where TComponent : unmanaged
    {
        private PixelTypeComponentDictionary components;

        public int ComponentCount => 3;

        public bool IsComplex => false;

        public bool IsCompound => true;

        public virtual bool IsFloatingPoint => false;

        public bool IsRGB => true;

        public Type NativePixelStructType => typeof(TCompound);

        public abstract int SizeInBytes { get; }
        /// <summary>
        /// Taken from the component type, so Bgr24 reports the range of UInt8 and Bgr48 the range
        /// of UInt16.
        /// </summary>
        public double MinValue => ComponentType.Info().MinValue;
        public double MaxValueRestricted => ComponentType.Info().MaxValueRestricted;
        public double MaxValue => ComponentType.Info().MaxValue;

        public abstract PixelType ComponentType { get; }

        public abstract PixelType PixelType { get; }
        public abstract string Name { get; }

        public abstract void BGRtoHSI(Array bgr, Array hsi);

        /// <summary>
        /// The constructor reads the virtual Name before any subclass constructor has run.
        /// Subclasses must therefore return a name that does not depend on their own fields, as the
        /// shown subclasses do with constant expressions.
        /// </summary>
        protected BGRInformation()
        {
            // The order B, G, R gives indices 0, 1 and 2, which the pointer overloads use with a
            // stride of 3.
            components = new PixelTypeComponentDictionary(Name, [
                PixelTypeComponent.B,
                PixelTypeComponent.G,
                PixelTypeComponent.R,
                ]);
        }

        public Array CreateArray(long length) => new TCompound[length];

        public void ExtractComponent(Array compoundData, Array componentData, IPixelTypeComponent component, int offset) =>
            PixelTypeComponentAccessor.ExtractComponent<TCompound, TComponent>(this, compoundData, componentData, component, offset);

        /// <summary>
        /// For pointer data, the stride is ComponentCount (3) and the component's index is looked
        /// up first. An unknown component throws before any memory is touched.
        /// </summary>
        public void ExtractComponent(IntPtr compoundData, IntPtr componentData, IPixelTypeComponent component, long length, int offset = 0) =>
            PixelTypeComponentAccessor.ExtractComponent<TComponent>(compoundData, componentData, length, offset, ComponentCount, GetComponentIndex(component));

        public IReadOnlyCollection<IPixelTypeComponent> Components => components.Components;
        public IPixelTypeComponent GetComponent(int index) => components.GetComponent(index);
        public int GetComponentIndex(IPixelTypeComponent component) => components.GetIndex(component);

        public void SetComponent(Array compoundData, Array componentData, IPixelTypeComponent component) =>
            PixelTypeComponentAccessor.SetComponent<TCompound, TComponent>(this, compoundData, componentData, component);

        public void SetComponent(IntPtr compoundData, IntPtr componentData, IPixelTypeComponent component, long length) =>
            PixelTypeComponentAccessor.SetComponent<TComponent>(compoundData, componentData, length, ComponentCount, GetComponentIndex(component));

        /// <summary>
        /// Yields false without reading when data is not a TCompound array. Otherwise the reader
        /// gets the array from dataIndex to its end.
        /// </summary>
        public bool ReadArray(IPixelReader2D reader, Rectangle scaledBounds, Rectangle region, Array data, int dataIndex, int t, int z, int c, Interpolation interpolation = Interpolation.Nearest) =>
            data is TCompound[] d && reader.Read(scaledBounds, region, d.AsSpan(dataIndex, d.Length - dataIndex), t, z, c, interpolation);

        public bool WriteArray(IPixelWriter2D writer, Rectangle region, Array data, int dataIndex, int t, int z, int c) =>
            data is TCompound[] d && writer.Write(region, d.AsSpan(dataIndex, d.Length - dataIndex), t, z, c);
    }
}

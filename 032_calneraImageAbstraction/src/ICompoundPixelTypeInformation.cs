using System;
using System.Collections.Generic;

namespace calnera.ImageAbstraction
{
    /// <summary>
    /// Pixel type information for compound pixel types are capabale of accessing the component and getting an array for just the component (opposed to this type's array that contain all components).
    /// This may be desirable if processing is very component-centric such as in BGR pixel types.
    /// </summary>
    public interface ICompoundPixelTypeInformation : IPixelTypeInformation
    {
        IReadOnlyCollection<IPixelTypeComponent> Components { get; }
        IPixelTypeComponent GetComponent(int index);
        int GetComponentIndex(IPixelTypeComponent component);

        /// <summary>
        /// offset is passed straight through to the accessor.
        /// </summary>
        void ExtractComponent(Array compoundData, Array componentData, IPixelTypeComponent component, int offset = 0);
        void ExtractComponent(IntPtr compoundData, IntPtr componentData, IPixelTypeComponent component, long length, int offset = 0);

        void SetComponent(Array compoundData, Array componentData, IPixelTypeComponent component);
        void SetComponent(IntPtr compoundData, IntPtr componentData, IPixelTypeComponent component, long length);
    }

    public static class CompoundPixelTypeInformationExtensions
    {
        /// <summary>
        /// Allocates one component element per pixel. For example, a 100-pixel BGR24 array yields a
        /// 100-element byte array. The allocation uses ComponentType, so that type must resolve to
        /// a single-component pixel type.
        /// </summary>
        public static Array ExtractComponent(this ICompoundPixelTypeInformation info, Array compoundData, IPixelTypeComponent component)
        {
            Array componentData = info.ComponentType.Info().CreateArray(compoundData.Length);
            info.ExtractComponent(compoundData, componentData, component, 0);
            return componentData;
        }
    }
}

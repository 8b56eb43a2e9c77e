using System;

namespace calnera.ImageAbstraction
{
    /// <summary>
    /// Base interface to pixel values. Should be implemented by a class of static scope.
    /// 
    /// Mostly independent of actual pixel array.
    /// </summary>
    public interface IPixelTypeInformation
    {
        /// <summary>
        /// Zero for the unknown type, which has no components.
        /// </summary>
        int ComponentCount { get; }

        /// <summary>
        /// Native type of ComponentType contained by this pixel type. This is  the same type is the returned PixelType but without the Compoud/Complex/Packed indication.
        /// Single-component pixel type should return itself
        /// </summary>
        PixelType ComponentType { get; }
        bool IsComplex { get; }
        bool IsCompound { get; }
        bool IsFloatingPoint { get; }
        bool IsRGB { get; }
        string Name { get; }

        PixelType PixelType { get; }
        Type NativePixelStructType { get; }
        int SizeInBytes { get; }

        /// <summary>
        /// MaxValueRestricted is the working maximum. It is 1 for float types and equals MaxValue
        /// for integer types.
        /// </summary>
        double MinValue { get; }
        double MaxValueRestricted { get; }
        double MaxValue { get; }

        /// <summary>
        /// The array's element type is NativePixelStructType, and ReadArray and WriteArray accept
        /// only that element type.
        /// </summary>
        Array CreateArray(long length);

        bool ReadArray(IPixelReader2D reader, System.Drawing.Rectangle scaledBounds, System.Drawing.Rectangle region, Array data, int dataIndex, int t, int z, int c, Interpolation interpolation = Interpolation.Nearest);
        bool WriteArray(IPixelWriter2D writer, System.Drawing.Rectangle region, Array data, int dataIndex, int t, int z, int c);
    }

    public static class PixelTypeInformationExtensions
    {
        /// <summary>
        /// Closes the open generic baseType over this pixel's native struct type and constructs it
        /// with args. baseType must have exactly one generic parameter, and a constructor must
        /// match args.
        /// </summary>
        public static TTypedOutput CreateNativeInstance<TTypedOutput>(this IPixelTypeInformation info, Type baseType, params object[] args)
            => (TTypedOutput)Activator.CreateInstance(baseType.MakeGenericType(info.NativePixelStructType), args);
    }
}

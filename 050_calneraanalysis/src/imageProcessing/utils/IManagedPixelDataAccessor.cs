/*
 * Gives pixel read and write access as doubles over managed arrays. The factory picks the accessor
 * from the pixel type and the access mode. For compound types, an access mode selects the average
 * gray value, the largest component or one component. For scalar types, a plain converter handles
 * UInt8, UInt16, UInt32 and Float32. Callers create an accessor, Init it with an array of the
 * matching element type, read or write by flat index, and Dispose it.
 */
using calnera.ImageAbstraction;

namespace calnera.analysis.imageProcessing.utils;

public interface IManagedPixelDataAccessor : IPixelDataAccessor, IDisposable
{
    /// <summary>
    /// The array's element type must match the accessor's type parameter.
    /// </summary>
    public void Init(Array data);
}

/// <summary>
/// Creates the IManagedPixelDataAccessor for a pixel type and access.
/// </summary>
public static class ManagedPixelDataAccessor
{
    public static IManagedPixelDataAccessor CreateAccessor(PixelType pixelType, 
                                                               PixelDataAccess access, 
                                                               int componentIndex = 0)
    {
        var pixelInfo = pixelType.Info();
        if (pixelInfo is ICompoundPixelTypeInformation compoundInfo)
        {
            // Only compound pixel types use the access mode. For scalar types it is ignored.
            switch (access)
            {
                case PixelDataAccess.AverageGrayValue:
                {
                    // The open generic accessor type is passed to the pixel info, which builds the
                    // instance for this pixel type.
                    return pixelInfo.CreateNativeInstance<IManagedPixelDataAccessor>(typeof(ManagedPixelDataAverageGrayValueAccessor<>), []);
                }
                case PixelDataAccess.MaxComponent:
                {
                    return pixelInfo.CreateNativeInstance<IManagedPixelDataAccessor>(typeof(ManagedPixelDataMaxAccessor<>), []);
                }
                case PixelDataAccess.Component:
                {
                    // The component index must lie in [0, ComponentCount). For a three-component
                    // type, only 0, 1 and 2 pass.
                    ArgumentOutOfRangeException.ThrowIfLessThan(componentIndex, 0);
                    ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(componentIndex, compoundInfo.ComponentCount);
                    // The accessor is closed over the compound's native struct and its component's
                    // native struct. componentIndex is passed to its constructor.
                    return (IManagedPixelDataAccessor)Activator.CreateInstance(typeof(ManagedPixelDataComponentAccessor<,>).MakeGenericType(pixelInfo.NativePixelStructType, 
                        compoundInfo.ComponentType.Info().NativePixelStructType), componentIndex);
                }
                default:
                    throw new NotImplementedException($"Unknown access {access}");
            }
        }

        switch (pixelType)
        {
            case PixelType.UInt8:
                // Writes cast the double to the integer type, which drops the fraction; for
                // example, 3.7 is stored as 3 in a byte.
                return new ManagedPixelDataAccessor<byte>(v => v, v => (byte)v);
            case PixelType.UInt16:
                return new ManagedPixelDataAccessor<ushort>(v => v, v => (ushort)v);
            case PixelType.UInt32:
                return new ManagedPixelDataAccessor<uint>(v => v, v => (uint)v);
            case PixelType.Float32:
                return new ManagedPixelDataAccessor<float>(v => v, v => (float)v);
            default:
                throw new ArgumentException($"Unsupported pixel type: {pixelType}");
        }
    }
}

internal class ManagedPixelDataAccessor<T> : IManagedPixelDataAccessor
{
    /// <summary>
    /// Conversion delegates are set once in the constructor. Init and Dispose replace or clear only
    /// the array, so the accessor can be initialised again.
    /// </summary>
    private T[]? data;
    private Func<T, double>? toDouble;
    private Func<double, T>? fromDouble;
    
    public ManagedPixelDataAccessor(Func<T, double> toDouble, Func<double, T> fromDouble)
    {
        this.toDouble = toDouble;
        this.fromDouble = fromDouble;
    }

    public void Init(Array data)
    {
        // A cast to the wrong element type throws InvalidCastException here.
        this.data = (T[])data;
    }

    public double GetValue(long index)
    {
        return toDouble!(data![index]);
    }

    public void SetValue(long index, double value)
    {
        data![index] = fromDouble!(value);
    }

    public void Dispose()
    {
        data = null!;
    }
}

internal class ManagedPixelDataComponentAccessor<TCompound, TComponent> : IManagedPixelDataAccessor
    where TCompound : unmanaged
    where TComponent : unmanaged, IPixel<TComponent>
{
    private int componentIndex;
    private TCompound[]? data;

    public ManagedPixelDataComponentAccessor(int componentIndex)
    {
        this.componentIndex = componentIndex;
    }

    public void Init(Array data)
    {
        // Unlike the other managed accessors, a mismatched array gives null here instead of an
        // exception.
        this.data = data as TCompound[];
    }

    public unsafe double GetValue(long index)
    {
        // The compound element is pinned and read as a run of TComponent values, so componentIndex
        // picks the component counted from the start of the struct.
        fixed (TCompound* pixel = &data![index])
            return ((TComponent*)pixel)[componentIndex].AverageGrayValue;
    }

    public unsafe void SetValue(long index, double value)
    {
        fixed (TCompound* pixel = &data![index])
            ((TComponent*)pixel)[componentIndex] = PixelOperators<TComponent>.FromDouble(value);
    }

    public void Dispose()
    {
        data = null!;
    }
}

internal class ManagedPixelDataAverageGrayValueAccessor<T> : IManagedPixelDataAccessor
                                                             where T : unmanaged, IPixel<T>
{
    private T[]? data;

    public void Init(Array data)
    {
        this.data = (T[])data;
    }

    public double GetValue(long index)
    {
        return data![index].AverageGrayValue;
    }

    /// <summary>
    /// A value derived from all components cannot be written back.
    /// </summary>
    public void SetValue(long index, double value)
    {
        throw new NotSupportedException("The value is derived from the pixel's components and cannot be set.");
    }

    public void Dispose()
    {
        data = null!;
    }
}

internal class ManagedPixelDataMaxAccessor<T> : IManagedPixelDataAccessor
    where T : unmanaged, IPixel<T>
{
    private T[]? data;

    public void Init(Array data)
    {
        this.data = (T[])data;
    }

    public double GetValue(long index)
    {
        return data![index].MaxValue;
    }

    /// <summary>
    /// A value derived from all components cannot be written back.
    /// </summary>
    public void SetValue(long index, double value)
    {
        throw new NotSupportedException("The value is derived from the pixel's components and cannot be set.");
    }

    public void Dispose()
    {
        data = null!;
    }
}

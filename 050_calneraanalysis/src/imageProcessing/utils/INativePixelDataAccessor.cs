/*
 * Gives pixel read and write access as doubles over unmanaged memory at a raw address. The factory
 * chooses the accessor the same way as the managed one: compound types by access mode, and scalar
 * types through a cast accessor built from the pixel info. Init only stores a typed pointer, and
 * Dispose clears it. No accessor checks bounds, so the memory must hold enough pixels and stay
 * valid between Init and Dispose.
 */
using calnera.ImageAbstraction;

namespace calnera.analysis.imageProcessing.utils;

public interface INativePixelDataAccessor : IPixelDataAccessor, IDisposable
{
    /// <summary>
    /// The address must point to pixels of the type the accessor was created for.
    /// </summary>
    public void Init(nint data);
}

/// <summary>
/// Creates the INativePixelDataAccessor for a pixel type and access.
/// </summary>
public static class NativePixelDataAccessor
{
    public static INativePixelDataAccessor CreateAccessor(PixelType pixelType, 
                                                              PixelDataAccess access, 
                                                              int componentIndex = 0)
    {
        var pixelInfo = pixelType.Info();
        if (pixelInfo is ICompoundPixelTypeInformation compoundInfo)
        {
            switch (access)
            {
                case PixelDataAccess.AverageGrayValue:
                {
                    return pixelInfo.CreateNativeInstance<INativePixelDataAccessor>(typeof(NativePixelDataAverageGrayValueAccessor<>), []);
                }
                case PixelDataAccess.MaxComponent:
                {
                    return pixelInfo.CreateNativeInstance<INativePixelDataAccessor>(typeof(NativePixelDataMaxAccessor<>), []);
                }
                case PixelDataAccess.Component:
                {
                    ArgumentOutOfRangeException.ThrowIfLessThan(componentIndex, 0);
                    ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(componentIndex, compoundInfo.ComponentCount);
                    // The accessor is built for the component type, not the compound type. It
                    // walks the buffer as a flat run of components, with the component count as
                    // the stride.
                    return compoundInfo.ComponentType.Info().CreateNativeInstance<INativePixelDataAccessor>(typeof(NativePixelDataComponentAccessor<>),
                        pixelInfo.ComponentCount,
                        componentIndex);
                }
                default:
                    throw new NotImplementedException($"Unknown access {access}");
            }
        }

        // Scalar pixel types of any kind come here; the pixel info builds a cast accessor for
        // them.
        return pixelInfo.CreateNativeInstance<INativePixelDataAccessor>(typeof(NativePixelDataCastAccessor<>), []);
    }
}

internal unsafe class NativePixelDataAverageGrayValueAccessor<T> : INativePixelDataAccessor
    where T : unmanaged, IPixel<T>
{
    private T* data;

    public void Init(nint data)
    {
        // Only the address is stored; the memory it points to is not copied or owned.
        this.data = (T*)data;
    }

    public double GetValue(long index)
    {
        return data[index].AverageGrayValue;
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

internal unsafe class NativePixelDataComponentAccessor<TComponent> : INativePixelDataAccessor
    where TComponent : unmanaged, IPixel<TComponent>
{
    private int componentCount;
    private int componentIndex;
    private TComponent* data;
    
    public NativePixelDataComponentAccessor(int componentCount, int componentIndex)
    {
        this.componentCount = componentCount;
        this.componentIndex = componentIndex;
    }

    public void Init(nint data)
    {
        this.data = (TComponent*)data;
    }

    public double GetValue(long index)
    {
        // Components are interleaved. With 3 components, pixel 5 and component 1 sit at component
        // slot 5 × 3 + 1 = 16.
        return data[index * componentCount + componentIndex].AverageGrayValue;
    }

    public void SetValue(long index, double value)
    {
        // Writes only that one component slot; neighbouring components stay as they are.
        data[index * componentCount + componentIndex] = PixelOperators<TComponent>.FromDouble(value);
    }

    public void Dispose()
    {
        data = null!;
    }
}

internal unsafe class NativePixelDataCastAccessor<T> : INativePixelDataAccessor
    where T : unmanaged, IPixel<T>
{
    private T* data;

    public void Init(nint data)
    {
        this.data = (T*)data;
    }

    public double GetValue(long index)
    {
        return data[index].AverageGrayValue;
    }

    public void SetValue(long index, double value)
    {
        // The double is converted through the pixel type's FromDouble before it is stored.
        data[index] = PixelOperators<T>.FromDouble(value);
    }

    public void Dispose()
    {
        data = null!;
    }
}

internal unsafe class NativePixelDataMaxAccessor<T> : INativePixelDataAccessor 
    where T : unmanaged, IPixel<T>
{
    private T* data;

    public void Init(nint data)
    {
        this.data = (T*)data;
    }

    public double GetValue(long index)
    {
        return data[index].MaxValue;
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

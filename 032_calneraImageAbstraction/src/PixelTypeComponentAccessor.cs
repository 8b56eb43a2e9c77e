/*
 * Copies single components out of, and into, interleaved compound pixel data, where each compound
 * element holds componentCount values of one component type side by side. The array overloads
 * reinterpret compound arrays as flat component spans and stride through them by componentCount;
 * the info overloads only look up the count and index and then forward to them. The pointer
 * overloads walk raw memory with the same stride. BGRtoHSI uses the same layout to convert colour
 * components.
 */
using System;
using System.Runtime.InteropServices;

namespace calnera.ImageAbstraction;

public class PixelTypeComponentAccessor
{
    /// <summary>
    /// Allocates one result value per compound element, so componentCount only sets the stride; a
    /// null or empty input gives an empty array instead of the exception the core overload throws.
    /// </summary>
    public static TComponentType[] ExtractComponent<TCompoundType, TComponentType>(TCompoundType[] input, int componentCount, int component)
        where TCompoundType : unmanaged
        where TComponentType : unmanaged
    {
        if (input == null || input.Length == 0)
            return [];

        TComponentType[] resultData = new TComponentType[input.Length];

        ExtractComponent(input, resultData, 0, componentCount, component);

        return resultData;
    }

    public static void ExtractComponent<TCompoundType, TComponentType>(ICompoundPixelTypeInformation info, Array input, Array result,
        IPixelTypeComponent component, int resultStartingIndex = 0)
        where TCompoundType : unmanaged
        where TComponentType : unmanaged
    {
        int componentCount = info.ComponentCount;
        int componentNumber = info.GetComponentIndex(component);

        // Arrays are cast with as, so an array of another element type reaches the core overload
        // as null and fails there with ArgumentException.
        ExtractComponent(input as TCompoundType[], result as TComponentType[], resultStartingIndex, componentCount, componentNumber);
    }
    

    public static void ExtractComponent<TCompoundType, TComponentType>(TCompoundType[] input,
        TComponentType[] result, int resultStartingIndex, int componentCount, int component)
        where TCompoundType : unmanaged
        where TComponentType : unmanaged
    {
        if (input == null || input.Length == 0 || result == null)
            throw new ArgumentException("input and result have to be not null.");

        // For example, with 100 input elements and resultStartingIndex 20, result needs at least
        // 120 slots.
        if (input.Length > result.Length - resultStartingIndex)
            throw new ArgumentException($"{nameof(result)} length must be at least {input.Length + resultStartingIndex}.");

        // Splits the input into chunks so that part*componentCount stays below about
        // int.MaxValue/2 and the int loop bound cannot overflow; 3 components over 1,000 pixels
        // give one part of 1,000.
        int bufferParts = (int) Math.Ceiling(((long)componentCount * (long)input.Length) / ((long) int.MaxValue / 2.0));
        int partOfInput = (int) Math.Ceiling(((double) input.Length) / bufferParts);

        int inputIndex = 0;
        int index = resultStartingIndex;

        for (int i = 0; i < bufferParts; i++) {
            int part = Math.Min(partOfInput, input.Length - inputIndex);
            // The cast span shares the chunk's memory, and the loop assumes each compound element
            // is exactly componentCount values wide; with 3 components and component 1 it reads
            // flat indexes 1, 4, 7 and so on.
            Span<TComponentType> components = MemoryMarshal.Cast<TCompoundType, TComponentType>(new Span<TCompoundType>(input, inputIndex, part));
            for (int j = component; j < (part*componentCount); j += componentCount) 
                result[index++] = components[j];
            
            inputIndex += part;
        }
    }
    
    
    /// <summary>
    /// Nothing here checks buffer ends, so the caller must give compoundData length*componentCount
    /// values and componentData componentStartingIndex+length slots.
    /// </summary>
    public static unsafe void ExtractComponent<TComponentType>(IntPtr compoundData, IntPtr componentData, long length, 
        int componentStartingIndex, int componentCount, int component)
        where TComponentType : unmanaged
    {
        if (compoundData == IntPtr.Zero || componentData == IntPtr.Zero)
            throw new ArgumentException("compoundData and componentData have to be not null.");

        ArgumentOutOfRangeException.ThrowIfLessThan(length, 1);
        ArgumentOutOfRangeException.ThrowIfLessThan(componentStartingIndex, 0);

        // Offsetting the source by component once means each step only adds componentCount; with 4
        // components and component 2 the values come from elements 2, 6, 10 and so on.
        TComponentType* input = (TComponentType*)compoundData.ToPointer() + component;
        TComponentType* result = (TComponentType*)componentData.ToPointer() + componentStartingIndex;
        long offset = 0;
        long compoundOffset = 0;
        while (offset < length)
        {
            *(result + offset) = *(input + compoundOffset);
            offset++;
            compoundOffset += componentCount;
        }
    }
    
    
    public static void SetComponent<TCompoundType, TComponentType>(ICompoundPixelTypeInformation info, Array compoundData, Array componentData,
        IPixelTypeComponent component)
        where TCompoundType : unmanaged
        where TComponentType : unmanaged
    {
        int componentCount = info.ComponentCount;
        int componentNumber = info.GetComponentIndex(component);

        SetComponent(compoundData as TCompoundType[], componentData as TComponentType[], componentCount, componentNumber);
    }

    /// <summary>
    /// Writes componentData[k] into the chosen component of compound element k through the aliasing
    /// span, changing compoundData in place and leaving the other components untouched.
    /// </summary>
    public static void SetComponent<TCompoundType, TComponentType>(TCompoundType[] compoundData, TComponentType[] componentData,
        int componentCount, int component)
        where TCompoundType : unmanaged
        where TComponentType : unmanaged
    {
        ArgumentNullException.ThrowIfNull(compoundData);
        ArgumentNullException.ThrowIfNull(componentData);

        if (componentData.Length != compoundData.Length)
            throw new ArgumentException($"{nameof(componentData)} length must match {nameof(compoundData)} length.");

        int bufferParts = (int) Math.Ceiling(((long)componentCount * (long)compoundData.Length) / ((long) int.MaxValue / 2.0));
        int partOfInput = (int) Math.Ceiling(((double) compoundData.Length) / bufferParts);

        int offsetCompoundData = 0;
        int offsetComponentData = 0;
        for (int i = 0; i < bufferParts; i++) {
            int part = Math.Min(partOfInput, compoundData.Length - offsetCompoundData);
            Span<TComponentType> components = MemoryMarshal.Cast<TCompoundType, TComponentType>(
                new Span<TCompoundType>(compoundData, offsetCompoundData, part));
            for (int j = component;  j < (part*componentCount); j += componentCount)
                components[j]= componentData[offsetComponentData++];

            offsetCompoundData += part;
        }
    }
    
    
    /// <summary>
    /// Reads length contiguous values from componentData and writes each into the component-th slot
    /// of successive compound elements; compoundData must hold length*componentCount values.
    /// </summary>
    public static unsafe void SetComponent<TComponentType>(
        IntPtr compoundData, IntPtr componentData, long length, int componentCount, int component)
        where TComponentType : unmanaged
    {
        if (compoundData == IntPtr.Zero || componentData == IntPtr.Zero)
            throw new ArgumentException("compoundData and componentData have to be not null.");

        ArgumentOutOfRangeException.ThrowIfLessThan(length, 1);

        TComponentType* compTypeData = (TComponentType*) compoundData.ToPointer() + component;
        TComponentType* columnLayerData = (TComponentType*) componentData.ToPointer();
        long offset = 0;
        long compTypeOffset = 0;
        while (offset < length)
        {
            *(compTypeData + compTypeOffset) =
                *(columnLayerData + offset);
            offset++;
            compTypeOffset += componentCount;
        }
    }

    /// <summary>
    /// Converts the B, G and R components of each compound pixel to hue, saturation and intensity,
    /// written to the H, S and I components at the positions of B, G and R (BGRToHSI). Values are
    /// divided by maxValue before the conversion and multiplied by it after; hue runs from 0 to
    /// maxValue over the full circle. Integer components are rounded. bgr and hsi may be the same
    /// array.
    /// </summary>
    public static void BGRtoHSI<TCompoundType, TComponentPixel>(TCompoundType[] bgr, TCompoundType[] hsi, double maxValue,
        int componentCount, int blueIndex, int greenIndex, int redIndex)
        where TCompoundType : unmanaged
        where TComponentPixel : unmanaged, IPixel<TComponentPixel>
    {
        ArgumentNullException.ThrowIfNull(bgr);
        ArgumentNullException.ThrowIfNull(hsi);

        // Each pixel's three inputs are read into the HSI pixel before any of its outputs are
        // written, which is what lets hsi be the same array as bgr.
        Span<TComponentPixel> source = MemoryMarshal.Cast<TCompoundType, TComponentPixel>(bgr.AsSpan());
        Span<TComponentPixel> target = MemoryMarshal.Cast<TCompoundType, TComponentPixel>(hsi.AsSpan());
        Func<double, TComponentPixel> fromDouble = PixelOperators<TComponentPixel>.FromDouble;
        // Rounding depends on maxValue, not on the component type: with maxValue 255 results are
        // rounded, and with 1.0 they stay fractional.
        bool integer = maxValue > 1;

        for (int i = 0; i < bgr.Length; i++)
        {
            // With 3 components, pixel 2 starts at flat index 6, so its blue value sits at 6 +
            // blueIndex.
            int p = i * componentCount;
            HSI192DoublePixel pixel = HSI192DoublePixel.FromRGB(
                source[p + redIndex].AverageGrayValue / maxValue,
                source[p + greenIndex].AverageGrayValue / maxValue,
                source[p + blueIndex].AverageGrayValue / maxValue);

            // With maxValue 255, a hue of 120 becomes 85 and a hue of 360 becomes 255.
            double h = pixel.H / 360.0 * maxValue;
            double s = pixel.S * maxValue;
            double v = pixel.I * maxValue;
            target[p + blueIndex] = fromDouble(integer ? Math.Round(h) : h);
            target[p + greenIndex] = fromDouble(integer ? Math.Round(s) : s);
            target[p + redIndex] = fromDouble(integer ? Math.Round(v) : v);
        }
    }
}

using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Imaging;

/// <summary>
/// This is a struct whose primary purpose is to hold a Bgr192ComplexFloatPixel value.  A Bgr192ComplexFloatPixel is
/// a combination of a real value (Gray32FloatPixel) and an "imaginary" value (the imaginary value is a means to store
/// magnitude and phase in Cartesian space instead of polar coordinates).  A Bgr192ComplexFloatPixel contains 
/// three real and three imaginary values.  A Real value and Imaginary value are useful to show phase.
/// Different combinations of Real and Imaginary values can produce the same phase,
/// but different magnitudes and intensities.
/// </summary>
public struct Bgr192ComplexFloatPixel : IPixel, IDeepCloneable
{
    // BitsPerPixel define the value of a pixel
    public const int Size = 4 * 3 * 2;
    /// <summary>
    /// Six 4-byte floats, interleaved as a real and an imaginary part per channel in blue, green,
    /// red order, give 24 bytes.
    /// </summary>
    public const int BitsPerPixel = 192;
    public const float MaxValue = float.MaxValue;
    public const float MinValue = float.MinValue;
    public const bool IsColor = true;

    /// <summary>
    /// The field order sets the memory layout and matches the six-argument constructor; reordering
    /// it changes how raw buffers of this struct are read.
    /// </summary>
    public float RealBlue;
    public float ImaginaryBlue;
    public float RealGreen;
    public float ImaginaryGreen;
    public float RealRed;
    public float ImaginaryRed;

    public Bgr192ComplexFloatPixel(float realPart)
    {
        RealBlue = RealGreen = RealRed = realPart;
        ImaginaryBlue = ImaginaryGreen = ImaginaryRed = 0.0F;
    }

    /// <summary>
    /// The same complex value is copied into all three channels.
    /// </summary>
    public Bgr192ComplexFloatPixel(float realPart, float imaginaryPart)
    {
        RealBlue = RealGreen = RealRed = realPart;
        ImaginaryBlue = ImaginaryGreen = ImaginaryRed = imaginaryPart;
    }

    /// <summary>
    /// This constructor has six arguments.  The first six arguments come in pairs as real and imaginary values.
    /// Each pair of values is a Gray64ComplexFloatPixel and so the constructor has the effect of building a Bgr192ComplexFloatPixel
    /// from three Gray64ComplexFloatPixel(s).  The first pair is blue, the second is green and the third is red colored pixel values.
    /// </summary>
    /// <param name="realBlue"></param>
    /// <param name="imaginaryBlue"></param>
    /// <param name="realGreen"></param>
    /// <param name="imaginaryGreen"></param>
    /// <param name="realRed"></param>
    /// <param name="imaginaryRed"></param>
    public Bgr192ComplexFloatPixel(float realBlue, float imaginaryBlue, float realGreen, float imaginaryGreen,
        float realRed, float imaginaryRed)
    {
        RealBlue = realBlue;
        ImaginaryBlue = imaginaryBlue;
        RealGreen = realGreen;
        ImaginaryGreen = imaginaryGreen;
        RealRed = realRed;
        ImaginaryRed = imaginaryRed;
    }

    /// <summary>
    /// This constructor sets the imaginary values to zero and assumes that the colors are constants (not complex numbers).
    /// </summary>
    /// <param name="blueRealPart"></param>
    /// <param name="greenRealPart"></param>
    /// <param name="redRealPart"></param>
    public Bgr192ComplexFloatPixel(float blueRealPart, float greenRealPart, float redRealPart)
    {
        RealBlue = blueRealPart;
        ImaginaryBlue = 0.0F;
        RealGreen = greenRealPart;
        ImaginaryGreen = 0.0F;
        RealRed = redRealPart;
        ImaginaryRed = 0.0F;
    }

    /// <summary>
    /// The arguments run blue, green, red, which matches the field layout, not the red-first naming
    /// used in ToString.
    /// </summary>
    public Bgr192ComplexFloatPixel(Gray64ComplexFloatPixel blueComplex, Gray64ComplexFloatPixel greenComplex,
        Gray64ComplexFloatPixel redComplex)
    {
        RealBlue = blueComplex.Real;
        ImaginaryBlue = blueComplex.Imaginary;
        RealGreen = greenComplex.Real;
        ImaginaryGreen = greenComplex.Imaginary;
        RealRed = redComplex.Real;
        ImaginaryRed = redComplex.Imaginary;
    }


    public float RealBlueValue => RealBlue;

    public float ImaginaryBlueValue => ImaginaryBlue;

    public float RealGreenValue => RealGreen;

    public float ImaginaryGreenValue => ImaginaryGreen;

    public float RealRedValue => RealRed;

    public float ImaginaryRedValue => ImaginaryRed;

    /// <summary>
    /// checks for equality
    /// </summary>
    /// <param name="pixel1">the first argument</param>
    /// <param name="pixel2">the second argument</param>
    /// <returns>equality</returns>
    public static bool operator ==(Bgr192ComplexFloatPixel pixel1, Bgr192ComplexFloatPixel pixel2)
    {
        // Exact float comparison: NaN in any part makes a pixel unequal to itself, while +0 and -0
        // compare equal.
        return pixel1.RealBlue == pixel2.RealBlue
            && pixel1.ImaginaryBlue == pixel2.ImaginaryBlue
            && pixel1.RealGreen == pixel2.RealGreen
            && pixel1.ImaginaryGreen == pixel2.ImaginaryGreen
            && pixel1.RealRed == pixel2.RealRed
            && pixel1.ImaginaryRed == pixel2.ImaginaryRed;
    }

    /// <summary>
    /// checks for inequality
    /// </summary>
    /// <param name="pixel1">the first argument</param>
    /// <param name="pixel2">the second argument</param>
    /// <returns>inequality</returns>
    public static bool operator !=(Bgr192ComplexFloatPixel pixel1, Bgr192ComplexFloatPixel pixel2)
    {
        return pixel1.RealBlue != pixel2.RealBlue
               || pixel1.ImaginaryBlue != pixel2.ImaginaryBlue
               || pixel1.RealGreen != pixel2.RealGreen
               || pixel1.ImaginaryGreen != pixel2.ImaginaryGreen
               || pixel1.RealRed != pixel2.RealRed
               || pixel1.ImaginaryRed != pixel2.ImaginaryRed;
    }

    ////////////////////////////////////////////////////////////////////////////////
    // Arithmetic operators
    ////////////////////////////////////////////////////////////////////////////////
    #region Arithmetic operators

    // complex - complex

    public static Bgr192ComplexFloatPixel operator +(Bgr192ComplexFloatPixel a, Bgr192ComplexFloatPixel b)
    {
        return new Bgr192ComplexFloatPixel(
            a.RealBlue + b.RealBlue,
            a.ImaginaryBlue + b.ImaginaryBlue,
            a.RealGreen + b.RealGreen,
            a.ImaginaryGreen + b.ImaginaryGreen,
            a.RealRed + b.RealRed,
            a.ImaginaryRed + b.ImaginaryRed);
    }

    // complex - Bgr96Float

    public static Bgr192ComplexFloatPixel operator +(Bgr192ComplexFloatPixel a, Bgr96FloatPixel b)
    {
        // A real colour adds only to the real parts; the imaginary parts pass through unchanged.
        return new Bgr192ComplexFloatPixel(
            a.RealBlue + b.Blue,
            a.ImaginaryBlue,
            a.RealGreen + b.Green,
            a.ImaginaryGreen,
            a.RealRed + b.Red,
            a.ImaginaryRed);
    }

    public static Bgr192ComplexFloatPixel operator +(Bgr96FloatPixel a, Bgr192ComplexFloatPixel b)
    {
        return b + a;
    }

    // complex - cg complex

    public static Bgr192ComplexFloatPixel operator +(Bgr192ComplexFloatPixel a, Gray64ComplexFloatPixel b)
    {
        return new Bgr192ComplexFloatPixel(a.RealBlue + b.Real,
            a.ImaginaryBlue + b.Imaginary,
            a.RealGreen + b.Real,
            a.ImaginaryGreen + b.Imaginary,
            a.RealRed + b.Real,
            a.ImaginaryRed + b.Imaginary
        );
    }

    public static Bgr192ComplexFloatPixel operator +(Gray64ComplexFloatPixel a, Bgr192ComplexFloatPixel b)
    {
        return b + a;
    }

    // complex - float

    public static Bgr192ComplexFloatPixel operator +(Bgr192ComplexFloatPixel a, float b)
    {
        return new Bgr192ComplexFloatPixel(a.RealBlue + b,
            a.ImaginaryBlue,
            a.RealGreen + b,
            a.ImaginaryGreen,
            a.RealRed + b,
            a.ImaginaryRed);
    }

    public static Bgr192ComplexFloatPixel operator +(float a, Bgr192ComplexFloatPixel b)
    {
        return b + a;
    }

    // complex - complex

    public static Bgr192ComplexFloatPixel operator -(Bgr192ComplexFloatPixel a, Bgr192ComplexFloatPixel b)
    {
        return new Bgr192ComplexFloatPixel(a.RealBlue - b.RealBlue,
            a.ImaginaryBlue - b.ImaginaryBlue,
            a.RealGreen - b.RealGreen,
            a.ImaginaryGreen - b.ImaginaryGreen,
            a.RealRed - b.RealRed,
            a.ImaginaryRed - b.ImaginaryRed);
    }

    // complex - Bgr96Float

    public static Bgr192ComplexFloatPixel operator -(Bgr192ComplexFloatPixel a, Bgr96FloatPixel b)
    {
        return new Bgr192ComplexFloatPixel(a.RealBlue - b.Blue,
            a.ImaginaryBlue,
            a.RealGreen - b.Green,
            a.ImaginaryGreen,
            a.RealRed - b.Red,
            a.ImaginaryRed);
    }

    // Bgr96Float - complex

    public static Bgr192ComplexFloatPixel operator -(Bgr96FloatPixel a, Bgr192ComplexFloatPixel b)
    {
        // Subtracting from a purely real pixel negates the imaginary parts, as for complex
        // numbers.
        return new Bgr192ComplexFloatPixel(a.Blue - b.RealBlue,
            -b.ImaginaryBlue,
            a.Green - b.RealGreen,
            -b.ImaginaryGreen,
            a.Red - b.RealRed,
            -b.ImaginaryRed);
    }

    // complex - cg Complex

    public static Bgr192ComplexFloatPixel operator -(Bgr192ComplexFloatPixel a, Gray64ComplexFloatPixel b)
    {
        return new Bgr192ComplexFloatPixel(a.RealBlue - b.Real,
            a.ImaginaryBlue - b.Imaginary,
            a.RealGreen - b.Real,
            a.ImaginaryGreen - b.Imaginary,
            a.RealRed - b.Real,
            a.ImaginaryRed - b.Imaginary
        );
    }

    // cg complex - complex

    public static Bgr192ComplexFloatPixel operator -(Gray64ComplexFloatPixel a, Bgr192ComplexFloatPixel b)
    {
        return new Bgr192ComplexFloatPixel(a.Real - b.RealBlue,
            a.Imaginary - b.ImaginaryBlue,
            a.Real - b.RealGreen,
            a.Imaginary - b.ImaginaryGreen,
            a.Real - b.RealRed,
            a.Imaginary - b.ImaginaryRed
        );
    }

    // complex - float

    public static Bgr192ComplexFloatPixel operator -(Bgr192ComplexFloatPixel a, float b)
    {
        return new Bgr192ComplexFloatPixel(a.RealBlue - b,
            a.ImaginaryBlue,
            a.RealGreen - b,
            a.ImaginaryGreen,
            a.RealRed - b,
            a.ImaginaryRed);
    }

    public static Bgr192ComplexFloatPixel operator -(float a, Bgr192ComplexFloatPixel b)
    {
        return new Bgr192ComplexFloatPixel(a - b.RealBlue,
            -b.ImaginaryBlue,
            a - b.RealGreen,
            -b.ImaginaryGreen,
            a - b.RealRed,
            -b.ImaginaryRed);
    }

    // complex - complex

    public static Bgr192ComplexFloatPixel operator *(Bgr192ComplexFloatPixel a, Bgr192ComplexFloatPixel b)
    {
        // Per channel this is the complex product (a+bi)(c+di) = (ac-bd) + (ad+bc)i. For example,
        // (1+2i)(3+4i) = -5+10i.
        return new Bgr192ComplexFloatPixel(
            a.RealBlue * b.RealBlue - a.ImaginaryBlue * b.ImaginaryBlue,
            a.RealBlue * b.ImaginaryBlue + a.ImaginaryBlue * b.RealBlue,
            a.RealGreen * b.RealGreen - a.ImaginaryGreen * b.ImaginaryGreen,
            a.RealGreen * b.ImaginaryGreen + a.ImaginaryGreen * b.RealGreen,
            a.RealRed * b.RealRed - a.ImaginaryRed * b.ImaginaryRed,
            a.RealRed * b.ImaginaryRed + a.ImaginaryRed * b.RealRed);
    }

    // complex - Bgr96Float

    public static Bgr192ComplexFloatPixel operator *(Bgr192ComplexFloatPixel a, Bgr96FloatPixel b)
    {
        // The red and blue factors are swapped here, so blue parts are scaled by b.Blue and red
        // parts by b.Red after the second swap; both swaps have to be kept in step.
        var blue = b.Red;
        var green = b.Green;
        var red = b.Blue;
        return new Bgr192ComplexFloatPixel(
            a.RealBlue * red,
            a.ImaginaryBlue * red,
            a.RealGreen * green,
            a.ImaginaryGreen * green,
            a.RealRed * blue,
            a.ImaginaryRed * blue);
    }

    public static Bgr192ComplexFloatPixel operator *(Bgr96FloatPixel a, Bgr192ComplexFloatPixel b)
    {
        return b * a;
    }

    // complex - cg complex

    public static Bgr192ComplexFloatPixel operator *(Bgr192ComplexFloatPixel a, Gray64ComplexFloatPixel b)
    {
        var aRed = new Gray64ComplexFloatPixel(a.RealRed, a.ImaginaryRed);
        var aGreen = new Gray64ComplexFloatPixel(a.RealGreen, a.ImaginaryGreen);
        var aBlue = new Gray64ComplexFloatPixel(a.RealBlue, a.ImaginaryBlue);
        return new Bgr192ComplexFloatPixel(aBlue * b, aGreen * b, aRed * b);
    }

    // cg complex - complex

    public static Bgr192ComplexFloatPixel operator *(Gray64ComplexFloatPixel a, Bgr192ComplexFloatPixel b)
    {
        return b * a;
    }

    // complex - float

    public static Bgr192ComplexFloatPixel operator *(Bgr192ComplexFloatPixel a, float b)
    {
        var aRed = new Gray64ComplexFloatPixel(a.RealRed, a.ImaginaryRed);
        var aGreen = new Gray64ComplexFloatPixel(a.RealGreen, a.ImaginaryGreen);
        var aBlue = new Gray64ComplexFloatPixel(a.RealBlue, a.ImaginaryBlue);
        return new Bgr192ComplexFloatPixel(aBlue * b, aGreen * b, aRed * b);
    }

    public static Bgr192ComplexFloatPixel operator *(float a, Bgr192ComplexFloatPixel b)
    {
        return b * a;
    }

    // Division operators

    // complex/complex
    public static Bgr192ComplexFloatPixel operator /(Bgr192ComplexFloatPixel a, Bgr192ComplexFloatPixel b)
    {
        // A channel of b that is zero in both parts gives a zero denominator, so that channel of
        // the result becomes NaN or infinity under float rules rather than throwing.
        var denominatorBlue = b.RealBlue * b.RealBlue + b.ImaginaryBlue * b.ImaginaryBlue;
        var denominatorGreen = b.RealGreen * b.RealGreen + b.ImaginaryGreen * b.ImaginaryGreen;
        var denominatorRed = b.RealRed * b.RealRed + b.ImaginaryRed * b.ImaginaryRed;
        // Per channel this is (a·conj(b))/|b|². For example, (1+2i)/(3+4i) = (11+2i)/25 =
        // 0.44+0.08i.
        return new Bgr192ComplexFloatPixel(
            (a.RealBlue * b.RealBlue + a.ImaginaryBlue * b.ImaginaryBlue) / denominatorBlue,
            (a.ImaginaryBlue * b.RealBlue - a.RealBlue * b.ImaginaryBlue) / denominatorBlue,
            (a.RealGreen * b.RealGreen + a.ImaginaryGreen * b.ImaginaryGreen) / denominatorGreen,
            (a.ImaginaryGreen * b.RealGreen - a.RealGreen * b.ImaginaryGreen) / denominatorGreen,
            (a.RealRed * b.RealRed + a.ImaginaryRed * b.ImaginaryRed) / denominatorRed,
            (a.ImaginaryRed * b.RealRed - a.RealRed * b.ImaginaryRed) / denominatorRed);
    }

    // complex/Bgr96Float
    public static Bgr192ComplexFloatPixel operator /(Bgr192ComplexFloatPixel a, Bgr96FloatPixel b)
    {
        // Dividing by a real colour is done as multiplying by its reciprocals; a zero channel in b
        // gives infinity in that channel.
        return a * new Bgr96FloatPixel(1.0F / b.Blue, 1.0F / b.Green, 1.0F / b.Red);
    }

    // Bgr96Float/complex
    public static Bgr192ComplexFloatPixel operator /(Bgr96FloatPixel a, Bgr192ComplexFloatPixel b)
    {
        // 1/b is computed first as a complex reciprocal with the real value 1 in every channel,
        // and is then scaled by the real colour.
        return new Bgr192ComplexFloatPixel(1.0F) / b * a;
    }

    // complex/cg complex
    public static Bgr192ComplexFloatPixel operator /(Bgr192ComplexFloatPixel a, Gray64ComplexFloatPixel b)
    {
        var aRed = new Gray64ComplexFloatPixel(a.RealRed, a.ImaginaryRed);
        var aGreen = new Gray64ComplexFloatPixel(a.RealGreen, a.ImaginaryGreen);
        var aBlue = new Gray64ComplexFloatPixel(a.RealBlue, a.ImaginaryBlue);
        return new Bgr192ComplexFloatPixel(aBlue / b, aGreen / b, aRed / b);
    }

    // cg complex/complex
    public static Bgr192ComplexFloatPixel operator /(Gray64ComplexFloatPixel a, Bgr192ComplexFloatPixel b)
    {
        // Despite the a-prefixed names, these locals hold the channels of b, the divisor.
        var aRed = new Gray64ComplexFloatPixel(b.RealRed, b.ImaginaryRed);
        var aGreen = new Gray64ComplexFloatPixel(b.RealGreen, b.ImaginaryGreen);
        var aBlue = new Gray64ComplexFloatPixel(b.RealBlue, b.ImaginaryBlue);
        return new Bgr192ComplexFloatPixel(a / aBlue, a / aGreen, a / aRed);
    }

    // complex/float
    public static Bgr192ComplexFloatPixel operator /(Bgr192ComplexFloatPixel a, float b)
    {
        // The scalar is spread into all three channels of a real colour before multiplying.
        return a * new Bgr96FloatPixel(1.0F / b);
    }

    // float/complex
    public static Bgr192ComplexFloatPixel operator /(float a, Bgr192ComplexFloatPixel b)
    {
        return new Bgr192ComplexFloatPixel(1.0F) / b * a;
    }
    #endregion

    /// <summary>
    /// another version of ==
    /// </summary>
    /// <param name="pixel1">the first argument</param>
    /// <param name="pixel2">the second argument</param>
    /// <returns>equality</returns>
    public static bool Equals(Bgr192ComplexFloatPixel pixel1, Bgr192ComplexFloatPixel pixel2)
    {
        return pixel1.RealBlue == pixel2.RealBlue
            && pixel1.ImaginaryBlue == pixel2.ImaginaryBlue
            && pixel1.RealGreen == pixel2.RealGreen
            && pixel1.ImaginaryGreen == pixel2.ImaginaryGreen
            && pixel1.RealRed == pixel2.RealRed
            && pixel1.ImaginaryRed == pixel2.ImaginaryRed;
    }


    /// <summary>
    /// returns the value of a pixel as an unsigned byte.
    /// </summary>
    /// <returns>unsigned 8 bit pixel value</returns>
    public byte ToByte()
    {
        // The log of 1 plus the magnitude compresses the large dynamic range of complex values
        // before they are scaled to a display range.
        var logAbs = LogAbs();
        // The product is clamped to 255 before the byte cast. For example, if each channel has
        // log-magnitude 0.1, the sum of 0.3 times 255 times 8.3333 is about 637, which saturates
        // at 255.
        return (byte)Math.Min(255F * (logAbs.Blue + logAbs.Green + logAbs.Red) * 8.3333F, 255F);
    }

    /// <summary>
    /// returns the value of a complex pixel as Gray8 Pixel.
    /// </summary>
    /// <returns></returns>
    public Gray8Pixel ToGray8Pixel()
    {
        return new Gray8Pixel(ToByte());
    }

    /// <summary>
    /// returns the value of a pixel as an unsigned short.
    /// </summary>
    /// <returns>unsigned 16 bit pixel value</returns>
    public ushort ToUInt16()
    {
        var logAbs = LogAbs();
        return (ushort)Math.Min(65535F * (logAbs.Blue + logAbs.Green + logAbs.Red) * 8.3333F, 65535F);
    }

    /// <summary>
    /// returns the value of a complex pixel as Gray16 Pixel.
    /// </summary>
    /// <returns></returns>
    public Gray16Pixel ToGray16Pixel()
    {
        return new Gray16Pixel(ToUInt16());
    }

    /// <summary>
    /// returns the value of a complex pixel as Gray32FloatPixel.
    /// </summary>
    /// <returns></returns>
    public Gray32FloatPixel ToGray32FloatPixel()
    {
        // Only the real parts are averaged; the imaginary parts are dropped.
        return new Gray32FloatPixel((RealBlue + RealGreen + RealRed) / 3.0F);
    }

    /// <summary>
    /// converts the value of a complex pixel to Gray64ComplexFloatPixel by taking the average
    /// of all the real compoments to create a real component of the returned pixel and taking 
    /// the average of the imaginary components to get the imaginary component of the returned value.
    /// </summary>
    /// <returns>A Gray64ComplexFloat pixel</returns>
    public Gray64ComplexFloatPixel ToComplexPixel()
    {
        return new Gray64ComplexFloatPixel((RealBlue + RealGreen + RealRed) / 3.0F,
                                           (ImaginaryBlue + ImaginaryGreen + ImaginaryRed) / 3.0F);
    }


    /// <summary>
    /// Converts a Bgr192ComplexFloat to a Bgr24 pixel.  The process uses logarithms of the 
    /// values data conversion.  
    /// </summary>
    /// <returns>A Bgr24 pixel</returns>
    public Bgr24Pixel ToBgr24Pixel()
    {
        var logAbs = LogAbs();
        // The 0.04 factor maps a log-magnitude of 25 to full scale: 25 × 0.04 × 255 = 255. Larger
        // magnitudes exceed the byte range in the cast.
        return new Bgr24Pixel((byte)(logAbs.Blue * 0.04F * 255.0F),
                              (byte)(logAbs.Green * 0.04F * 255.0F),
                              (byte)(logAbs.Red * 0.04F * 255.0F));
    }

    /// <summary>
    /// Converts a Bgr192ComplexFloat to a Bgra32 pixel.  The process uses logarithms of the 
    /// values data conversion.  
    /// </summary>
    /// <returns>A Bgra32 pixel</returns>
    public Bgra32Pixel ToBgra32Pixel()
    {
        var logAbs = LogAbs();
        return new Bgra32Pixel((byte)(logAbs.Blue * 0.04F * 255.0F),
                              (byte)(logAbs.Green * 0.04F * 255.0F),
                              (byte)(logAbs.Red * 0.04F * 255.0F));
    }

    /// <summary>
    /// Converts a Bgr192ComplexFloat to a Bgr48 pixel.  The process uses logarithms of the 
    /// values data conversion.  The logarithmic conversion really brings out
    /// the data.
    /// </summary>
    /// <returns>A Bgr48Pixel</returns>
    public Bgr48Pixel ToBgr48Pixel()
    {
        var logAbs = LogAbs();
        // This uses the same 0.04 scaling as the 8-bit conversion, but to a full scale of 65535.
        return new Bgr48Pixel((ushort)(logAbs.Blue * 0.04F * 65535.0F),
                              (ushort)(logAbs.Green * 0.04F * 65535.0F),
                              (ushort)(logAbs.Red * 0.04F * 65535.0F));
    }

    ////////////////////////////////////////////////////////////////////////////////
    // Complex functions
    ////////////////////////////////////////////////////////////////////////////////    
    #region Complex functions
    /// <summary>
    /// Sum of squared real and imaginary parallels
    /// </summary>
    /// <returns></returns>
    public Bgr96FloatPixel Norm()
    {
        return new Bgr96FloatPixel(
            RealBlue * RealBlue + ImaginaryBlue * ImaginaryBlue,
            RealGreen * RealGreen + ImaginaryGreen * ImaginaryGreen,
            RealRed * RealRed + ImaginaryRed * ImaginaryRed);
    }

    /// <summary>
    /// Computes its absolute value, sqrt(norm)
    /// </summary>
    /// <returns>A Bgr96Float</returns>
    public Bgr96FloatPixel Abs()
    {
        return new Bgr96FloatPixel((float)Math.Sqrt(RealBlue * RealBlue + ImaginaryBlue * ImaginaryBlue),
                                   (float)Math.Sqrt(RealGreen * RealGreen + ImaginaryGreen * ImaginaryGreen),
                                   (float)Math.Sqrt(RealRed * RealRed + ImaginaryRed * ImaginaryRed));
    }

    /// <summary>
    /// log of the absolute values - for display only.
    /// </summary>
    /// <returns>A Bgr96Float</returns>
    public Bgr96FloatPixel LogAbs()
    {
        // Adding 1 keeps a zero magnitude at a log of 0 instead of negative infinity.
        return new Bgr96FloatPixel((float)Math.Log(1.0 + Math.Sqrt(RealBlue * RealBlue + ImaginaryBlue * ImaginaryBlue)),
                                   (float)Math.Log(1.0 + Math.Sqrt(RealGreen * RealGreen + ImaginaryGreen * ImaginaryGreen)),
            (float)Math.Log(1.0 + Math.Sqrt(RealRed * RealRed + ImaginaryRed * ImaginaryRed)));
    }

    /// <summary>
    /// Computes the real world phase - the angle in radians of the real and imaginary parts relative
    /// to the cartesian frame of reference.
    /// </summary>
    /// <returns></returns>
    public Bgr96FloatPixel Phase()
    {
        // angular deviation from real axis in complex Cartesian space in radians.
        // Phase is defined as the arctan of the opposite/adjacent sides of a right
        // triangle.  The opposite side is the Imaginary value and the 
        // adjacent side is the real value.
        return new Bgr96FloatPixel((float)Math.Atan2(ImaginaryBlue, RealBlue), (float)Math.Atan2(ImaginaryGreen, RealGreen), (float)Math.Atan2(ImaginaryRed, RealRed));
    }
    #endregion
    #region Standard overrides

    /// <summary>
    /// returns a string representation of structure.
    /// </summary>
    /// <returns>string representation of structure</returns>
    public override string ToString()
    {
        var redComplex = new Gray64ComplexFloatPixel(RealRed, ImaginaryRed);
        var greenComplex = new Gray64ComplexFloatPixel(RealGreen, ImaginaryGreen);
        var blueComplex = new Gray64ComplexFloatPixel(RealBlue, ImaginaryBlue);
        // The channels print in red, green, blue order even though they are stored blue first.
        return "R:" + redComplex + " G:" + greenComplex + " B:" + blueComplex;
    }

    /// <summary>
    /// simple equality.
    /// </summary>
    /// <param name="otherPixel">The other pixel.</param>
    /// <returns>equality</returns>
    public override bool Equals(object otherPixel)
    {
        return otherPixel is Bgr192ComplexFloatPixel &&
               (RealBlue == ((Bgr192ComplexFloatPixel)otherPixel).RealBlue &&
                ImaginaryBlue == ((Bgr192ComplexFloatPixel)otherPixel).ImaginaryBlue &&
                RealGreen == ((Bgr192ComplexFloatPixel)otherPixel).RealGreen &&
                ImaginaryGreen == ((Bgr192ComplexFloatPixel)otherPixel).ImaginaryGreen &&
                RealRed == ((Bgr192ComplexFloatPixel)otherPixel).RealRed &&
                ImaginaryRed == ((Bgr192ComplexFloatPixel)otherPixel).ImaginaryRed);
    }

    /// <summary>
    /// necesary for well-behavedness.  XORs the truncated real parts.
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
        // GetHashCode must not be a recursive call to some other overload of GetHashCode
        return (int)RealBlue ^ (int)RealGreen ^ (int)RealRed;
    }

    /// <summary>
    /// Deep Cloning
    /// </summary>
    /// <returns></returns>
    public IDeepCloneable DeepClone() => this;

    #endregion
}

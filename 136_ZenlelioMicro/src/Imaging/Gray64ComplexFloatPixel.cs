using System;

using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>Represents a grayscale pixel value stored as a complex float with a real and an imaginary component.</summary>
    public struct Gray64ComplexFloatPixel : IPixel
    {
        public const int Size = 8;
        /// <summary>
        /// The size is two floats: 2 × 4 bytes × 8 = 64 bits, which agrees with Size = 8.
        /// </summary>
        public const int BitsPerPixel = Gray32FloatPixel.Size * 2 * 8;

        public const float MaxValue = float.MaxValue;
        public const float MinValue = float.MinValue;

        public const bool IsColor = false;

        /// <summary>Represents the real part of a complex number.</summary>
        /// <remarks>This field holds the real component of a complex number, which is typically used
        /// in calculations involving both real and imaginary numbers.</remarks>
        public float Real;

        /// <summary>Represents the imaginary part of a complex number.</summary>
        /// <remarks>This field holds the imaginary component of a complex number, which is crucial 
        /// for performing complex number operations such as addition, subtraction, multiplication,
        /// and division.</remarks>
        public float Imaginary;


        /// <summary>Initializes a new instance of the Gray64ComplexFloatPixel structure with the specified real part and a zero imaginary part.</summary>
        /// <param name="real">The real component of the complex value represented by this pixel.</param>
        public Gray64ComplexFloatPixel(float real)
        {
            Real = real;
            Imaginary = 0;
        }

        /// <summary>Initializes a new instance of the Gray64ComplexFloatPixel structure with the specified real and imaginary parts.</summary>
        /// <param name="real">The real component of the complex value.</param>
        /// <param name="imaginary">The imaginary component of the complex value.</param>
        public Gray64ComplexFloatPixel(float real, float imaginary)
        {
            Real = real;
            Imaginary = imaginary;
        }

        /// <summary>Gets the real component of the complex pixel value.</summary>
        public float RealVal => Real;

        /// <summary>Gets the imaginary component of the complex pixel value.</summary>
        public float ImaginaryVal => Imaginary;

        /// <summary>Determines whether two Gray64ComplexFloatPixel instances have equal real and imaginary components.</summary>
        /// <param name="pixel1">The first pixel to compare.</param>
        /// <param name="pixel2">The second pixel to compare.</param>
        /// <returns>true if the real and imaginary components of pixel1 and pixel2 are equal; otherwise, false.</returns>
        public static bool operator ==(Gray64ComplexFloatPixel pixel1, Gray64ComplexFloatPixel pixel2) =>
            pixel1.Real == pixel2.Real && pixel1.Imaginary == pixel2.Imaginary;

        /// <summary>Determines whether two Gray64ComplexFloatPixel instances are not equal by comparing their real and imaginary components.</summary>
        /// <param name="pixel1">The first Gray64ComplexFloatPixel instance to compare.</param>
        /// <param name="pixel2">The second Gray64ComplexFloatPixel instance to compare.</param>
        /// <returns>true if the real or imaginary components of pixel1 are not equal to those of pixel2; otherwise, false.</returns>
        public static bool operator !=(Gray64ComplexFloatPixel pixel1, Gray64ComplexFloatPixel pixel2) =>
            !(pixel1.Real == pixel2.Real && pixel1.Imaginary == pixel2.Imaginary);

        /// <summary>Returns the sum of two Gray64ComplexFloatPixel instances by adding their corresponding real and imaginary 
        /// components.</summary>
        /// <param name="pixel1">The first Gray64ComplexFloatPixel instance to add.</param>
        /// <param name="pixel2">The second Gray64ComplexFloatPixel instance to add.</param>
        /// <returns>A new Gray64ComplexFloatPixel instance whose real and imaginary components are the sum of the corresponding
        /// components of pixel1 and pixel2.</returns>
        public static Gray64ComplexFloatPixel operator +(Gray64ComplexFloatPixel pixel1, Gray64ComplexFloatPixel pixel2) =>
            new (pixel1.Real + pixel2.Real, pixel1.Imaginary + pixel2.Imaginary);

        /// <summary>Returns the difference between two Gray64ComplexFloatPixel instances by subtracting their real and
        /// imaginary components.</summary>
        /// <param name="pixel1">The first Gray64ComplexFloatPixel instance to subtract from.</param>
        /// <param name="pixel2">The Gray64ComplexFloatPixel instance to subtract from pixel1.</param>
        /// <returns>A new Gray64ComplexFloatPixel instance representing the subtraction of pixel2 from pixel1.</returns>
        public static Gray64ComplexFloatPixel operator -(Gray64ComplexFloatPixel pixel1, Gray64ComplexFloatPixel pixel2) =>
            new (pixel1.Real - pixel2.Real, pixel1.Imaginary - pixel2.Imaginary);

        /// <summary>Returns the product of two Gray64ComplexFloatPixel instances by performing complex number multiplication.</summary>
        /// <param name="pixel1">The first Gray64ComplexFloatPixel instance to multiply.</param>
        /// <param name="pixel2">The second Gray64ComplexFloatPixel instance to multiply.</param>
        /// <returns>A new Gray64ComplexFloatPixel instance that represents the product of pixel1 and pixel2.</returns>
        public static Gray64ComplexFloatPixel operator *(Gray64ComplexFloatPixel pixel1, Gray64ComplexFloatPixel pixel2) =>
            new (pixel1.Real * pixel2.Real - pixel1.Imaginary * pixel2.Imaginary,
                 pixel1.Real * pixel2.Imaginary + pixel1.Imaginary * pixel2.Real);

        /// <summary>Divides one Gray64ComplexFloatPixel instance by another and returns the result as a new Gray64ComplexFloatPixel instance.</summary>
        /// <param name="pixel1">The dividend complex pixel to be divided.</param>
        /// <param name="pixel2">The divisor complex pixel by which to divide.</param>
        /// <returns>A Gray64ComplexFloatPixel instance representing the result of dividing pixel1 by pixel2.</returns>
        public static Gray64ComplexFloatPixel operator /(Gray64ComplexFloatPixel pixel1, Gray64ComplexFloatPixel pixel2)
        {
            // The squared modulus of the divisor is 0 when the divisor is zero, so both parts
            // become NaN or infinity rather than throwing. Large components may overflow in float
            // before the division.
            float d = pixel2.Real * pixel2.Real + pixel2.Imaginary * pixel2.Imaginary;

            // The numerator is multiplied by the conjugate of the divisor. For example,
            // (1+2i)/(3+4i) gives d = 25, real (3+8)/25 = 0.44 and imaginary (6-4)/25 = 0.08.
            return new Gray64ComplexFloatPixel((pixel1.Real * pixel2.Real + pixel1.Imaginary * pixel2.Imaginary) / d,
                (pixel1.Imaginary * pixel2.Real - pixel1.Real * pixel2.Imaginary) / d);
        }

        /// <summary>Adds a single-precision floating-point value to the real component of a complex pixel and returns the
        /// resulting complex pixel.</summary>
        /// <param name="pixel1">The complex pixel to which the value will be added.</param>
        /// <param name="pixel2">The single-precision floating-point value to add to the real component of the complex pixel.</param>
        /// <returns>A new Gray64ComplexFloatPixel instance whose real component is the sum of the original real component and
        /// the specified value, with the same imaginary component.</returns>
        public static Gray64ComplexFloatPixel operator +(Gray64ComplexFloatPixel pixel1, float pixel2) =>
            new (pixel1.Real + pixel2, pixel1.Imaginary);

        /// <summary>Subtracts a single-precision floating-point value from the real component of a complex pixel and returns
        /// the result as a new Gray64ComplexFloatPixel.</summary>
        /// <param name="pixel1">The complex pixel from which to subtract the specified value.</param>
        /// <param name="pixel2">The single-precision floating-point value to subtract from the real component of the complex pixel.</param>
        /// <returns>A new Gray64ComplexFloatPixel instance whose real component is the result of subtracting pixel2 from pixel1,
        /// and whose imaginary component is unchanged.</returns>
        public static Gray64ComplexFloatPixel operator -(Gray64ComplexFloatPixel pixel1, float pixel2) =>
            new (pixel1.Real - pixel2, pixel1.Imaginary);

        /// <summary>Returns the product of a Gray64ComplexFloatPixel instance and a single-precision floating-point value, scaling both
        /// the real and imaginary components of the pixel by the specified value.</summary>
        /// <param name="pixel1">The Gray64ComplexFloatPixel instance to be scaled.</param>
        /// <param name="pixel2">The single-precision floating-point value by which to scale the real and imaginary components of the
        /// pixel.</param>
        /// <returns>A new Gray64ComplexFloatPixel instance whose real and imaginary components are the result of multiplying the
        /// corresponding components of pixel1 by pixel2.</returns>
        public static Gray64ComplexFloatPixel operator *(Gray64ComplexFloatPixel pixel1, float pixel2) =>
            new (pixel1.Real * pixel2, pixel1.Imaginary * pixel2);

        /// <summary>Divides each component of a Gray64ComplexFloatPixel by a specified scalar value.</summary>
        /// <param name="pixel1">The Gray64ComplexFloatPixel instance to be divided.</param>
        /// <param name="pixel2">The scalar value by which to divide each component of pixel1.</param>
        /// <returns>A new Gray64ComplexFloatPixel whose real and imaginary components are the result of dividing the original
        /// components by pixel2.</returns>
        public static Gray64ComplexFloatPixel operator /(Gray64ComplexFloatPixel pixel1, float pixel2) =>
            new (pixel1.Real / pixel2, pixel1.Imaginary / pixel2);

        /// <summary>Determines whether two Gray64ComplexFloatPixel instances have equal real and imaginary components.</summary>
        /// <param name="pixel1">The first Gray64ComplexFloatPixel instance to compare.</param>
        /// <param name="pixel2">The second Gray64ComplexFloatPixel instance to compare.</param>
        /// <returns>true if the real and imaginary components of pixel1 are equal to those of pixel2; otherwise, false.</returns>
        public static bool Equals(Gray64ComplexFloatPixel pixel1, Gray64ComplexFloatPixel pixel2) =>
            pixel1.Real == pixel2.Real && pixel1.Imaginary == pixel2.Imaginary;

        /// <summary>Returns the squared magnitude (norm) of the current complex pixel value, where the magnitude is the Euclidean 
        /// length of the complex number.</summary>
        /// <remarks>This method does not take the square root of the magnitude; for distance calculations, 
        /// use the square root of the result. The norm is equivalent to the sum of the squares of the real and imaginary 
        /// components.</remarks>
        /// <returns>A floating-point value representing the sum of the squares of the real and imaginary components of the
        /// complex pixel. This value is always non-negative.</returns>
        public float Norm() => Real * Real + Imaginary * Imaginary;

        /// <summary>Calculates the magnitude (absolute value) of the complex number represented by the current pixel's real
        /// and imaginary components.</summary>
        /// <remarks>Use this method to determine the distance of the complex value from zero in the
        /// complex plane, which is useful for normalization or magnitude-based comparisons.</remarks>
        /// <returns>A floating-point number representing the magnitude of the complex value, which is always non-negative.</returns>
        public float Abs() => (float)Math.Sqrt(Real * Real + Imaginary * Imaginary);

        /// <summary>Returns the natural logarithm of one plus the absolute value of the current object.</summary>
        /// <remarks>Use this method when working with data where increased magnitude should result in a
        /// logarithmic increase in the returned value, such as signal compression or certain scientific
        /// calculations.</remarks>
        /// <returns>A floating-point number representing the natural logarithm of the absolute value of the current object,
        /// increased by one to avoid undefined results for zero input.</returns>
        public float LogAbs() => (float)Math.Log(1 + Abs());

        /// <summary>Returns the phase angle, in radians, of the current complex number.</summary>
        /// <remarks>The phase angle represents the angle between the positive real axis and the
        /// vector representing the complex number in the complex plane. The returned value is within the range
        /// [-π, π]. Use this method when you need to determine the orientation or direction of a complex
        /// number.</remarks>
        /// <returns>A floating-point value representing the phase angle of the complex number, in radians. The value
        /// ranges from -π to π.</returns>
        public float Phase() => (float)Math.Atan2(Imaginary, Real);

        /// <summary>Converts the natural logarithm of the absolute value to a byte value in the range 0 to 255.</summary>
        /// <returns>A byte representing the scaled logarithmic magnitude, where 0 corresponds to the minimum and 255
        /// corresponds to the maximum value.</returns>
        public byte ToByte() => (byte)(LogAbs() * 0.04f * byte.MaxValue);

        /// <summary>Converts the current pixel to an 8-bit grayscale pixel.</summary>
        /// <returns>A Gray8Pixel instance representing the 8-bit grayscale value of the current pixel.</returns>
        public Gray8Pixel ToGray8Pixel() => new (ToByte());

        /// <summary>Converts the natural logarithm of the absolute value of the current number to its equivalent 16-bit unsigned integer 
        /// representation.</summary>
        /// <returns>A 16-bit unsigned integer that represents the scaled logarithmic value of the current number.</returns>
        public ushort ToUInt16() => (ushort)(LogAbs() * 0.04f * ushort.MaxValue);

        /// <summary>Converts the current pixel to a 16-bit grayscale pixel representation.</summary>
        /// <returns>A Gray16Pixel instance that represents the grayscale value of the current pixel in 16-bit format.</returns>
        public Gray16Pixel ToGray16Pixel() => new (ToUInt16());

        /// <summary>Converts the current pixel to a 32-bit floating-point grayscale pixel representation.</summary>
        /// <returns>A Gray32FloatPixel instance representing the current pixel's grayscale value in 32-bit floating-point format.</returns>
        public Gray32FloatPixel ToGray32FloatPixel() => new (Real);

        /// <summary>Converts the current pixel's grayscale value to a BGR24 pixel format.</summary>
        /// <returns>A Bgr24Pixel instance representing the pixel in BGR24 format, with intensity derived from the logarithmic
        /// grayscale value.</returns>
        public Bgr24Pixel ToBgr24Pixel() => new ((byte)(LogAbs() * 0.04f * byte.MaxValue));

        /// <summary>Converts the current pixel to its corresponding 32-bit BGRA pixel representation.</summary>
        /// <returns>A Bgra32Pixel that represents the pixel in BGRA32 format, with red, green, and blue channels set 
        /// to the same intensity derived from the logarithm of the absolute value.</returns>
        public Bgra32Pixel ToBgra32Pixel() => new ((byte)(LogAbs() * 0.04f * byte.MaxValue));

        /// <summary>Converts the current pixel to its BGR48 pixel format equivalent.</summary>
        /// <returns>A Bgr48Pixel instance that represents the pixel in BGR48 format, with each color channel set to the same 
        /// 16-bit intensity value.</returns>
        public Bgr48Pixel ToBgr48Pixel() => new ((ushort)(LogAbs() * 0.04f * ushort.MaxValue));

        /// <summary>Converts the current pixel to its BGR complex representation using 32-bit floating-point precision 
        /// for each color channel.</summary>
        /// <returns>A Bgr192ComplexFloatPixel structure that represents the pixel in BGR format with blue, green, and red channels 
        /// stored as 32-bit floating-point values.</returns>
        public Bgr192ComplexFloatPixel ToComplexBGRPixel() => new (Real, Imaginary);

        public override string ToString()
        {
            System.Globalization.CultureInfo nf = System.Globalization.CultureInfo.CurrentCulture;

            // Zero is printed as a bare "0" without a sign or imaginary part.
            if (Real == 0.0f && Imaginary == 0.0f)
                return "0";

            if (Real != 0.0f && Imaginary == 0.0f)
                return string.Format(nf, "{0:g4}", Real);

            if (Real == 0.0f)
                return string.Format(nf, "{0:g4}i", Imaginary);

            // A positive imaginary part gets an explicit "+". A negative one carries its own "-"
            // from formatting, giving for example "1.5 -2i".
            return string.Format(nf, Imaginary >= 0 ? "{0:g4} +{1:g4}i" : "{0:g4} {1:g4}i", Real, Imaginary);
        }

        /// <summary>Determines whether the specified object is equal to the current Gray64ComplexFloatPixel instance.</summary>
        /// <param name="other">The object to compare with the current instance. Can be a Gray64ComplexFloatPixel or any other object.</param>
        /// <returns>true if the specified object is a Gray64ComplexFloatPixel with the same real and imaginary components as this
        /// instance; otherwise, false.</returns>
        public override bool Equals(object other)
        {
            return other is Gray64ComplexFloatPixel pixel
                && Real == pixel.Real
                && Imaginary == pixel.Imaginary;
        }

        /// <summary>
        /// Both parts are truncated before the XOR, so values with equal integer parts collide, as
        /// do the pairs (a, b) and (b, a).
        /// </summary>
        public override int GetHashCode() => (int)Real ^ (int)Imaginary;

        /// <summary>
        /// A struct returned from a method is copied, so this is a full clone.
        /// </summary>
        public IDeepCloneable DeepClone() => this;
    }
}

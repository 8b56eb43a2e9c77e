/*
 * Recovers flip signs, a rotation angle and a micron translation from a matrix that maps
 * bounds-relative pixels to stage coordinates, given the pixel size. Parameterize divides the
 * linear part by the scaling and checks that each column then has length near 1. It derives flips
 * and angle from that normalized matrix, and solves for the translation that reproduces the matrix
 * offset under the step order of RotateFlipScaleTranslateImplicitScale. Inconsistent input raises
 * ArithmeticException.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Metadata;

internal class RotateFlipScaleTranslateImplicitScaleParameterizer
{
    public RotateFlipScaleTranslateImplicitScaleParameterizer(double absoluteAngleTolerance = DefaultAbsoluteAngleTolerance,
                                                              double minimumRotationAngleRad = DefaultMinimumRotationAngleRad,
                                                              double relativeScalingTolerance = DefaultRelativeScalingTolerance)
    {
        this.AbsoluteAngleTolerance = absoluteAngleTolerance;
        this.MinimumRotationAngleRad = minimumRotationAngleRad;
        this.RelativeScalingTolerance = relativeScalingTolerance;
    }

    /// <summary>
    /// 2π/100 is about 0.0628 rad, or 3.6°: the largest allowed mismatch between the two angle
    /// estimates, also used as the threshold in CalculateFlips. Angles below 2π/10000, about
    /// 0.00063 rad, are snapped to zero.
    /// </summary>
    private const double DefaultAbsoluteAngleTolerance = 2 * Math.PI / 100;
    private const double DefaultMinimumRotationAngleRad = 2 * Math.PI / 10000;
    private const double DefaultRelativeScalingTolerance = 0.05;
    private const double FullCircle = 2 * Math.PI;

    [DefaultValue(DefaultAbsoluteAngleTolerance)]
    public double AbsoluteAngleTolerance { get; }

    [DefaultValue(DefaultMinimumRotationAngleRad)]
    public double MinimumRotationAngleRad { get; }
    public double RelativeScalingTolerance { get; }

    [return: NotNull]
    public RotateFlipScaleTranslateImplicitScale Parameterize(double scalingXMicron,
                                                              double scalingYMicron,
                                                              Size sizePixels,
                                                              Matrix fromRelativePixelCoordinatesToStageCoordinates)
    {
        Matrix m = fromRelativePixelCoordinatesToStageCoordinates;

        // WPF maps x' = x·M11 + y·M21 + OffsetX, y' = x·M12 + y·M22 + OffsetY, so this array is
        // the linear part in column-vector form, column 0 divided by X scaling and column 1 by Y
        // scaling. For rotation α with flips fx, fy it is {{cos α·fx, −sin α·fy}, {sin α·fx, cos
        // α·fy}}.
        double[,] rotflip = {
                                {
                                    m.M11 / scalingXMicron,
                                    m.M21 / scalingYMicron
                                },
                                {
                                    m.M12 / scalingXMicron,
                                    m.M22 / scalingYMicron
                                }
                            };

        CheckScaling(scalingXMicron, scalingYMicron, rotflip);

        CalculateFlips(rotflip, out double fx, out double fy);

        double alpha_rad = CalculateRotationAngleRad(rotflip, fx, fy);

        double a02 = m.OffsetX;
        double a12 = m.OffsetY;

        Vector scaledSize = Utils.Scale(scalingXMicron, scalingYMicron, sizePixels);
        Vector translation = CalculateTranslation(alpha_rad, scaledSize, fx, fy, a02, a12);

        var ret = new RotateFlipScaleTranslateImplicitScale(rotateAngleDegrees: Utils.ToDegrees(alpha_rad),
                                                            flipX: fx < 0,
                                                            flipY: fy < 0,
                                                            translateXMicron: translation.X,
                                                            translateYMicron: translation.Y);
        return ret;
    }

    /// <summary>
    /// Given the rotation matrix A and our method of creating the transformation
    /// (1) resize, (2) fx, (3) fy, (4) rotate, the translation must be calculated
    /// with the rotation angle alpha. Here, we formulate Ax and then rearrange 
    /// the equation for x.
    /// </summary>
    /// <param name="alpha_rad">The rotation angle.</param>
    /// <param name="scaledSize">The size of the image (pixel coordinates), as resized to scalingXy.</param>
    /// <param name="fx">The X-flip, either 1 or -1.</param>
    /// <param name="fy">The Y-flip, either 1 or -1.</param>
    /// <param name="a02">The x component of the translation vector.</param>
    /// <param name="a12">The y component of the translation vector.</param>
    /// <returns>The (x, y) translation vector.</returns>
    private static Vector CalculateTranslation(double alpha_rad,
                                               Vector scaledSize,
                                               double fx,
                                               double fy,
                                               double a02,
                                               double a12)
    {
        double sinAlpha = Math.Sin(alpha_rad);
        double cosAlpha = Math.Cos(alpha_rad);

        double xSize = scaledSize.X;
        double ySize = scaledSize.Y;

        double fxSize = fx * xSize;
        double fySize = fy * ySize;

        // Solves offset = t + c − R·F·c for t, with c half the scaled size. Example: α = 0, fx =
        // fy = −1 and scaled width 50 give x = a02 − 50, since flipping about the centre sends
        // pixel 0 to 50.
        double x = 0.5 * (cosAlpha * fxSize - xSize
                          - sinAlpha * fySize
                          + 2 * a02);
        double y = 0.5 * (sinAlpha * fxSize + cosAlpha * fySize - ySize
                          + 2 * a12);

        var translation = new Vector(x, y);
        return translation;
    }

    private void CalculateFlips(double[,] rotflip, out double fx, out double fy)
    {
        // rotflip = {{a, b}, {c, d}} = {{r11*fx, r21*fy}, {r12*fx, r22*fy}}

        double flips = rotflip[1, 0] * rotflip[0, 1];
        // Here c·b = −sin²α·fx·fy. When it is small (within about 14.5° of 0° or 180°), the
        // diagonal signs give the flips directly. A 180° rotation without flips thus comes out as
        // both flips with angle 0, which is the same matrix.
        if (Math.Abs(flips) < this.AbsoluteAngleTolerance)
        {
            fx = Math.Sign(rotflip[0, 0]);
            fy = Math.Sign(rotflip[1, 1]);
        }
        else
        {
            // Otherwise only fx·fy = −sign(c·b) is determined, since flipping both axes equals a
            // 180° rotation, so fy is fixed at 1. Example: 90° unflipped has c = 1, b = −1, so fx
            // = 1.
            fy = 1;
            fx = -Math.Sign(flips);
        }
    }

    private double CalculateRotationAngleRad(double[,] rotflip, double fx, double fy)
    {
        // Each column gives its own estimate of atan2(sin α, cos α) once its flip sign is divided
        // out.
        double alpha1_rad = Math.Atan2(rotflip[1, 0] / fx, rotflip[0, 0] / fx);
        double alpha2_rad = Math.Atan2(-rotflip[0, 1] / fy, rotflip[1, 1] / fy);

        CheckRotationAngle(alpha1_rad, alpha2_rad);

        // use mean angle to be more tolerant
        var alpha_rad = 0.5 * (alpha1_rad + alpha2_rad);

        if (Math.Abs(alpha_rad) < this.MinimumRotationAngleRad)
            alpha_rad = 0;

        return alpha_rad;
    }

    private void CheckRotationAngle(double alpha_rad_1, double alpha_rad_2)
    {
        double delta = Math.Abs(alpha_rad_1 - alpha_rad_2);
        // Reducing the difference modulo 2π and taking the shorter way round treats estimates on
        // either side of ±π as close. Example: 3.13 and −3.13 give an error of about 0.023 and
        // pass; 3.1 and −3.1 give about 0.083 and throw.
        double fractionOfFullCircle = delta % FullCircle;
        double error = Math.Min(fractionOfFullCircle, FullCircle - fractionOfFullCircle);
        if (error > this.AbsoluteAngleTolerance)
            throw new ArithmeticException(
                $"Extracted inconsistent rotation angles: {alpha_rad_1:F1},  {alpha_rad_2:F2}");
    }

    private void CheckScaling(double scalingXMicron, double scalingYMicron,
                              double[,] rotflip)
    {
        double a = rotflip[0, 0];
        double c = rotflip[1, 0];
        // A column length of 1 means that axis is scaled exactly by the given micron scaling.
        // Example: X scaling 0.5 with M11 = 0.6, M12 = 0 gives sx = 1.2, and the exception reports
        // a calculated 0.6.
        double sx = Math.Sqrt(a * a + c * c);
        CheckScaling(scalingXMicron, sx, "X");

        double b = rotflip[0, 1];
        double d = rotflip[1, 1];
        double sy = Math.Sqrt(b * b + d * d);
        CheckScaling(scalingYMicron, sy, "Y");
    }

    private void CheckScaling(double expected, double actualRelative, string dimension)
    {
        if (Math.Abs(actualRelative - 1) > this.RelativeScalingTolerance)
            throw new ArithmeticException(
                $"The transform matrix is not consistent with the specified scaling. Calculated {dimension}-scaling: {actualRelative * expected}, specified {dimension}-scaling: {expected}");
    }

    private static class Utils
    {
        public static Vector Scale(double scalingXMicron, double scalingYMicron, Size imageSize)
        {
            return new(scalingXMicron * imageSize.Width, scalingYMicron * imageSize.Height);
        }
        public static double ToDegrees(double angleRad)
        {
            return 180 * angleRad / Math.PI;
        }
    }
}

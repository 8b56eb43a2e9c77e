/*
 * Holds the restoration filter's radius and lambda, checks them, and builds a square convolution
 * kernel from them. The kernel is a Gaussian of variance 2·lambda², scaled so its grid sum is one.
 * A flat 1/count is then subtracted and the result is multiplied by a gain, so all entries sum to
 * zero.
 */
using System;
using System.Text;
using calnera.browser.filter;
using calnera.itkbridge.descriptors;
using calnera.itkbridge.core;
using System.Runtime.InteropServices;
namespace calnera.itkbridge.filters;

/// <summary>
/// Class RestorationFilter.
/// Implements the <see cref="calnera.itkbridge.core.AbstractImageFilter" />
/// </summary>
/// <seealso cref="calnera.itkbridge.core.AbstractImageFilter" />
internal partial class RestorationFilter : AbstractImageFilter
{
    /// <summary>
    /// Gets or sets the radius.
    /// </summary>
    /// <value>The radius.</value>
    public int Radius { get; set; }

    /// <summary>
    /// Gets or sets the lambda.
    /// </summary>
    /// <value>The lambda.</value>
    public double Lambda { get; set; }

    /// <summary>
    /// Creates the convolution kernel.
    /// </summary>
    /// <returns>ConvolutionKernel.</returns>
    public ConvolutionKernel CreateConvolutionKernel()
    {
        // Offsets run from -Radius to Radius, so radius 2 gives a 5 by 5 kernel.
        var kernelSize = ((Radius * 2) + 1);
        var kernel = new ConvolutionKernel(kernelSize, kernelSize);
        var sigma = Lambda * 2;
        // Despite its name, this is 2·lambda², and normalizationConstant below is 4·lambda². For
        // example, lambda 1 gives 2 and 4.
        var twoSigmaSquare = Lambda * sigma;
        var normalizationConstant = twoSigmaSquare * 2;
        double sum = 0;
        for (var i = -Radius; i <= Radius; i++)
        {
            sum = Math.Exp(-((i * i) / normalizationConstant)) + sum;
        }
        // The 2D Gaussian is separable, so squaring the 1D row sum gives the sum over the whole
        // grid. invSum then makes the Gaussian part of the kernel add up to one.
        sum = sum * sum;
        double sumWithoutCoreSum = 0;
        for (var i = -Radius; i <= Radius; i++)
        {
            sumWithoutCoreSum = Math.Exp(-((i * i) / twoSigmaSquare)) + sumWithoutCoreSum;
        }
        var invSum = 1 / sum;
        double count = (kernelSize * kernelSize);
        // The gain comes from a second, narrower 1D Gaussian sum that uses 2·lambda². For radius 1
        // and lambda 1, sum ≈ 6.5413 and the narrower sum ≈ 2.2131. The denominator is then ≈
        // 0.7487 − 0.7268 ≈ 0.0219, so the gain ≈ 45.6.
        var invSumNorm = 1 / ((invSum * sumWithoutCoreSum * sumWithoutCoreSum) - (sum / count));
        for (var u = -Radius; u <= Radius; u++)
        {
            for (var v = -Radius; v <= Radius; v++)
            {
                var tmp = ((v * v) + (u * u));
                var invCount = 1 / count;
                // Offsets -Radius..Radius map to indexes 0..2·Radius. The value depends only on
                // u²+v², so swapping the two index arguments changes nothing. With radius 1 and
                // lambda 1, the centre is ≈ (0.1529 − 0.1111)·45.6 ≈ 1.91 and each corner ≈ −0.84.
                kernel.SetValue((Radius + v), (Radius + u), ((Math.Exp(-(tmp / normalizationConstant)) * invSum) - invCount) * invSumNorm);
            }
        }
        kernel.Normalize = false;
        GC.KeepAlive(this);
        return kernel;
    }

    /// <inheritdoc />
    [return:MarshalAs(UnmanagedType.U1)]
    public override bool validateParameters(StringBuilder errors)
    {
        var valid = true;
        // Radius 0 fails this check and radius 100 passes it. Each failed check appends its own
        // message, so one call can report both errors, and the result is false if either fails.
        if ((Radius <= 0) || (Radius > 100))
        {
            valid = false;
            errors.Append(ResourceStrings.GetString("RestorationFilter_Radius_Error"));
        }
        if ((Lambda <= 0) || (Lambda > 100))
        {
            valid = false;
            errors.Append(ResourceStrings.GetString("RestorationFilter_Lambda_Error"));
        }
        GC.KeepAlive(this);
        return valid;
    }
}

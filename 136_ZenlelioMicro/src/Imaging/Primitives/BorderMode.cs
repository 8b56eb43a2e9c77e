namespace Zenlelio.Micro.Imaging.Primitives;

/// <summary>
/// Border handling type used at preprocessing.
/// </summary>
public enum BorderMode
{
    /// <summary>
    /// Constant extrapolation (border values = zero).
    /// </summary>
    None,

    /// <summary>
    /// Reflect extrapolation (border values = from the mirrored image).
    /// </summary>
    Reflect,

    /// <summary>
    /// Replicate extrapolation (border values = repeating edge values).
    /// </summary>
    Repeat,

    /// <summary>
    /// Continue extrapolation (same as Repeate but with steepnes of edge values)
    /// </summary>
    Continue,

    /// <summary>
    /// No extrapolation (take valid data only).
    /// </summary>
    ValidData,

    /// <summary>
    /// Periodic extrapolation (Fourier BordeMode only)
    /// </summary>
    Periodic,

    /// <summary>
    /// Extraxpolation set to mean of gray value image (Fourier BordeMode only)
    /// </summary>
    GrayMean,

    /// <summary>
    /// Border completely filled with zeros (Fourier BordeMode only)
    /// </summary>
    Zero,

    /// <summary>
    /// Linear trend (Fourier BordeMode only)
    /// </summary>
    GrayMax,

    /// <summary>
    /// Complete image will be pushed into frequency domain, extrapolation zero, no window function (Fourier BordeMode only)
    /// </summary>
    CosineZero,

    /// <summary>
    /// Complete image will be pushed into frequency domain and removed mean after transformation, extrapolation zero, no window function (Fourier BordeMode only)
    /// </summary>
    CosineMean,

    /// <summary>
    /// Constant extrapolation (another name of <see cref="None"/>).
    /// </summary>
    Constant = None,

    /// <summary>
    /// No border mode given.
    /// </summary>
    Undefined = -1
}

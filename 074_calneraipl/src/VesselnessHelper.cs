namespace calnera.ipl;

/// <summary>Contains vesselness-related methods.</summary>
public static class VesselnessHelper
{
    /// <summary>Automatically estimates γ based on σ in 2d.</summary>
    /// <param name="sigma">The σ to estimate γ for.</param>
    /// <param name="user_c">The user-adjustable constant to scale γ.</param>
    /// <returns>The estimated γ.</returns>
    public static double EstimateGamma2D(double sigma, double user_c)
    {
        // γ falls off as a power of σ; doubling σ multiplies γ by 2^-2.16471118, about 0.22.
        return user_c * Math.Pow(sigma, -2.16471118);
    }

    /// <summary>Automatically estimates γ based on σ in 3d.</summary>
    /// <param name="sigma">The σ to estimate γ for.</param>
    /// <param name="user_c">The user-adjustable constant to scale γ.</param>
    /// <returns>The estimated γ.</returns>
    public static double EstimateGamma3D(double sigma, double user_c)
    {
        // The 3D exponent is steeper than the 2D one; doubling σ scales γ by about 0.186.
        return user_c * Math.Pow(sigma, -2.42726878);
    }

    /// <summary>Automatically estimates γ based on σ.</summary>
    /// <param name="sigma">The σ to estimate γ for.</param>
    /// <param name="user_c">The user-adjustable constant to scale γ.</param>
    /// <param name="planeWise">Whether the filtering was performed plane-wisely.</param>
    /// <returns>The estimated γ.</returns>
    public static double EstimateGamma(double sigma, double user_c, bool planeWise)
    {
        if (!planeWise)
            return EstimateGamma3D(sigma, user_c);
        return EstimateGamma2D(sigma, user_c);
    }

    /// <summary>Calculates the user-correct γ from previously estimated γ in 2d.</summary>
    /// <param name="sigma">The σ to calculate γ for.</param>
    /// <param name="gamma">The γ already bias by σ (normally the output of <see cref="EstimateGamma2D"/>).</param>
    /// <returns>The γ with the bias of σ removed.</returns>
    public static double GetUserGamma2D(double sigma, double gamma)
    {
        // This inverts EstimateGamma2D, so GetUserGamma2D(s, EstimateGamma2D(s, c)) returns c up
        // to rounding.
        return gamma / Math.Pow(sigma, -2.16471118);
    }

    /// <summary>Calculates the user-correct γ from previously estimated γ in 3d.</summary>
    /// <param name="sigma">The σ to calculate γ for.</param>
    /// <param name="gamma">The γ already bias by σ (normally the output of <see cref="EstimateGamma3D"/>).</param>
    /// <returns>The γ with the bias of σ removed.</returns>
    public static double GetUserGamma3D(double sigma, double gamma)
    {
        // This inverts EstimateGamma3D and must use the same exponent.
        return gamma / Math.Pow(sigma, -2.42726878);
    }

    /// <summary>Calculates the user-correct γ from previously estimated γ.</summary>
    /// <param name="sigma">The σ to calculate γ for.</param>
    /// <param name="gamma">The γ already bias by σ (normally the output of <see cref="EstimateGamma2D"/>).</param>
    /// <param name="planeWise">Whether the filtering was performed plane-wisely.</param>
    /// <returns>The γ with the bias of σ removed.</returns>
    public static double GetUserGamma(double sigma, double gamma, bool planeWise)
    {
        if (!planeWise)
            return GetUserGamma3D(sigma, gamma);
        return GetUserGamma2D(sigma, gamma);
    }

    /// <summary>Estimates a set of scale-dependent user-adjustable constants.</summary>
    /// <param name="userGamma">The user-provided γ that is scale-invariant.</param>
    /// <param name="sigmas">The set of σ to calculate γ for.</param>
    /// <param name="pixelSize">The pixel size.</param>
    /// <param name="planeWise">Whether the filtering was performed plane-wisely.</param>
    /// <returns>The estimated γ for each σ.</returns>
    public static double[] EstimateGammas(double userGamma, double[] sigmas, PixelSize pixelSize, bool planeWise)
    {
        // Physical σ values are converted to pixels using the smallest spacing; for example σ 1.0
        // at a minimum spacing of 0.5 becomes 2 px. A null pixel size leaves σ unchanged.
        var toPixelSpace = pixelSize != null ? (1.0 / pixelSize.MinElement) : 1.0;
        return sigmas.Select(x => EstimateGamma(x * toPixelSpace, userGamma, planeWise)).ToArray();
    }
}

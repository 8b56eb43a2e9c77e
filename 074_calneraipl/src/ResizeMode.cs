namespace calnera.ipl;

/// <summary>Specifies the resize mode when resizing an image.</summary>
public enum ResizeMode
{
    /// <summary>Nearest neighbor resize box filtering.</summary>
    Box = 0,

    /// <summary>Weighted linear resize.</summary>
    Linear,

    /// <summary>Weighted gaussian resize.</summary>
    Gaussian,

    /// <summary>Weighted cubic resize.</summary>
    Mitchell,
}

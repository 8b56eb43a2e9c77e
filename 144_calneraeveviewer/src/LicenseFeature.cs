namespace imagecore.license
{
    /// <summary>
    /// The licence features the 4D viewer checks with <see cref="LicenseHelper"/>: volume rendering, and the
    /// surface and extra tools of Vision4D Pro.
    /// </summary>
    internal enum LicenseFeature
    {
        VolumeRendering = 1,
        Vision4dPro = 2
    }
}

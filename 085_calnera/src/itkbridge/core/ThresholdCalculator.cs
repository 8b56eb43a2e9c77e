namespace calnera.itkbridge.core
{
    /// <summary>The histogram method an automatic threshold is calculated with.</summary>
    public enum ThresholdCalculator
    {
        Huang,
        Li,
        Otsu,
        Triangle,
        Yen
    }
}

/*
 * Tone mapping choices; Enhance is an alias equal to EnhanceLocalContrast (2).
 */
namespace Zenlelio.Micro.Imaging.View {
    public enum ToneMappingMode
    {
        None,
        HistogramEqualize,
        EnhanceLocalContrast,
        Enhance = EnhanceLocalContrast
    }
}

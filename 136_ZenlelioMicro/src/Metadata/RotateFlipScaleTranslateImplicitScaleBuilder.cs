/*
 * Collects rotate, flip and translate values from XML storage and builds a
 * RotateFlipScaleTranslateImplicitScale from them; values never loaded stay 0 and false.
 */
using System;

namespace Zenlelio.Micro.Metadata;

internal class RotateFlipScaleTranslateImplicitScaleBuilder : IBuilder<RotateFlipScaleTranslateImplicitScale>
{
    private bool FlipX { get; set; }
    private bool FlipY { get; set; }

    private double RotateAngleDegrees { get; set; }
    private double TranslateXMicron { get; set; }
    private double TranslateYMicron { get; set; }

    public RotateFlipScaleTranslateImplicitScale Build()
    {
        return new RotateFlipScaleTranslateImplicitScale(this.RotateAngleDegrees,
                                                         this.FlipX,
                                                         this.FlipY,
                                                         this.TranslateXMicron,
                                                         this.TranslateYMicron);
    }

    /// <summary>
    /// Each read passes the current value as its default, so a missing element or attribute keeps
    /// what an earlier call or the initial default set. Repeated calls therefore merge, and a later
    /// storage overrides only the fields it contains. Storage with any other name changes nothing.
    /// </summary>
    public void LoadFromXml(IXStorage storage)
    {
        if (storage == null)
            throw new ArgumentNullException(nameof(storage));

        if (storage.Name != RotateFlipScaleTranslateImplicitScale.XmlElementName)
            return; // empty transform, use default values

        RotateAngleDegrees = storage.GetElementValue("Rotate", RotateAngleDegrees);
        if (storage.GetElement("Flip") is { } flipStorage)
        {
            FlipX = flipStorage.GetAttributeValue("X", FlipX);
            FlipY = flipStorage.GetAttributeValue("Y", FlipY);
        }

        if (storage.GetElement("Translate") is { } translateStorage)
        {
            TranslateXMicron = translateStorage.GetAttributeValue("X", TranslateXMicron);
            TranslateYMicron = translateStorage.GetAttributeValue("Y", TranslateYMicron);
        }
    }
}

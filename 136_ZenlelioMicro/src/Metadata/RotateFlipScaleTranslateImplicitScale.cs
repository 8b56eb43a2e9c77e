/*
 * Describes a pixel-to-stage mapping by a rotation angle, optional X and Y flips and a translation
 * in microns; the pixel size is supplied only when a transform is requested. GetTransform
 * multiplies the steps from GetSteps, in order, into one frozen matrix. SaveToXml writes the three
 * parameters under the element and attribute names that
 * RotateFlipScaleTranslateImplicitScaleBuilder reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;

using Zenlelio.Micro.SharedPatterns.Collections;

namespace Zenlelio.Micro.Metadata;

internal sealed class RotateFlipScaleTranslateImplicitScale : IPixelToStageTransform, IXWritable
{
    public RotateFlipScaleTranslateImplicitScale(double rotateAngleDegrees       = 0.0,
                                                 bool   flipX                    = false,
                                                 bool   flipY                    = false,
                                                 double translateXMicron         = 0.0,
                                                 double translateYMicron         = 0.0)
    {
        this.RotateAngleDegrees = rotateAngleDegrees;
        this.FlipX              = flipX;
        this.FlipY              = flipY;
        this.TranslateXMicron   = translateXMicron;
        this.TranslateYMicron   = translateYMicron;
    }

    public bool FlipX { get; }
    public bool FlipY { get; }

    public double RotateAngleDegrees { get; }
    public double TranslateXMicron { get; }
    public double TranslateYMicron { get; }

    /// <summary>
    /// Example: bounds (10, 20, 100, 50), scaling 0.5, no rotation or flip and translation (1000,
    /// 2000). Pixel (10, 20) becomes (0, 0) and stays there through scaling, then goes to (-25,
    /// -12.5) and back, and ends at stage (1000, 2000).
    /// </summary>
    public Transform GetTransform(Rect boundsXy, double scalingXMicron, double scalingYMicron)
    {
        IEnumerable<Transform> steps = GetSteps(boundsXy, scalingXMicron, scalingYMicron);

        var transformGroup = new TransformGroup();
        transformGroup.Children.AddRange(steps);

        // A TransformGroup applies its children in list order, so this matrix is the product of
        // the steps in the order GetSteps yields them.
        Matrix m = transformGroup.Value; // calculate matrix of complete transform

        var transform = new MatrixTransform(m);
        // Freezing makes the returned transform unmodifiable and usable from threads other than
        // the creating one.
        transform.Freeze();

        return transform;
    }
    internal const string XmlElementName = "RotateFlipScaleTranslateImplicitScale";

    public XName GetXmlElementName()
    {
        return XmlElementName;
    }

    public void SaveToXml([DisallowNull] IXStorage storage)
    {
        if (storage == null)
            throw new ArgumentNullException(nameof(storage));

        double angleDegrees = this.RotateAngleDegrees;
        storage.SetElementValue("Rotate", angleDegrees);

        // The builder reads these attributes with bool defaults, and it reads Translate's
        // attributes with double defaults.
        IXStorage flipStorage = storage.OpenElement("Flip");
        flipStorage.SetAttributeValue("X", this.FlipX ? "true" : "false");
        flipStorage.SetAttributeValue("Y", this.FlipY ? "true" : "false");

        IXStorage translateStorage = storage.OpenElement("Translate");
        translateStorage.SetAttributeValue("X", this.TranslateXMicron);
        translateStorage.SetAttributeValue("Y", this.TranslateYMicron);
    }

    /// <summary>
    /// Flip and rotation act about the image centre in micron units: the centre is moved to the
    /// origin, transformed, and moved back by the same offset. So a flip or rotation alone keeps
    /// the centre in place until the final translation is added.
    /// </summary>
    private IEnumerable<Transform> GetSteps(Rect boundsXy, double scalingXMicron, double scalingYMicron)
    {
        // Subtracting the bounds origin makes the input local to the bounds; the parameterizer's
        // relative matrix corresponds to the steps after this one.
        var moveRatioInPixel = new TranslateTransform(-boundsXy.X, -boundsXy.Y);
        yield return moveRatioInPixel;

        var scaleToMicron = new ScaleTransform(scalingXMicron, scalingYMicron);
        yield return scaleToMicron;

        // move the center of the ratio to [0/0]
        var moveCenterTo0 = new TranslateTransform(-0.5 * boundsXy.Width * scalingXMicron,
                                                   -0.5 * boundsXy.Height * scalingYMicron);
        yield return moveCenterTo0;

        // flip
        var flip = new ScaleTransform(this.FlipX ? -1 : 1,
                                      this.FlipY ? -1 : 1);
        yield return flip;

        // rotate
        var rotate = new RotateTransform(this.RotateAngleDegrees);
        yield return rotate;

        // move the center back
        var moveCenterBack = new TranslateTransform(-moveCenterTo0.X,
                                                    -moveCenterTo0.Y);
        yield return moveCenterBack;

        // move ratio to position of center of image from [0/0] in micrometer
        var moveToPositionOfTheCenterOfImage
            = new TranslateTransform(this.TranslateXMicron,
                                     this.TranslateYMicron);
        yield return moveToPositionOfTheCenterOfImage;
    }
}

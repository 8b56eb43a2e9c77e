using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics;

/// <summary>
/// A handle drawn as a bitmap instead of a geometry; hit testing and bounds use the image frame
/// rather than a shape.
/// </summary>
public class ImageHandle : Handle
{
  #region Constructors

  /// <summary>
  /// Initializes a new instance of the <see cref="ImageHandle"/> class.
  /// </summary>
  /// <param name="owner">The handle's owner.</param>
  /// <param name="context">The handle content.</param>
  /// <param name="image">The image source.</param>
  /// <param name="imageFrame">The actual frame occupied by the image</param>
  /// <param name="cursor">The handle's cursor.</param>
  public ImageHandle(GraphicElement owner, object context, ImageSource image, Rect imageFrame, Cursor cursor)
    : base(owner, context, (Geometry)null, cursor)
  {
    this.image = image;
    frame = imageFrame;
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="ImageHandle"/> class.
  /// </summary>
  /// <param name="copy">The copy.</param>
  protected ImageHandle(ImageHandle copy)
    : base(copy)
  {
    image = copy.image;
    frame = copy.frame;
    // The transformed frame is copied too, since TransformChanged may not run again on the copy.
    transformedFrame = copy.transformedFrame;
  }

  #endregion

  #region Public Properties

  /// <summary>
  /// Gets the handle image.
  /// </summary>
  /// <value>The handle image.</value>
  public ImageSource Image
  {
    get
    {
      return image;
    }
  }

  /// <summary>
  /// Gets the handle bounds (in the coordinate system).
  /// </summary>
  /// <value>The bounds.</value>
  public override Rect Bounds
  {
    get
    {
      // With no transform or the identity, the untransformed frame is used because
      // transformedFrame is only computed for a non-identity transform.
      if (Transform == null || Transform == Transform.Identity)
        return frame;
      return transformedFrame;
    }
  }

  #endregion

  #region Public Methods

  /// <summary>
  /// Clones this handle.  Derived classes must override this method and
  /// create the right type of object.
  /// </summary>
  /// <returns>
  /// A copy of this instance.
  /// </returns>
  public override object Clone()
  {
    return new ImageHandle(this);
  }

  /// <summary>
  /// Determines whether the specified point hits the fill area of this Handle.
  /// </summary>
  /// <param name="hitPoint">The hit point.</param>
  /// <returns>
  /// <c>true</c> if the specified point is contained (inside the Bounds of the handle); otherwise, <c>false</c>.
  /// </returns>
  public override bool FillContains(Point hitPoint)
  {
    return Bounds.Contains(hitPoint);
  }

  /// <summary>
  /// Determines whether this Handle intersects with the specified rectangle.
  /// </summary>
  /// <param name="rect">The rectangle.</param>
  /// <returns>
  /// <c>true</c> if there is an intersection; otherwise, <c>false</c>.
  /// </returns>
  public override bool IntersectsWith(RotatedRect rect)
  {
    return rect.IntersectsWith(Bounds);
  }

  /// <summary>
  /// Freezes this instance.
  /// </summary>
  public override void Freeze()
  {
    if (Image != null)
      Image.Freeze();
  }

  /// <summary>
  /// Renders the specified Handle into the specified DrawingContext.
  /// </summary>
  /// <param name="drawingContext">The drawing context.</param>
  /// <param name="brush">The brush used to fill shapes.</param>
  /// <param name="pen">The pen used to stroke shapes.</param>
  public override void Render(DrawingContext drawingContext, Brush brush, Pen pen)
  {
    if (image != null)
    {
      if (Transform != null)
        drawingContext.PushTransform(Transform);

      // The image is drawn into the untransformed frame; the pushed transform maps it, so drawing
      // into transformedFrame would apply the transform twice.
      drawingContext.DrawImage(Image, frame);

      if (Transform != null)
        drawingContext.Pop();
    }
  }

  #endregion

  #region Protected Methods

  /// <summary>
  /// Called when the transform property changes.
  /// </summary>
  /// <param name="transform">The transform.</param>
  protected override void TransformChanged(Transform transform)
  {
    // Only the frame's centre is moved, so Bounds keeps the original width and height even under
    // rotation or scaling. For example, a 10 by 4 frame centred at (5,2) under a translation of
    // (3,0) gives a 10 by 4 frame centred at (8,2).
    if (transform != null && transform != Transform.Identity)
    {
      var center = new Point(frame.X + frame.Width * 0.5, frame.Y + frame.Height * 0.5);
      center = Transform.Transform(center);
      transformedFrame = new Rect(center.X - frame.Width * 0.5,
                                  center.Y - frame.Height * 0.5,
                                  frame.Width,
                                  frame.Height);
    }
  }

  #endregion

  #region Private Fields

  private ImageSource image;
  private Rect frame;
  private Rect transformedFrame;

  #endregion
}

using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Graphics;

/// <summary>
/// Context views are rendered.
/// </summary>
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
public class RenderContext
{
  /// <summary>
  /// Key in CustomDataPropertyBag under which the render target size is stored.
  /// </summary>
  public const string CustomDataPropertyBagKeyRenderTargetSize = "RendertargetSize";

  #region Public Properties
  /// <summary>
  /// Gets or sets the scale.
  /// </summary>
  /// <value>The scale.</value>
  public double Scale
  {
    get { return scale; }
    set { scale = value; }
  }

  /// <summary>
  /// Gets or sets the rotation.
  /// </summary>
  /// <value>The rotation.</value>
  public double ViewerRotation
  {
    get { return rotation; }
    set { rotation = value; }
  }

  /// <summary>
  /// Gets or sets the viewport.
  /// </summary>
  /// <value>The viewport.</value>
  public Rect Viewport
  {
    get { return viewport; }
    set { viewport = value; }
  }

  /// <summary>
  /// Gets or sets the extent of the viewer.
  /// </summary>
  /// <value>The extent.</value>
  public Size ContainerExtent
  {
    get { return containerExtent; }
    set { containerExtent = value; }
  }

  /// <summary>
  /// Gets or sets the picture alignment.
  /// </summary>
  /// <value>The alignment.</value>
  public PictureAlignment PictureAlignment
  {
    get { return pictureAlignment; }
    set { pictureAlignment = value; }
  }

  /// <summary>
  /// Gets or sets a value indicating whether [disable full size rendering] (for printing)..
  /// </summary>
  /// <value>
  ///   <c>true</c> if [disable full size rendering]; otherwise, <c>false</c>.
  /// </value>
  public bool DisableFullSizeRendering
  {
    get { return disableFullSizeRendering; }
    set { disableFullSizeRendering = value; }
  }

  /// <summary>
  /// Gets or sets the minimum stroke thickness.
  /// </summary>
  /// <value>
  /// The minimum stroke thickness.
  /// </value>
  public double MinStrokeThickness
  {
    get { return minStrokeThickness; }
    set { minStrokeThickness = value; }
  }

  /// <summary>
  /// Gets or sets a value indicating whether [force viewport rendering].
  /// </summary>
  /// <value>
  /// <c>true</c> if [force viewport rendering]; otherwise, <c>false</c>.
  /// </value>
  public bool ForceViewportRendering
  {
    get { return forceViewportRendering; }
    set { forceViewportRendering = value; }
  }

  public bool IsSelected
  {
    get { return isSelected; }
    set { isSelected = value; }
  }

  /// <summary>
  /// The owner (normally a viewmodel) of the graphic 
  /// element which is actually rendered.
  /// </summary>
  public object OwnerViewModel { get; set; }

  /// <summary>
  /// Dpi scale of the rendering target.
  /// </summary>
  public DpiScale? DpiScale
  {
    get { return dpiScale; }
    set { dpiScale = value; }
  }

  /// <summary>
  /// Falls back to 1 when no DPI scale is known, so callers can always multiply by this value.
  /// </summary>
  public double PixelsPerDip
  {
    get
    {
      if (!DpiScale.HasValue)
        return 1;
      return DpiScale.Value.PixelsPerDip;
    }
  }

  public IReadOnlyDictionary<string, object> CustomDataPropertyBag { get; set; }
  #endregion

  /// <summary>
  /// A null visual clears the DPI scale, so PixelsPerDip falls back to 1.
  /// </summary>
  public void SetDpiScale(Visual visual)
  {
    if (visual != null)
      DpiScale = VisualTreeHelper.GetDpi(visual);
    else
      DpiScale = null;
  }

  #region Constructors

  public RenderContext()
  {
  }

  public RenderContext(Visual visual)
  {
    SetDpiScale(visual);
  }

  #endregion

  #region Private Fields

  /// <summary>
  /// Scale starts at 1, and viewport and extent start empty, so an unset context does no scaling
  /// and has no area.
  /// </summary>
  private double scale = 1.0;
  private double rotation;
  private Rect viewport = Rect.Empty;
  private Size containerExtent = Size.Empty;
  private double minStrokeThickness;
  private PictureAlignment pictureAlignment;
  private bool disableFullSizeRendering;
  private bool forceViewportRendering;
  private bool isSelected;
  private DpiScale? dpiScale;

  #endregion
}

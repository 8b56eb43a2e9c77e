using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Graphics;

/// <summary>
/// A control that encapsulates redrawing a package of graphic elements
/// that share the same render transform.
/// </summary>
[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
public class RenderPanel : Control
{
  #region Public Fields

  public static readonly DependencyProperty ModificationIdProperty =
    DependencyProperty.Register("ModificationId", typeof(int), typeof(RenderPanel),
    new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

  /// <summary>
  /// Private counter with AffectsRender. Incrementing it in Invalidate forces OnRender without
  /// touching the public ModificationId.
  /// </summary>
  static readonly DependencyProperty InternalModificationIdProperty =
    DependencyProperty.Register("InternalModificationId", typeof(int), typeof(RenderPanel),
    new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

  #endregion

  #region Constructors

  /// <summary>
  /// Initializes a new instance of the <see cref="RenderPanel" /> class.
  /// </summary>
  public RenderPanel()
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="RenderPanel"/> class.
  /// </summary>
  /// <param name="owner">The owner of this render panel.</param>
  public RenderPanel(WeakReference owner)
  {
    // The owner is held weakly, so the panel does not keep its owner alive. Once the owner is
    // collected, rendering does nothing.
    this.owner = owner;
  }

  #endregion

  #region Public Properties

  /// <summary>
  /// Gets or sets the modification id.
  /// </summary>
  /// <value>The modification id.</value>
  public int ModificationId
  {
    get
    {
      return (int)GetValue(ModificationIdProperty);
    }
    set
    {
      SetValue(ModificationIdProperty, value);
    }
  }
  #endregion


  #region Public Methods

  /// <summary>
  /// Invalidates this instance.
  /// </summary>
  public void Invalidate()
  {
    SetValue(InternalModificationIdProperty, (int)GetValue(InternalModificationIdProperty) + 1);
    Visibility = Visibility.Visible; // this call effectively ensures a redraw.
  }

  /// <summary>
  /// Sets the owner.
  /// </summary>
  /// <param name="owner">The owner.</param>
  public void SetOwner(WeakReference owner)
  {
    this.owner = owner;
  }

  #endregion

  #region Protected Methods

  /// <summary>
  /// Drawing is handed to the owner when it is still alive and implements IVisualizeGraphicElement.
  /// A new RenderContext is built for each render so that it picks up this panel's DPI.
  /// </summary>
  protected override void OnRender(DrawingContext drawingContext)
  {
    base.OnRender(drawingContext);

    if (owner != null)
    {
      var viz = owner.Target as IVisualizeGraphicElement;
      if (viz != null)
        viz.Render(drawingContext, new RenderContext(this));
    }
  }

  #endregion

  #region Private Fields

  private WeakReference owner;

  #endregion
}

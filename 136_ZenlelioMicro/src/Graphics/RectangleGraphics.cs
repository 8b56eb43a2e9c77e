using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenlelio.Micro.Graphics
{
  using Zenlelio.Micro.Reflection;
  using Zenlelio.Micro.Utilities;

  #region RectangleGraphics

  /// <summary>
  /// Represents a rectangle graphic element on the screen.
  /// </summary>
  /// <remarks>
  /// A ground implementation for most rectangular-shaped graphic objects. If you are implementing your own rectangular-shaped graphic object, you are encouraged to subclass from this class and override the methods you need to get the job done.
  /// </remarks>
  [GraphicElement( "RectangleGraphics", "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayRectangle", FeatureGroup.Region2d, FeatureGroup.Image )]
  public class RectangleGraphics : GraphicElement
  {
    internal const string IconNameString = "OverlayRectangle";

    [LocalizationKeyConstant( GroupKey = "GraphicElement" )]
    const string TheCategory = "RectangleGraphics";

    double left;
    double top;
    double width;
    double height;

    /// <summary>
    /// Initializes a new instance of the RectangleGraphics class.
    /// </summary>
    public RectangleGraphics() : this( TheCategory )
    {
    }

    /// <summary>
    /// Initializes a new instance of the RectangleGraphics class with the specified category.
    /// </summary>
    protected RectangleGraphics( String category ) : base( category )
    {
      this.SetMetadata( new GraphicElementMetadata( GraphicElementMetadata.GraphicElementFeatures.HasLines | GraphicElementMetadata.GraphicElementFeatures.HasFill | GraphicElementMetadata.GraphicElementFeatures.HasText | GraphicElementMetadata.GraphicElementFeatures.HasAnnotation ) );
    }

    /// <summary>
    /// Gets or sets the left boundary of the element.
    /// </summary>
    public double Left
    {
      get
      {
        return this.left;
      }

      set
      {
        if ( this.left != value )
        {
          this.left = value;
          this.OnPropertyChanged( "Geometry" );
          this.OnVisualPropertyChanged( "Left" );
        }
      }
    }

    /// <summary>
    /// Gets or sets the top boundary of the element.
    /// </summary>
    public double Top
    {
      get
      {
        return this.top;
      }

      set
      {
        if ( this.top != value )
        {
          this.top = value;
          this.OnPropertyChanged( "Geometry" );
          this.OnVisualPropertyChanged( "Top" );
        }
      }
    }

    /// <summary>
    /// Gets or sets the width of the element.
    /// </summary>
    public double Width
    {
      get
      {
        return this.width;
      }

      set
      {
        // A negative width is silently ignored, not rejected, and the same holds for Height.
        if ( value >= 0 && this.width != value )
        {
          this.width = value;
          this.OnPropertyChanged( "Geometry" );
          this.OnVisualPropertyChanged( "Width" );
        }
      }
    }

    /// <summary>
    /// Gets or sets the height of the element.
    /// </summary>
    public double Height
    {
      get
      {
        return this.height;
      }

      set
      {
        if ( value >= 0 && this.height != value )
        {
          this.height = value;
          this.OnPropertyChanged( "Geometry" );
          this.OnVisualPropertyChanged( "Height" );
        }
      }
    }

    /// <summary>
    /// Gets whether analysis mode can be enabled in this graphic.
    /// </summary>
    public override bool CanEnableAnalysis
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Returns true since a rectangular area can be animated.
    /// </summary>
    public override bool SupportsAnimation()
    {
      return true;
    }

    /// <summary>
    /// Sets the rectangle according to the given left, top, width, and height parameters.
    /// </summary>
    public virtual void SetRectangle( double left, double top, double width, double height )
    {
      bool changed = false;

      // Each value is only taken over if it differs
      // from the current one by more than epsilon
      if ( ( Math.Abs( this.left - left ) ) > double.Epsilon )
      {
        this.left = left;
        changed = true;
        this.OnPropertyChanged( "Left" );
      }

      if ( Math.Abs( this.top - top ) > double.Epsilon )
      {
        this.top = top;
        changed = true;
        this.OnPropertyChanged( "Top" );
      }

      // A negative width or height is skipped here while the other values are still applied.
      if ( width >= 0 && Math.Abs( this.width - width ) > double.Epsilon )
      {
        this.width = width;
        changed = true;
        this.OnPropertyChanged( "Width" );
      }

      if ( height >= 0 && Math.Abs( this.height - height ) > double.Epsilon )
      {
        this.height = height;
        changed = true;
        this.OnPropertyChanged( "Height" );
      }

      // Only redraw if at least one parameter changed
      if ( changed )
      {
        this.OnVisualPropertyChanged( "Geometry" );
      }

    }

    public override void ScaleImageTransform( double scale )
    {
      base.ScaleImageTransform( scale );

      // Each setter raises its own notifications, so one scale call can raise up to four geometry
      // changes.
      this.Left *= scale;
      this.Top *= scale;
      this.Width *= scale;
      this.Height *= scale;
    }

    /// <summary>
    /// Gets a collection of parameter description for this graphics.
    /// </summary>
    public override IEnumerable<ParameterDescription> GetParameterDescriptions( string context )
    {
      List<ParameterDescription> paramDescs = new List<ParameterDescription>();

      string groupId = ClassId.ToString();
      string title = string.Format( "{0} {1} {2}", context, Name, ClassId );

      ParameterDescriptionItems items = new ParameterDescriptionItems( title );

      items.Add( new ParameterDescriptionItem( "Left", Left ) );
      items.Add( new ParameterDescriptionItem( "Top", Top ) );
      items.Add( new ParameterDescriptionItem( "Width", Width ) );
      items.Add( new ParameterDescriptionItem( "Height", Height ) );
      items.Add( new ParameterDescriptionItem( "Angle", Rotation ) );

      GraphicElement.AddParameter( paramDescs, groupId, title, items );

      return paramDescs;
    }

    #region Save & Load

    protected override void LoadFromXmlCore( IXStorage st )
    {
      IXStorage geometryStorage = st.GetElement( "Geometry" );

      if ( geometryStorage != null )
      {
        this.Left = geometryStorage.GetElementValue( "Left", this.Left );
        this.Top = geometryStorage.GetElementValue( "Top", this.Top );
        this.Width = geometryStorage.GetElementValue( "Width", this.Width );
        this.Height = geometryStorage.GetElementValue( "Height", this.Height );
      }
    }

    protected override void SaveToXmlCore( IXStorage st )
    {
      IXStorage geometryStorage = st.OpenElement( "Geometry" );

      if ( geometryStorage != null )
      {
        // Rounding to ten decimals keeps the saved values stable across a save and load cycle
        // despite floating-point noise.
        geometryStorage.AddElementValue( "Left", Math.Round( this.Left, 10 ) );
        geometryStorage.AddElementValue( "Top", Math.Round( this.Top, 10 ) );
        geometryStorage.AddElementValue( "Width", Math.Round( this.Width, 10 ) );
        geometryStorage.AddElementValue( "Height", Math.Round( this.Height, 10 ) );
      }
    }

    #endregion

    #region GraphicElement virtual implementation

    /// <summary>
    /// Transform the geometry using the given transform.
    /// </summary>
    protected override void TransformCore( Transform transform )
    {
      if ( transform == null )
      {
        return;
      }

      if ( transform is ScaleTransform )
      {
        Point ptPos = transform.Transform( new Point( this.Left, this.Top ) );
        Point ptSize = transform.Transform( new Point( this.Left + this.Width, this.Top + this.Height ) );

        // A scale with a negative factor can mirror the corners, so the smaller coordinate becomes
        // the new Left or Top and the size is taken as an absolute value.
        this.SetRectangle( ( ptPos.X < ptSize.X ) ? ptPos.X : ptSize.X, ( ptPos.Y < ptSize.Y ) ? ptPos.Y : ptSize.Y,
          Math.Abs( ptSize.X - ptPos.X ), Math.Abs( ptSize.Y - ptPos.Y ) );
      }
      else if ( transform is RotateTransform )
      {
        // Only the center moves under the rotation; the size stays and the angle is added to
        // Rotation, so the rectangle itself stays axis-aligned.
        Point ptPos = transform.Transform( new Point( this.CenterX, this.CenterY ) );
        this.SetRectangle( ptPos.X - Width / 2, ptPos.Y - Height / 2, Width, Height );
        Rotation += ( transform as RotateTransform ).Angle;
      }
      else
      {
        // Access the top-left position as a vector.
        Point ptPos = transform.Transform( new Point( this.Left, this.Top ) );

        // Set the rectangle position and size.
        this.SetRectangle( ptPos.X, ptPos.Y, this.Width, this.Height );
      }
    }

    /// <summary>
    /// Render it.
    /// </summary>
    protected override void RenderCore( DrawingContext drawingContext, RenderContext renderContext )
    {
      if ( drawingContext == null )
      {
        return;
      }

      // Extract the values for size and position as doubles and copy them into a struct of doubles.
      Rect rt = new Rect( left, top, width, height );

      drawingContext.DrawRectangle( this.GetFillBrush(), this.GetLinePen( renderContext ), rt );
    }

    /// <summary>
    /// Render adorner layer.
    /// </summary>
    protected override void RenderAdornerLayerCore( DrawingContext drawingContext, RenderContext renderContext )
    {
      if ( drawingContext == null )
      {
        return;
      }

      HandleCollection handles = this.GetHandles();

      if ( handles != null )
      {
        Brush handleBrush = SharedResources.HandleBrush;
        Pen handlePen = this.GetHandlePen( renderContext );
        foreach ( Handle handle in handles )
        {
          GraphicElement.HandleId id = ( GraphicElement.HandleId )handle.OwnerContext;

          // The body handle covers the whole rectangle for hit testing and is never drawn.
          if ( id != GraphicElement.HandleId.Body )
          {
            handle.Render( drawingContext, handleBrush, handlePen );
          }
        }
      }
    }

    /// <summary>
    /// Returns the handles for rect.
    /// </summary>
    protected override HandleCollection GetHandlesCore()
    {
      HandleCollection handles = new HandleCollection();

      int textIdx = 0;
       
      foreach ( GraphicElementText textElement in TextCollection )
      {
        textElement.AddTextHandles( handles, textIdx );
        textIdx++;
      }

      if ( IsRotationEnable )
      {
        handles.Add( GetRotationHandle( GraphicElement.HandleId.RotateOrPosition1 ) );
      }

      IHandleFactory gfac = GraphicElement.HandleFactory;
      Handle[] handleArr = new Handle[] {
          gfac.CreateHandle(this, HandleId.SizeNW, new Point(Left, Top), GeometryOrientation.TopLeft, GetRotatedCursor(Cursors.SizeNWSE)),
          gfac.CreateHandle(this, HandleId.SizeN, new Point(Left + Width/2, Top), GeometryOrientation.Top, GetRotatedCursor(Cursors.SizeNS)),
          gfac.CreateHandle(this, HandleId.SizeNE, new Point(Left + Width, Top), GeometryOrientation.TopRight, GetRotatedCursor(Cursors.SizeNESW)),
          gfac.CreateHandle(this, HandleId.SizeW, new Point(Left, Top + Height/2), GeometryOrientation.Left, GetRotatedCursor(Cursors.SizeWE)),
          gfac.CreateHandle(this, HandleId.Center, new Point(Left + Width/2, Top + Height/2), GeometryOrientation.Center, GraphicElement.MoveCursor),
          gfac.CreateHandle(this, HandleId.SizeE, new Point(Left + Width, Top + Height/2), GeometryOrientation.Right, GetRotatedCursor(Cursors.SizeWE)),
          gfac.CreateHandle(this, HandleId.SizeS, new Point(Left + Width/2, Top + Height), GeometryOrientation.Bottom, GetRotatedCursor(Cursors.SizeNS)),
          gfac.CreateHandle(this, HandleId.SizeSE, new Point(Left + Width, Top + Height), GeometryOrientation.BottomRight, GetRotatedCursor(Cursors.SizeNWSE)),
          gfac.CreateHandle(this, HandleId.SizeSW, new Point(Left, Top + Height), GeometryOrientation.BottomLeft, GetRotatedCursor(Cursors.SizeNESW))
      };

      foreach ( Handle handle in handleArr )
      {
        // The factory may return null for a handle, and those entries are skipped.
        if ( handle != null )
        {
          handles.Add( handle );
        }
      }

      // The body handle is added last, after the sizing handles.
      Handle bodyHandle = new Handle( this, GraphicElement.HandleId.Body, new RectangleGeometry( new Rect( Left, Top, Width, Height ) ), GraphicElement.MoveCursor );
      handles.Add( bodyHandle );

      return handles;
    }

    protected override bool IntersectsRectCore( RotatedRect rect )
    {
      Geometry renderGeometry = this.GetGeometry();

      if ( renderGeometry != null )
      {
        RectangleGeometry rq = rect.ToGeometry();
        IntersectionDetail id = IntersectionDetail.Empty;

        // If this graphic is rotated then its geometry needs to be rotated as well before comparing it against the rectangle
        if ( this.NeedsRotateTransform )
        {
          renderGeometry = GeometryHelper.GetTransformedGeometry( renderGeometry, this.GetRotateTransform( false ) );
        }

        // 1. Test if the graphic contains any corner point of the rectangle.
        if ( rect.RotatedQuadPoints.Any( p => renderGeometry.FillContains( p ) ) )
        {
          return true;
        }
        else
        {
          // 2. Or if the rectangle contains the whole geometry or part of the geometry.
          //      Return Contains or Intersects in other cases.
          id = rq.FillContainsWithDetail( renderGeometry );

          if ( id != IntersectionDetail.Empty )
          {
            return true;
          }
        }
      }

      return false;
    }

    protected override void InitCore( Point startPoint )
    {
      // The fields are set directly so that a new element starts at 1 by 1 without the redraw
      // notifications of the setters.
      this.left = startPoint.X;
      this.top = startPoint.Y;
      this.width = 1;
      this.height = 1;

      this.OnPropertyChanged( "Top" );
      this.OnPropertyChanged( "Left" );
      this.OnPropertyChanged( "Width" );
      this.OnPropertyChanged( "Height" );
    }

    protected override string GetIconNameCore()
    {
      return RectangleGraphics.IconNameString;
    }

    /// <summary>
    /// Gets the geometry.
    /// </summary>
    protected override Geometry GetGeometryCore()
    {
      return new RectangleGeometry( new Rect( this.left, this.top, this.width, this.height ) );
    }

    protected override double GetBoundsCenterXCore()
    {
      return this.left + this.width / 2;
    }

    protected override double GetBoundsCenterYCore()
    {
      return this.top + this.height / 2;
    }

    protected override double GetBoundsHeightCore()
    {
      return this.height;
    }

    protected override double GetBoundsWidthCore()
    {
      return this.width;
    }

    protected override Rect GetBoundsCore()
    {
      return new Rect( this.left, this.top, this.width, this.height );
    }

    /// <summary>
    /// Copies from the specified element.
    /// </summary>
    protected override void CopyGeometryFromCore( GraphicElement sourceElement )
    {
      RectangleGraphics sourceRect = sourceElement as RectangleGraphics;
      if ( sourceRect != null )
      {
        // Copy the left, top, width, height directly into the fields.
        this.left = sourceRect.Left;
        this.top = sourceRect.Top;
        this.width = sourceRect.Width;
        this.height = sourceRect.Height;

        this.OnPropertyChanged( "Top" );
        this.OnPropertyChanged( "Left" );
        this.OnPropertyChanged( "Width" );
        this.OnPropertyChanged( "Height" );
      }
    }

    protected override void AdjustElementSizeAndCenterCore( double cX, double cY, double w, double h )
    {
      this.SetRectangle( cX - w / 2, cY - h / 2, w, h );
    }

    /// <summary>
    /// To get all the points in the elements.
    /// </summary>
    /// <returns>
    /// IList of Points in the element.
    /// </returns>
    protected override IList<Point> GetPointsCore()
    {
      List<Point> points = new List<Point>();
      points.Add( new Point( this.Left, this.Top ) );
      points.Add( new Point( this.Left + this.Width, this.Top ) );
      points.Add( new Point( this.Left + this.Width, this.Top + this.Height ) );
      points.Add( new Point( this.Left, this.Top + this.Height ) );

      // The first corner is repeated so that the point list describes a closed outline.
      points.Add( new Point( this.Left, this.Top ) );
      return points;
    }

    #endregion
  }

  #endregion
}

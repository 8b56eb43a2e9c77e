using System;
using System.Windows;
using System.Windows.Media;

using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics
{
  /// <summary>
  /// Represents a raster graphics that draws grid lines over the area determined by the Left, Top, Width and Height.
  /// The grid is aligned to the locking position and spaced by the raster width and height.
  /// </summary>
  [GraphicElement( "RasterGraphics", "Overlay" )]
  public class RasterGraphics : RectangleGraphics
  {
    [LocalizationKeyConstant( GroupKey = "GraphicElement" )]
    const string TheCategory = "RasterGraphics";

    double rasterWidth = 0.0;
    double rasterHeight = 0.0;
    Point lockingPosition = new Point( 0, 0 );

    /// <summary>
    /// Initializes a new instance of the RasterGraphics class.
    /// </summary>
    public RasterGraphics()
      : base( TheCategory )
    {
      // Only lines are declared, unlike the rectangle base, which also declares fill, text and
      // annotation.
      this.SetMetadata( new GraphicElementMetadata( GraphicElementMetadata.GraphicElementFeatures.HasLines ) );
    }

    /// <summary>
    /// Gets whether analysis mode should be enabled for this graphic.
    /// </summary>
    public override bool CanEnableAnalysis
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Gets or sets the Raster element width
    /// </summary>
    public double RasterWidth
    {
      get
      {
        return this.rasterWidth;
      }
      set
      {
        if ( this.rasterWidth != value )
        {
          // A zero or negative spacing would divide by zero or never advance the grid lines in
          // RenderCore.
          if ( value <= 0 )
          {
            throw new ArgumentException( "Must be larger than zero.", "value" );
          }

          this.rasterWidth = value;
          this.OnPropertyChanged( "Geometry" );
          this.OnVisualPropertyChanged( "RasterWidth" );
        }
      }
    }

    /// <summary>
    /// Gets or sets the Raster element height
    /// </summary>
    public double RasterHeight
    {
      get
      {
        return this.rasterHeight;
      }
      set
      {
        if ( this.rasterHeight != value )
        {
          if ( value <= 0 )
          {
            throw new ArgumentException( "Must be larger than zero.", "value" );
          }

          this.rasterHeight = value;
          this.OnPropertyChanged( "Geometry" );
          this.OnVisualPropertyChanged( "RasterHeight" );
        }
      }
    }

    /// <summary>
    /// Gets or sets the locking position of the raster.
    /// </summary>
    /// <remarks>
    /// Both X and Y components must not be less than zero.
    /// </remarks>
    public Point LockingPosition
    {
      get
      {
        return this.lockingPosition;
      }
      set
      {
        if ( this.lockingPosition != value )
        {
          if ( value.X < 0 || value.Y < 0 )
          {
            throw new ArgumentException( "Both X and Y components of the locking position must not be less than zero.", "value" );
          }

          this.lockingPosition = value;
          this.OnPropertyChanged( "Geometry" );
          this.OnVisualPropertyChanged( "LockingPosition" );
        }
      }
    }

    /// <summary>
    /// Gets or sets the X component of the locking position of the raster.
    /// </summary>
    /// <remarks>
    /// The value must not be less than zero.
    /// </remarks>
    public double LockingPositionX
    {
      get
      {
        return this.lockingPosition.X;
      }
      set
      {
        if ( this.lockingPosition.X != value )
        {
          if ( value < 0 )
          {
            throw new ArgumentException( "X component of locking position must not be less than zero.", "value" );
          }

          // Point is a struct, so only the field can be changed in place; a property would return
          // a copy.
          this.lockingPosition.X = value;
          this.OnPropertyChanged( "Geometry" );
          this.OnVisualPropertyChanged( "LockingPosition" );
          // Both the combined and the per-axis names are raised, so bindings to either stay
          // current.
          this.OnVisualPropertyChanged( "LockingPositionX" );
        }
      }
    }

    /// <summary>
    /// Gets or sets the Y component of the locking position of the raster.
    /// </summary>
    /// <remarks>
    /// The value must not be less than zero.
    /// </remarks>
    public double LockingPositionY
    {
      get
      {
        return this.lockingPosition.Y;
      }
      set
      {
        if ( this.lockingPosition.Y != value )
        {
          if ( value < 0 )
          {
            throw new ArgumentException( "Y component of locking position must not be less than zero.", "value" );
          }

          this.lockingPosition.Y = value;
          this.OnPropertyChanged( "Geometry" );
          this.OnVisualPropertyChanged( "LockingPosition" );
          this.OnVisualPropertyChanged( "LockingPositionY" );
        }
      }
    }

    /// <summary>
    /// Animation is not supported.
    /// </summary>
    public override bool SupportsAnimation()
    {
      return false;
    }

    protected override void InitCore( Point startPoint )
    {
      base.InitCore( startPoint );
    }

    protected override void LoadFromXmlCore( IXStorage st )
    {
      base.LoadFromXmlCore( st );

      // When an attribute is missing, the current value is kept through the default; a stored
      // value of zero or less throws in the setter.
      this.RasterHeight = st.GetAttributeValue( "RasterHeight", RasterHeight );
      this.RasterWidth = st.GetAttributeValue( "RasterWidth", RasterWidth );
      this.LockingPosition = PropertyConverter.GetPointFromString( st.GetAttributeValue( "LockingPosition", PropertyConverter.GetInvariantStringFromPoint( this.LockingPosition ) ), this.LockingPosition );
    }

    protected override void SaveToXmlCore( IXStorage st )
    {
      base.SaveToXmlCore( st );

      st.SetAttributeValue( "RasterHeight", this.RasterHeight );
      st.SetAttributeValue( "RasterWidth", this.RasterWidth );
      st.SetAttributeValue( "LockingPosition", PropertyConverter.GetInvariantStringFromPoint( this.LockingPosition ) );
    }

    protected override void RenderCore( DrawingContext drawingContext, RenderContext renderContext )
    {
      Geometry rg = this.GetGeometry();

      if ( rg == null )
      {
        return;
      }

      // Need to ensure that the handle size is always fixed at 5 pixels on the screen.
      this.HandleSize = 5 / renderContext.Scale;

      if ( this.RasterWidth <= 0 || this.RasterHeight <= 0 )
      {
        return;
      }

      Pen linePen = new Pen( this.Stroke, 1 / renderContext.Scale );
      
      // The locking position sets the phase of the grid, and the Ceiling step moves xRef to the
      // first grid line at or right of Left.
      double xRef = this.LockingPosition.X + Math.Floor( this.LockingPosition.X / this.RasterWidth ) * this.RasterWidth;
      xRef += Math.Ceiling( ( this.Left - xRef ) / this.RasterWidth ) * this.RasterWidth;
      // The count is rounded up; for example width 10, offset 0 and spacing 3 give
      // ceil(10/3) = 4 lines, at 0, 3, 6 and 9.
      int lineCount = ( int )Math.Ceiling( ( this.Width - xRef + this.Left ) / this.RasterWidth );

      Point startPoint = new Point( xRef, this.Top );
      Point endPoint = new Point( xRef, this.Top + this.Height );
      for ( int i = 0; i < lineCount; i++ )
      {
         drawingContext.DrawLine( linePen, startPoint, endPoint );
         startPoint.Offset( this.RasterWidth, 0 );
         endPoint.Offset( this.RasterWidth, 0 );
      }

      // The horizontal lines are placed the same way along Y, starting at the first grid line at
      // or below Top.
      double yRef = this.LockingPosition.Y + Math.Floor( this.LockingPosition.Y / this.RasterHeight ) * this.RasterHeight;
      yRef += Math.Ceiling( ( this.Top - yRef ) / this.RasterHeight ) * this.RasterHeight;
      lineCount = ( int )Math.Ceiling( ( this.Height - yRef + this.Top ) / this.RasterHeight );
      
      startPoint = new Point( this.Left, yRef );
      endPoint = new Point( this.Left + this.Width, yRef );
      for ( int i = 0; i < lineCount; i++ )
      {
          drawingContext.DrawLine( linePen, startPoint, endPoint );
          startPoint.Offset( 0, this.RasterHeight );
          endPoint.Offset( 0, this.RasterHeight );
      }

      drawingContext.PushOpacity( 0.5 );
      drawingContext.Pop();
    }

    protected override void CopyGeometryFromCore( GraphicElement sourceElement )
    {
      base.CopyGeometryFromCore( sourceElement );

      RasterGraphics rg = sourceElement as RasterGraphics;
      if ( rg != null )
      {
        // The fields are written directly, so no change notifications or range checks run during
        // the copy.
        this.rasterWidth = rg.RasterWidth;
        this.rasterHeight = rg.RasterHeight;
        this.lockingPosition = rg.LockingPosition;
      }
    }
  }
}

using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;

using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;

using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.Graphics
{
	/// <summary>
	/// Graphic element implementation of a cut line representing a ortho cut line
	/// </summary>
	[GraphicElement("OrthoCutLineGraphics", "Overlay")]
	public class OrthoCutLineGraphics : GraphicElement
    {
		[LocalizationKeyConstant(GroupKey = "GraphicElement")]
		private const string TheCategory = "OrthoCutLineGraphics";
		private enum ArrowOrigin
		{
			Begin = 0,
			End
		}

		#region member

		private double startX;

		private double startY;

		private double length = 10.0;

		private double cutLineWidth = 1.0;

		private Orientation orientation = Orientation.Vertical; 

        private double cutLineOpacity = 1.0;

        #endregion

        #region constructor
        public OrthoCutLineGraphics()
            : base("OrthoCutLineGraphics")
        {
           SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines));
        }

        #endregion

        #region properties

        #region bindable properties
        public double StartX
        {
            get { return this.startX; }
            set
            {
                // Geometry is raised before the visual property so listeners rebuild the shape
                // before redrawing.
                if (this.startX != value)
                {
                    this.startX = value; 
                    
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("StartX");
                   
                }
            }
        }

        public double StartY
        {
            get { return this.startY; }
            set
            {
                if (this.startY != value)
                {
                    this.startY = value;
                    
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("StartY");
                }
            }
        }

        
        public double Length
        {
            get { return this.length; }
            set
            {
                if (this.length != value)
                {
                    this.length = value;

                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("Length");
                }
            }
        }

		/// <summary>
		/// Width and orientation also raise Geometry, like the position and length setters;
		/// opacity raises only its own change notification.
		/// </summary>
		public double CutLineWidth
		{
			get { return this.cutLineWidth; }
			set
			{
				if (this.cutLineWidth != value)
				{
					this.cutLineWidth = value;

					OnPropertyChanged("Geometry");
					OnPropertyChanged("CutLineWidth");
				}
			}
		}


		public Orientation Orientation
		{
		 get { return this.orientation; }
		 set
			 {
				if (this.orientation != value)
				{
					this.orientation = value;

					OnPropertyChanged("Geometry");
					OnPropertyChanged("Orientation");
				}
			 }
		 }

        public double CutLineOpacity
        {
            get { return this.cutLineOpacity; }
            set
            {
                if (this.cutLineOpacity != value)
                {
                    this.cutLineOpacity = value;

                    OnPropertyChanged("CutLineOpacity");
                }
            }
        }

        #endregion

        #endregion

        #region overrides

        #region public overrides

        /// <summary>
        /// Scaling graphic for image transform
        /// </summary>
        /// <param name="scale">image transform</param>
        public override void ScaleImageTransform(double scale)
        {
            // Standard action for Graphic Element
            base.ScaleImageTransform(scale);

            // Add own dimensions
            Point start = new Point(this.StartX * scale, this.StartY * scale);

            this.StartX = start.X;
            this.StartY = start.Y;
        } 
        #endregion
        #region protected overrides
        #region serialization
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            StartX = st.GetAttributeValue("StartX", StartX);
            StartY = st.GetAttributeValue("StartY", StartY);
			CutLineWidth = st.GetAttributeValue("CutLineWidth", CutLineWidth);
            Length = st.GetAttributeValue("Length", Length);
			// An absent Orientation attribute reads as an empty string, and the current
			// Orientation is passed as the fallback value.
			Orientation = (Orientation)PropertyConverter.GetEnumFromString(st.GetAttributeValue("Orientation", string.Empty), Orientation);
            CutLineOpacity = st.GetAttributeValue("CutLineOpacity", CutLineOpacity);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.SetAttributeValue("StartX", this.StartX);
            st.SetAttributeValue("StartY", this.StartY);

			// Outside a full save, values equal to their field defaults are omitted; loading then
			// keeps the current values, which match those defaults on a new instance.
			if ((st.IsFullSave) || (this.CutLineWidth != 1d))
			{
				st.SetAttributeValue("CutLineWidth", this.CutLineWidth);
			}

			if ((st.IsFullSave) || (this.Length != 10d))
			{
	            st.SetAttributeValue("Length", this.Length);

			}

			if ((st.IsFullSave) || (this.Orientation != Orientation.Vertical))
			{
				st.SetAttributeValue("Orientation", PropertyConverter.GetInvariantStringFromEnum<System.Windows.Controls.Orientation>(this.Orientation));
			}

            if ((st.IsFullSave) || (this.CutLineOpacity != 1d))
            {
                st.SetAttributeValue("CutLineOpacity", this.CutLineOpacity);
            }
        }
        #endregion

        /// <summary>
        /// Transforms the Graphic Element
        /// This method is called when zooming or something
        /// </summary>
        /// <param name="transform">Transform</param>
        protected override void TransformCore(System.Windows.Media.Transform transform)
        {
            // A null transform leaves the element unchanged.
            if (transform == null)
                return;

            Point start = transform.Transform(new Point(this.StartX, this.StartY));
            this.StartX = start.X;
            this.StartY = start.Y;
        }

        /// <summary>
        /// Draws the graphic
        /// </summary>
        /// <param name="drawingContext">Drawingcontext to draw</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            Geometry geometry = this.GetGeometry();
			
            
			GeometryGroup geometryGroup = geometry as GeometryGroup;

			
			if ((geometryGroup != null) && (geometryGroup.Children != null) && (geometryGroup.Children.Count > 2))
			{
				Geometry arrowBegin = geometryGroup.Children[0];
				Geometry cutLine = geometryGroup.Children[1];
				Geometry arrowEnd = geometryGroup.Children[2];

                // Opacity is clamped to 0..1 here only; the stored value is kept as set, so 1.5 is
                // saved as 1.5 but drawn as 1.0.
                double dOpacity = Math.Max(0.0, Math.Min(1.0, this.CutLineOpacity));

                // The stroke is cloned so that setting its opacity leaves the shared Stroke brush
                // untouched; the arrows below still use the unfaded brush.
                Brush tmpStroke = this.Stroke.Clone();
                tmpStroke.Opacity = dOpacity;

				// A width above one pixel yields a rectangle, which is filled; a one-pixel line
				// has no area and must be stroked with a 1.0 pen instead.
				if (cutLine is RectangleGeometry)
				{
                    drawingContext.DrawGeometry(tmpStroke, null, cutLine);
				}
                else
				{
                    drawingContext.DrawGeometry(null, new Pen(tmpStroke, 1.0), cutLine);
				}

                
				drawingContext.DrawGeometry(this.Stroke, null, arrowBegin);
				drawingContext.DrawGeometry(this.Stroke, null, arrowEnd);
			}
			else
            {
                drawingContext.DrawGeometry(this.Stroke, GetLinePen(renderContext), geometry);
            }
        }


        #region technical helper methods
        protected override HandleCollection GetHandlesCore()
        {
            HandleCollection handles = new HandleCollection();


			Point middlePoint = new Point(this.StartX, this.StartY);

			// The single handle sits at the midpoint of the line, half of Length along the axis
			// the orientation selects.
			if (Orientation == Orientation.Horizontal)
			{
				middlePoint.X +=  + 0.5 * this.Length;
			}
			else
			{
                middlePoint.Y += 0.5 * this.Length;
			}

            Handle handle1 = new Handle(this, 1, new EllipseGeometry(middlePoint, HandleSize, HandleSize), Cursors.SizeAll);

            handles.Add(handle1);

            // return the handle collection
            return handles;
        }
        #endregion

        /// <summary>
        /// Checks whether the given rectangle intersects with the border of the Graphic Element
        /// (not whether the rectangles intersects with element inside the Graphic Element
        /// </summary>
        /// <param name="rect">Rectangle to check</param>
        /// <returns>True if intersects</returns>
        protected override bool IntersectsRectCore(RotatedRect rect)
        {
            Geometry geometry = this.GetGeometry();

            if (geometry != null)
            {
                RectangleGeometry rectGeometry = rect.ToGeometry();

                // The geometry is widened by twice the handle size so that thin lines can still be
                // hit by a selection rectangle.
                IntersectionDetail intersectDetail =
                    rectGeometry.FillContainsWithDetail(geometry.GetWidenedPathGeometry(new Pen(this.Stroke, this.HandleSize * 2.0)));

                if (intersectDetail != IntersectionDetail.Empty)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Intializes the Graphic Element
        /// </summary>
        /// <param name="startPoint">Startpoint of the initialization</param>
        protected override void InitCore(Point startPoint)
        {
            this.StartX = startPoint.X;
            this.StartY = startPoint.Y;
        }

		/// <summary>
		/// returns a Geometry Group containing the CutLine and the two arrows representing the line ends
		/// </summary>
		protected override Geometry GetGeometryCore()
		{
			// create cut from from a line which is parallel to the two arrows
			// if the width is 1 pixel, use a LineGeometry which is faster from a graphic system point of view
			Geometry lineGeometry;
			Point firstPoint	= new Point(StartX, StartY);
			// The geometry is always built vertically from (StartX, StartY) downward; horizontal
			// orientation is produced afterwards by rotation, not by swapping axes here.
			Point secondPoint	= new Point(StartX, StartY + Length);

			if (cutLineWidth <= 1.0)
			{
			LineGeometry lineGeo = new LineGeometry();
			lineGeo.StartPoint	= firstPoint;
			lineGeo.EndPoint	= secondPoint;
			
			lineGeometry = lineGeo;
			}
			else // cut line with is greater than a pixel => use a rectangle geometry
			{
			// The rectangle is one unit narrower than CutLineWidth and centred on StartX, e.g.
			// width 5 gives a 4-wide rect from StartX-2 to StartX+2.
			double dCutLineWidth = cutLineWidth - 1.0;
			RectangleGeometry rectLineGeometry = new RectangleGeometry();
			rectLineGeometry.Rect = new Rect(StartX - 0.5 * dCutLineWidth, 
				StartY, 
				dCutLineWidth, 
				Length);

			lineGeometry = rectLineGeometry;
			}

			// create arrows ad the begin and end of the ortho cut line
			Geometry arrowBegin	= CreateArrowGeometry(ArrowOrigin.Begin, firstPoint);
			Geometry arrowEnd	= CreateArrowGeometry(ArrowOrigin.End, secondPoint);

			// With Length 0 both arrows are null, so no geometry is returned and the element draws
			// and hit-tests as nothing.
			if ((lineGeometry == null) || (arrowBegin == null) || (arrowEnd == null))
			{
				return null;
			}


			// check for orientation and transform the coordinates if necessary
			if (Orientation == Orientation.Horizontal)
			{
				// create transformation
				RotateTransform rotate = new RotateTransform(-90, StartX, StartY);
				
				// transform the geometries: the line and the arrows
				if (arrowBegin != null)
				{
					arrowBegin.Transform = rotate;
				}

				if (lineGeometry != null)
				{
					lineGeometry.Transform = rotate;
				}

				if (arrowEnd != null)
				{
					arrowEnd.Transform = rotate;

				}
			}


			// create geometry group and return it
			GeometryGroup geometryGroup = new GeometryGroup();
			                  
			
			geometryGroup.Children.Add(arrowBegin);
			geometryGroup.Children.Add(lineGeometry);
			geometryGroup.Children.Add(arrowEnd);
			// create geometry group and return it
			return geometryGroup;
		}

		protected override void CopyGeometryFromCore(GraphicElement sourceElement)
		{
			OrthoCutLineGraphics sourceOrthoCutLineGraphics = sourceElement as OrthoCutLineGraphics;

            // Fields are assigned directly, so no change notifications are raised while copying; a
            // source of another type is ignored.
            if (sourceOrthoCutLineGraphics != null)
            {
                startX = sourceOrthoCutLineGraphics.StartX;
                startY = sourceOrthoCutLineGraphics.StartY;
                length = sourceOrthoCutLineGraphics.Length;
                cutLineWidth = sourceOrthoCutLineGraphics.CutLineWidth;
                orientation = sourceOrthoCutLineGraphics.Orientation;
                cutLineOpacity = sourceOrthoCutLineGraphics.CutLineOpacity;
            }
		}

		#endregion
		#endregion //overrides

		#region helper functions

		/// <summary>
		/// creates the arrow geometry for the ortho cut line
		/// </summary>
		private Geometry CreateArrowGeometry(ArrowOrigin origin, Point refPoint)
		{			
			// if the length is 0 no arrows exist
			if (Length == 0)
			{
				return null;
			}

			StreamGeometry streamGeometry = new StreamGeometry();
			
			// ortho arrows has a constant size
			// start with the lower left
			Point leftPoint = new Point(refPoint.X - 4.5, refPoint.Y);
			Point rightPoint = new Point(refPoint.X + 4.5, refPoint.Y);
			Point centerPoint = new Point(refPoint.X, refPoint.Y + 7.0 /*arrow size*/);

			// The begin arrow's tip lies 7 units into the line and the end arrow's tip 7 units
			// back, so both arrows point inward.
			if (origin == ArrowOrigin.End)
			{
				// arrow points in the opposite direction in this case
				centerPoint = new Point(refPoint.X, refPoint.Y - 7.0 /*arrow size*/);
			}


			using (StreamGeometryContext geometryContext = streamGeometry.Open())
			{
				geometryContext.BeginFigure(leftPoint, true, true);

				geometryContext.LineTo(rightPoint, true, true);

				geometryContext.LineTo(centerPoint, true, true);
			}

			
			return streamGeometry;
		}
		#endregion //helper functions 
	}
}

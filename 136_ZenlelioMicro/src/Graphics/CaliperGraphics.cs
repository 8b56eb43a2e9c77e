using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.IO;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics
{
	/// <summary>
	/// The caliper graphics class is a composition of multiple line graphics elements that uses a line as a reference so that an overlay of a caliper is drawn. 
	/// The first line selected by the user is the reference line used to draw extension lines and the normal line.
	/// </summary>
	[GraphicElement("CaliperGraphics", "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayCaliper", FeatureGroup.Line, FeatureGroup.Image)]
	public class CaliperGraphics : GraphicElement
	{
		/// <summary>
		/// All graphics elements must be able to appear in the graphics editor ribbon.
		/// Localization process retrieves ribbon category name from this constant.
		/// </summary>
		[LocalizationKeyConstant(GroupKey = "GraphicElement")]
		private const string TheCategory = "CaliperGraphics";
		private const LineEndingsStyle DefaultEndingStyle = LineEndingsStyle.ClosedArrow;

		#region private variables

		private ObservablePointCollection points;
		private LineGraphics baseline1;
		private LineGraphics baseline2;
		private LineGraphics normalLine;
		private double deltaX;
		private double deltaY;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="CaliperGraphics"/> class.
		/// </summary>
		public CaliperGraphics()
			: this(TheCategory)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CaliperGraphics"/> class.
		/// </summary>
		/// <param name="category">The category.</param>
		protected CaliperGraphics(string category)
			: base(category)
		{
			// The measurement belongs to the arrowed line. Text can only be centred when kept
			// horizontal, and never placed inside.
			SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines |
													GraphicElementMetadata.GraphicElementFeatures.HasText |
													GraphicElementMetadata.GraphicElementFeatures.HasMeasure |
													GraphicElementMetadata.GraphicElementFeatures.HasNoInsideAlignment |
													GraphicElementMetadata.GraphicElementFeatures.HasOnlyCenterAlignmentOnKeepHorizontal));
			if (NormalLine == null)
			{
				NormalLine = new LineGraphics();
			}
			NormalLine.LineBeginStyle = LineEndingsStyle.ClosedArrow;
			NormalLine.LineEndStyle = LineEndingsStyle.ClosedArrow;
			// Rotation happens through RotateElement on the child lines, not through an
			// element-wide angle.
			IsRotationEnable = false;
			TextRotationBehavior = TextRotationBehavior.ElementAligned;
			RelativeTextPosition = RelativePosition.TopCenter;
			// Every property change on the caliper is pushed to the three lines so they render
			// alike.
			PropertyChanged += OnCaliperGraphicsPropertyChanged;
		}

		/// <summary>
		/// Gets or sets the baseline1.
		/// </summary>
		/// <value>
		/// The baseline1.
		/// </value>
		public LineGraphics BaseLine1
		{
			get { return baseline1; }
			set
			{
				if (baseline1 != value)
				{
					if (baseline1 != null)
					{
						baseline1.PropertyChanged -= OnElementPropertyChanged;
					}
					baseline1 = value;
					if (baseline1 != null)
					{
						// The line takes over the caliper's current look and raises Geometry
						// through the caliper when it moves.
						baseline1.CopyRenderPropertiesFrom(this);
						baseline1.PropertyChanged += OnElementPropertyChanged;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the baseline2.
		/// </summary>
		/// <value>
		/// The baseline2.
		/// </value>
		public LineGraphics BaseLine2
		{
			get { return baseline2; }
			set
			{
				if (baseline2 != value)
				{
					if (baseline2 != null)
					{
						baseline2.PropertyChanged -= OnElementPropertyChanged;
					}
					baseline2 = value;
					if (baseline2 != null)
					{
						baseline2.CopyRenderPropertiesFrom(this);
						baseline2.PropertyChanged += OnElementPropertyChanged;
					}
				}
			}
		}

		/// <summary>
		///Gets or sets the normalLine.
		/// </summary>
		/// <value>
		///The normalLine.
		/// </value>
		public LineGraphics NormalLine
		{
			get { return normalLine; }
			set
			{
				if (normalLine != value)
				{
					if (normalLine != null)
					{
						normalLine.PropertyChanged -= OnElementPropertyChanged;
					}
					normalLine = value;
					if (normalLine != null)
					{
						normalLine.CopyRenderPropertiesFrom(this);
						// The measurement is shown on the arrowed line, so its visibility follows
						// the caliper's.
						normalLine.IsMeasurementVisible = IsMeasurementVisible;
						// Handle 0 is marked visible on the arrowed line whenever one is attached.
						normalLine.VisibleHandles.Add(0);
						normalLine.PropertyChanged += OnElementPropertyChanged;
					}
				}
			}
		}

		/// <summary>
		/// Delta x.
		/// </summary>
		public double DeltaX
		{
			get
			{
				if (NormalLine != null && BaseLine1 != null)
				{
					Vector vectorN = new Vector(BaseLine1.X2 - BaseLine1.X1, BaseLine1.Y2 - BaseLine1.Y1);
					// Check if origin and end point of reference line is the same. If this is the case the angle between vectors calculation
					// is not possible. If this is the case adjust slightly the y position of the end point to get small vector for reference line.
					if (vectorN.X == 0 && vectorN.Y == 0)
					{
						vectorN.Y = 0.000001;
					}
					Vector vectorM = new Vector(NormalLine.X1 - BaseLine1.X1, NormalLine.Y1 - BaseLine1.Y1);
					var value = vectorM.Length;
					// The sign says on which side of the reference line's start the arrowed line
					// sits, measured along the reference line. At an angle of 90° or more it
					// counts as behind the start. Example: reference line (0,0)-(10,0) with the
					// arrowed line starting at (-3,0) gives an angle of 180°, so DeltaX is -3.
					if (System.Math.Abs(Vector.AngleBetween(vectorN, vectorM)) >= 90)
					{
						deltaX = -value;
					}
					else
					{
						deltaX = value;
					}
				}
				else
				{
					deltaX = 0;
				}
				return deltaX;
			}
			set
			{
				if (deltaX != value)
				{
					deltaX = value;

					// The caliper is rebuilt from the stored fields. The other delta is used as
					// last stored, not as recomputed by its getter.
					CreateCaliper(deltaX, deltaY);

					OnPropertyChanged("Geometry");
					OnVisualPropertyChanged("DeltaX");
				}
			}
		}

		/// <summary>
		/// Delta y.
		/// </summary>
		public double DeltaY
		{
			get
			{
				if (NormalLine != null && BaseLine1 != null)
				{
					Vector vectorN = new Vector(BaseLine1.X2 - BaseLine1.X1, BaseLine1.Y2 - BaseLine1.Y1);
					// Check if origin and end point of reference line is the same. If this is the case the angle between vectors calculation
					// is not possible. If this is the case adjust slightly the y position of the end point to get small vector for reference line.
					if (vectorN.X == 0 && vectorN.Y == 0)
					{
						vectorN.Y = 0.000001;
					}
					Vector vectorM = new Vector(NormalLine.X2 - NormalLine.X1, NormalLine.Y2 - NormalLine.Y1);
					var length = vectorM.Length;
					// The length of the arrowed line takes the sign of the cross product, which
					// tells on which side of the reference line the parallel line lies. If the
					// arrowed line is parallel to the reference line or has zero length, the sign
					// is 0 and DeltaY becomes 0.
					deltaY = length * System.Math.Sign(Vector.CrossProduct(vectorN, vectorM));
				}
				else
				{
					deltaY = 0;
				}
				return deltaY;
			}
			set
			{
				if (deltaY != value)
				{
					deltaY = value;

					CreateCaliper(deltaX, deltaY);

					OnPropertyChanged("Geometry");
					OnVisualPropertyChanged("DeltaY");
				}
			}
		}

		/// <summary>
		/// Gets or sets the points.
		/// </summary>
		/// <value>
		/// The points.
		/// </value>
		public ObservablePointCollection Points
		{
			// The collection is rebuilt on every read in a fixed order: arrowed line, reference
			// line, parallel line. A caller holding the returned instance sees it cleared on the
			// next read.
			get
			{
				if (points == null)
				{
					points = new ObservablePointCollection();
				}
				points.Clear();
				if (normalLine != null)
				{
					points.Add(new Point(normalLine.X1, normalLine.Y1));
					points.Add(new Point(normalLine.X2, normalLine.Y2));
				}
				if (baseline1 != null)
				{
					points.Add(new Point(baseline1.X1, baseline1.Y1));
					points.Add(new Point(baseline1.X2, baseline1.Y2));
				}
				if (baseline2 != null)
				{
					points.Add(new Point(baseline2.X1, baseline2.Y1));
					points.Add(new Point(baseline2.X2, baseline2.Y2));
				}
				return points;
			}
			set
			{
				if (points != value)
				{
					points = value;

					// Indices follow the order of the getter: 0-1 arrowed line, 2-3 reference
					// line, 4-5 parallel line. A count outside 4..6 stores the collection but
					// leaves the lines unchanged.
					if (points != null && points.Count >= 4 && points.Count <= 6)
					{
						BaseLine1 = new LineGraphics();
						BaseLine2 = new LineGraphics();
						NormalLine = new LineGraphics();
						baseline1.X1 = points[2].X;
						baseline1.Y1 = points[2].Y;
						baseline1.X2 = points[3].X;
						baseline1.Y2 = points[3].Y;

						normalLine.VisibleHandles.Add(0);
						normalLine.X1 = points[0].X;
						normalLine.Y1 = points[0].Y;
						normalLine.X2 = points[1].X;
						normalLine.Y2 = points[1].Y;

						if (points.Count >= 6)
						{
							baseline2.X1 = points[4].X;
							baseline2.Y1 = points[4].Y;
							baseline2.X2 = points[5].X;
							baseline2.Y2 = points[5].Y;
						}
					}
					OnPropertyChanged("Geometry");
					OnVisualPropertyChanged("Points");
				}
			}
		}

		#region GraphicElement members

		/// <inheritdoc />
		public override bool RotateElement(double angleInDegree, Point center)
		{
			// The calls short-circuit. If the reference line reports failure, the parallel and
			// arrowed lines are not rotated.
			bool result = BaseLine1.RotateElement(angleInDegree, center) && BaseLine2.RotateElement(angleInDegree, center) && NormalLine.RotateElement(angleInDegree, center);
			OnPropertyChanged("Geometry");
			return result;
		}

		/// <inheritdoc />
		public override void ScaleImageTransform(double scale)
		{
			if (BaseLine1 != null)
			{
				BaseLine1.ScaleImageTransform(scale);
			}
			if (NormalLine != null)
			{
				NormalLine.ScaleImageTransform(scale);
			}
			if (BaseLine2 != null)
			{
				BaseLine2.ScaleImageTransform(scale);
			}
			base.ScaleImageTransform(scale);
		}

		/// <summary>
		/// Transforms the core.
		/// </summary>
		/// <param name="transform">The transform.</param>
		protected override void TransformCore(Transform transform)
		{
			if (transform == null)
			{
				return;
			}
			var scaleTransform = transform as ScaleTransform;
			if (scaleTransform != null)
			{
				// A scale can be non-uniform. So only the reference line and the end of the
				// arrowed line are transformed. The arrowed line's start is then dropped
				// perpendicularly back onto the scaled reference line, and the parallel line is
				// rebuilt through the end point. This keeps the arrowed line normal to both lines.
				if (BaseLine1 != null)
				{
					BaseLine1.Transform(transform);
					Point pointN = transform.Transform(new Point(NormalLine.X2, NormalLine.Y2));
					Point pointExt1;
					Point pointExt2;
					var lBaseline1 = BaseLine1;
					if (NormalLine != null)
					{
						GeometryHelper.NormalPoint(new Point(lBaseline1.X1, lBaseline1.Y1), new Point(lBaseline1.X2, lBaseline1.Y2), pointN, out pointExt1);
						NormalLine.X1 = pointExt1.X;
						NormalLine.Y1 = pointExt1.Y;
						NormalLine.X2 = pointN.X;
						NormalLine.Y2 = pointN.Y;
					}
					if (BaseLine2 != null)
					{
						GeometryHelper.ParallelLinePoint(new Point(lBaseline1.X1, lBaseline1.Y1), new Point(lBaseline1.X2, lBaseline1.Y2), pointN, out pointExt1, out pointExt2);
						BaseLine2.X1 = pointExt1.X;
						BaseLine2.Y1 = pointExt1.Y;
						BaseLine2.X2 = pointExt2.X;
						BaseLine2.Y2 = pointExt2.Y;
					}
				}
			}
			else
			{
				// Other transforms keep angles only if applied to all three lines alike, so each
				// line is transformed as it is.
				if (BaseLine1 != null)
				{
					BaseLine1.Transform(transform);
				}
				if (BaseLine2 != null)
				{
					BaseLine2.Transform(transform);
				}
				if (NormalLine != null)
				{
					NormalLine.Transform(transform);
				}
			}
			SetModified();
		}

		/// <summary>
		/// Gets the points core.
		/// </summary>
		/// <returns>
		/// All the points that are part of this GraphicElement.
		/// </returns>
		protected override IList<Point> GetPointsCore()
		{
			// Only the arrowed line's two points are reported, since it carries the measurement.
			// Without it the result is null.
			if (NormalLine != null)
			{
				IList<Point> ptsArray = new List<Point>();
				ptsArray.Add(new Point(NormalLine.X1, NormalLine.Y1));
				ptsArray.Add(new Point(NormalLine.X2, NormalLine.Y2));
				return ptsArray;
			}
			return null;
		}

		/// <summary>
		/// Loads from XML core.
		/// </summary>
		/// <param name="st">The st.</param>
		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);
			if (baseline1 == null)
			{
				BaseLine1 = new LineGraphics();
			}
			var geoStore = st.GetElement("Geometry");
			// Without a Geometry element, only an empty reference line exists after loading and
			// the other lines stay as they were.
			if (geoStore != null)
			{
				geoStore.LoadElementData("BaseLine", baseline1);
				deltaX = geoStore.GetElementValue("DeltaX", deltaX);
				// The current field values are the defaults when a value is absent from storage.
				deltaY = geoStore.GetElementValue("DeltaY", deltaY);

				// Create caliper graphics, because BaseLine2 can be deserialized.
				CreateCaliper(deltaX, deltaY);
			}
		}

		/// <summary>
		/// Saves to XML core.
		/// </summary>
		/// <param name="st">The st.</param>
		protected override void SaveToXmlCore(IXStorage st)
		{
			// Only the reference line and the two deltas are stored. The parallel and arrowed
			// lines are always rebuilt from them on load.
			base.SaveToXmlCore(st);

			var geoStore = st.OpenElement("Geometry");
			if (BaseLine1 != null)
			{
				geoStore.SaveElementData("BaseLine", BaseLine1);
			}
			if (NormalLine != null)
			{
				geoStore.SetElementValue("DeltaX", DeltaX);
				geoStore.SetElementValue("DeltaY", DeltaY);
			}
		}

		/// <summary>
		/// Updates the size of the handle core.
		/// </summary>
		/// <param name="handleSizeReset">if set to <c>true</c> [handle size reset].</param>
		protected override void UpdateHandleSizeCore(bool handleSizeReset)
		{
			base.UpdateHandleSizeCore(handleSizeReset);
			if (NormalLine != null)
			{
				// The arrowed line's handles must match the caliper's size for hit tests and
				// drawing.
				NormalLine.HandleSize = HandleSize;
			}
		}

		/// <summary>
		/// Gets the handles core.
		/// </summary>
		/// <returns></returns>
		protected override HandleCollection GetHandlesCore()
		{
			var handles = new HandleCollection();
			Geometry rectGeometry;

			// Handles of the arrowed line come first, then the reference line. The parallel line
			// contributes none, since it is derived.
			if (NormalLine != null)
			{
				NormalLine.HandleSize = HandleSize;
				var h = NormalLine.GetHandles();
				foreach (Handle handle in h)
				{
					handle.OwnerParent = this;
					handles.Add(handle);
				}
			}
			if (BaseLine1 != null)
			{
				BaseLine1.HandleSize = HandleSize;
				var h = BaseLine1.GetHandles();
				foreach (Handle handle in h)
				{
					handle.OwnerParent = this;
					handles.Add(handle);
				}
			}

			rectGeometry = GetGeometry();
			if (rectGeometry != null)
			{
				// The element handle is the outline widened to twice the handle size, so a press
				// near any line picks the whole caliper.
				rectGeometry = rectGeometry.GetWidenedPathGeometry(new Pen(Stroke, 2 * HandleSize));

				// Element handle
				handles.Add(new Handle(this, 0, rectGeometry, MoveCursor));
			}

			int i = 0;
			// Text handles are numbered in the order of the text collection.
			foreach (var graphicsText in TextCollection)
			{
				graphicsText.AddTextHandles(handles, i++);
			}

			return handles;
		}

		/// <summary>
		/// Updates the handles core.
		/// </summary>
		/// <param name="renderContext">The render context.</param>
		protected override void UpdateHandlesCore(RenderContext renderContext)
		{
			if (NormalLine != null)
			{
				NormalLine.UpdateHandles(renderContext);
			}
			if (BaseLine1 != null)
			{
				BaseLine1.UpdateHandles(renderContext);
			}
			if (BaseLine2 != null)
			{
				BaseLine2.UpdateHandles(renderContext);
			}
			// Child handles are updated before the caliper's own handles.
			base.UpdateHandlesCore(renderContext);
		}

		/// <summary>
		/// Intersects rect core.
		/// </summary>
		/// <param name="rect">The rect.</param>
		/// <returns></returns>
		protected override bool IntersectsRectCore(RotatedRect rect)
		{
			Geometry geometry = GetGeometry();
			if (geometry != null)
			{
				RectangleGeometry rectGeometry = rect.ToGeometry();

				// Like the element handle, the geometry is widened to twice the handle size and
				// rotated, so a rectangle touching near a line counts as a hit.
				IntersectionDetail det = rectGeometry.FillContainsWithDetail(GeometryHelper.GetTransformedGeometry(geometry.GetWidenedPathGeometry(new Pen(Stroke, 2 * HandleSize)), GetRotateTransform()));

				if (det != IntersectionDetail.Empty)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Renders the graphical element.
		/// </summary>
		/// <param name="drawingContext">drawing context.</param>
		/// <param name="renderContext">rendering context.</param>
		protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
		{
			if (BaseLine1 != null)
			{
				BaseLine1.Render(drawingContext, renderContext);
			}
			if (NormalLine != null)
			{
				if (NormalLine.Visibility == Visibility.Visible)
				{
					NormalLine.Render(drawingContext, renderContext);
				}
			}
		}

		/// <summary>
		/// Renders the adorner layer.
		/// </summary>
		/// <param name="drawingContext">drawing context.</param>
		/// <param name="renderContext">rendering context.</param>
		protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
		{
			HandleCollection handles = GetHandles();
			if (handles == null)
			{
				return;
			}
			Brush handleBrush = SharedResources.HandleBrush;
			Pen pen = GetHandlePen(renderContext);

			foreach (Handle handle in handles)
			{
				// A positive tag is a line end handle. It is drawn only if its owner lists that
				// tag as visible. Negative tags, such as text handles, are always drawn. Tag 0,
				// the whole-element move handle, is never drawn.
				int tag = (int)handle.OwnerContext;
				if (tag > 0)
				{
					if (((handle.Owner == BaseLine1) && BaseLine1.VisibleHandles.Contains(tag))
						|| ((handle.Owner == NormalLine) && NormalLine.VisibleHandles.Contains(tag)))
					{
						handle.Render(drawingContext, handleBrush, pen);
					}
				}
				else if (tag < 0)
				{
					handle.Render(drawingContext, handleBrush, pen);
				}
			}
		}

		/// <summary>
		/// Inits the core.
		/// </summary>
		/// <param name="startPoint">The start point.</param>
		protected override void InitCore(Point startPoint)
		{
			if (BaseLine1 == null)
			{
				BaseLine1 = new LineGraphics();
			}
			// At creation the reference line is a point at the start. The degenerate-line handling
			// covers this until the user drags.
			BaseLine1.X1 = startPoint.X;
			BaseLine1.Y1 = startPoint.Y;
			BaseLine1.X2 = startPoint.X;
			BaseLine1.Y2 = startPoint.Y;

			if (normalLine != null)
			{
				normalLine.CopyRenderPropertiesFrom(this);
				// Arrows at both ends are restored after copying the render properties, which may
				// have changed them.
				normalLine.LineBeginStyle = LineEndingsStyle.ClosedArrow;
				normalLine.LineEndStyle = LineEndingsStyle.ClosedArrow;
			}
		}

		/// <summary>
		/// Gets the geometry core.
		/// </summary>
		/// <returns></returns>
		protected override Geometry GetGeometryCore()
		{
			// The outline holds the reference line and the arrowed line as two separate open
			// figures. It is frozen so it can be shared across threads and renders.
			if (BaseLine1 == null)
			{
				return null;
			}
			var streamGeometry = new StreamGeometry();
			using (StreamGeometryContext geometryContext = streamGeometry.Open())
			{
				geometryContext.BeginFigure(new Point(BaseLine1.X1, BaseLine1.Y1), false, false);
				geometryContext.LineTo(new Point(BaseLine1.X2, BaseLine1.Y2), true, true);
				if (NormalLine != null)
				{
					geometryContext.BeginFigure(new Point(NormalLine.X1, NormalLine.Y1), false, false);
					geometryContext.LineTo(new Point(NormalLine.X2, NormalLine.Y2), true, true);
				}
			}
			streamGeometry.Freeze();
			return streamGeometry;
		}

		/// <summary>
		/// Gets the name of the icon core.
		/// </summary>
		/// <returns></returns>
		protected override string GetIconNameCore()
		{
			return "OverlayCaliper";
		}

		/// <summary>
		/// Copies the geometry core.
		/// </summary>
		/// <param name="sourceElement">The source element.</param>
		protected override void CopyGeometryFromCore(GraphicElement sourceElement)
		{
			var element = sourceElement as CaliperGraphics;
			if (element != null)
			{
				if (element.BaseLine1 != null)
				{
					if (BaseLine1 == null)
					{
						BaseLine1 = new LineGraphics();
					}
					BaseLine1.CopyGeometryFrom(element.BaseLine1);
				}
				if (element.BaseLine2 != null)
				{
					if (BaseLine2 == null)
					{
						BaseLine2 = new LineGraphics();
					}
					BaseLine2.CopyGeometryFrom(element.BaseLine2);
				}
				if (element.NormalLine != null)
				{
					if (NormalLine == null)
					{
						NormalLine = new LineGraphics();
					}
					NormalLine.CopyGeometryFrom(element.NormalLine);
				}
			}
		}

		/// <summary>
		/// Copies all properties from core.
		/// </summary>
		/// <param name="sourceElement">The source element.</param>
		protected override void CopyAllPropertiesFromCore(GraphicElement sourceElement)
		{
			var element = sourceElement as CaliperGraphics;
			if (element != null)
			{
				DisplayId = sourceElement.DisplayId;
				ClassId = sourceElement.ClassId;
				GroupId = sourceElement.GroupId;
				Name = sourceElement.Name;
				UniqueName = sourceElement.UniqueName;
				TextCollection.CopyFrom(sourceElement.TextCollection);
				if (sourceElement.Metadata.ElementInfo != null)
				{
					Metadata.ElementInfo = sourceElement.Metadata.ElementInfo.Clone();
				}
				// Values already present are dropped, so the copy matches the source exactly.
				Metadata.AdditionalValues.Clear();
				// The source's list is locked while it is enumerated, so it is not changed while
				// being cloned.
				lock (sourceElement.Metadata.AdditionalValues)
				{
					foreach (var additionalValue in sourceElement.Metadata.AdditionalValues)
					{
						Metadata.AdditionalValues.Add((CombinedMetadata)additionalValue.Clone());
					}
				}

				IsMeasurementVisible = sourceElement.IsMeasurementVisible;

				CopyRenderPropertiesFrom(element, false);
				if (BaseLine1 == null)
				{
					BaseLine1 = new LineGraphics();
				}
				BaseLine1.CopyAllPropertiesFrom(element.BaseLine1);
				if (BaseLine2 == null)
				{
					BaseLine2 = new LineGraphics();
				}
				BaseLine2.CopyAllPropertiesFrom(element.BaseLine2);
				if (NormalLine == null)
				{
					NormalLine = new LineGraphics();
				}
				NormalLine.CopyAllPropertiesFrom(element.NormalLine);
			}
		}

		/// <summary>
		/// Copies the render properties from core.
		/// </summary>
		/// <param name="referenceElement">The reference element.</param>
		/// <param name="raisePropertyChangedEvent">if set to <c>true</c> [raise property changed event].</param>
		protected override void CopyRenderPropertiesFromCore(GraphicElement referenceElement, bool raisePropertyChangedEvent = false)
		{
			base.CopyRenderPropertiesFromCore(referenceElement, raisePropertyChangedEvent);

			CaliperGraphics srcLine = referenceElement as CaliperGraphics;
			if (srcLine != null)
			{
				if (BaseLine1 == null)
				{
					BaseLine1 = new LineGraphics();
				}
				BaseLine1.CopyRenderPropertiesFrom(srcLine.BaseLine1, false);
				if (BaseLine2 == null)
				{
					BaseLine2 = new LineGraphics();
				}
				BaseLine2.CopyRenderPropertiesFrom(srcLine.BaseLine2, false);
				if (NormalLine == null)
				{
					NormalLine = new LineGraphics();
				}
				NormalLine.CopyRenderPropertiesFrom(srcLine.NormalLine, false);
			}
		}

		/// <summary>
		/// Sets the measurement text core.
		/// </summary>
		protected override void SetMeasurementTextCore()
		{
			if (NormalLine != null)
			{
				NormalLine.MeasurementText = MeasurementText;
			}
		}

		/// <summary>
		/// Sets the measurement text without notification core.
		/// </summary>
		/// <param name="text">The text.</param>
		protected override void SetMeasurementTextWithoutNotificationCore(string text)
		{
			if (NormalLine != null)
			{
				NormalLine.SetMeasurementTextWithoutNotification(text);
			}
		}

		/// <summary>
		/// Enables the measurement text core.
		/// </summary>
		/// <param name="enable">if set to <c>true</c> [enable].</param>
		protected override void EnableMeasurementTextCore(bool enable)
		{
			if (NormalLine != null)
			{
				NormalLine.IsMeasurementVisible = enable;
				NormalLine.RelativeTextPosition = RelativeTextPosition;
			}
		}

		/// <summary>
		/// Enables the annotation text core.
		/// </summary>
		/// <param name="enable">if set to <c>true</c> [enable].</param>
		protected override void EnableAnnotationTextCore(bool enable)
		{
			GraphicElementText annotationTextElement = TextCollection.GetTextElement("Annotation");

			if (IsAnnotationVisible)
			{
				if ((annotationTextElement == null))
				{
					annotationTextElement = new GraphicElementText("Annotation", this);

					annotationTextElement.PositionType = GraphicElementText.TextPositionType.AlignPosition;
					// A new annotation moves the caliper text position to the top left.
					RelativeTextPosition = Graphics.RelativePosition.TopLeft;

					annotationTextElement.IsAlignEnable = true;
					annotationTextElement.IsMovable = true;
					annotationTextElement.IsEditable = false;

					TextCollection.Add(annotationTextElement);
				}
				// "[a]" is the format that shows the annotation.
				annotationTextElement.TextFormat = "[a]";
			}
			else
			{
				if ((annotationTextElement != null))
				{
					// Hiding clears the format but keeps the text element, so its position
					// survives being shown again.
					annotationTextElement.TextFormat = string.Empty;
				}
			}
		}

		/// <summary>
		/// Called when caliper graphics property changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The e.</param>
		private void OnCaliperGraphicsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			ResyncProperty(e.PropertyName, BaseLine1);
			ResyncProperty(e.PropertyName, BaseLine2);
			ResyncProperty(e.PropertyName, NormalLine);
		}

		private void CreateCaliper(double dx, double dy)
		{
			if (BaseLine1 == null)
			{
				return;
			}
			if (NormalLine == null)
			{
				NormalLine = new LineGraphics();
			}
			Vector lvecN = new Vector(BaseLine1.X2 - BaseLine1.X1, BaseLine1.Y2 - BaseLine1.Y1);
			// Check if origin and end point of reference line is the same. If this is the case the angle between vectors calculation
			// is not possible. If this is the case adjust slightly the y position of the end point to get small vector for reference line.
			if (lvecN.X == 0 && lvecN.Y == 0)
			{
				BaseLine1.Y2 = BaseLine1.Y2 + 0.1;
				lvecN.Y = 0.000001;
			}
			lvecN.Normalize();

			// This is the start of the arrowed line, dx units along the reference direction from
			// the reference start. A negative dx places it before the start.
			Vector lvecM1 = Vector.Multiply(dx, lvecN);

			NormalLine.X1 = BaseLine1.X1 + lvecM1.X;
			NormalLine.Y1 = BaseLine1.Y1 + lvecM1.Y;

			// The direction is turned +90° or -90° depending on the sign of dy. Example: direction
			// (1,0) with dy = 5 gives angle π/2, a perpendicular of (0,1), and an arrowed line
			// from its start to start+(0,5). With dy = 0 the angle is 0 and the arrowed line
			// collapses to a point.
			double angle = Math.PI * Math.Sign(dy) / 2;

			Vector lvecM2 = new Vector
			{
				X = lvecN.X * Math.Cos(angle) - lvecN.Y * Math.Sin(angle),
				Y = lvecN.X * Math.Sin(angle) + lvecN.Y * Math.Cos(angle)
			};
			lvecM2.Normalize();

			NormalLine.X2 = NormalLine.X1 + lvecM2.X * Math.Abs(dy);
			NormalLine.Y2 = NormalLine.Y1 + lvecM2.Y * Math.Abs(dy);

			// The parallel line is always replaced by a new instance. Its setter unhooks the
			// handler from the old instance.
			BaseLine2 = new LineGraphics();

			Point p1;
			Point p1_1;
			// The parallel line passes through the end of the arrowed line at distance |dy| from
			// the reference line.
			GeometryHelper.ParallelLineDistance(new Point(BaseLine1.X1, BaseLine1.Y1), new Point(BaseLine1.X2, BaseLine1.Y2), new Point(NormalLine.X2, NormalLine.Y2), Math.Abs(dy), out p1,
			out p1_1);


			BaseLine2.X1 = p1.X;
			BaseLine2.Y1 = p1.Y;

			BaseLine2.X2 = p1_1.X;
			BaseLine2.Y2 = p1_1.Y;
		}

		private void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Geometry changes of any line are re-raised so the caliper redraws and updates its
			// handles.
			if (e.PropertyName == "Geometry")
			{
				OnPropertyChanged("Geometry");
			}

			// Text placement chosen on the arrowed line is mirrored onto the caliper. The
			// caliper's own change handler then pushes it to the other lines.
			if (sender == NormalLine)
			{
				if (e.PropertyName == "TextAlignmentMode")
				{
					TextAlignmentMode = NormalLine.TextAlignmentMode;
				}
				else if (e.PropertyName == "RelativeTextPosition")
				{
					RelativeTextPosition = NormalLine.RelativeTextPosition;
				}
			}
		}

		#endregion
	}
}

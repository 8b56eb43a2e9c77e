/*
 * Models a measurement overlay built from three line parts: NormalLine, BaseLine1 and BaseLine2.
 * Points flattens these parts into a point list and also rebuilds them from one, so the getter and
 * setter must agree on the order: normal line start and end, then each base line end before start.
 * Handles are collected from each part and re-owned by this element, followed by a move handle
 * around the whole outline and then text handles. Rendering draws the normal line itself and, when
 * both base lines exist, extension lines lengthened in proportion to the line pen's thickness.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.SharedPatterns;

namespace Zenlelio.Micro.Graphics;

[GraphicElement(nameof(LengthGraphics), "Overlay", "Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayLength",
	FeatureGroup.Line, FeatureGroup.Image)]
public class LengthGraphics : CaliperGraphics
{
	[LocalizationKeyConstant(GroupKey = "GraphicElement")]
	private const string TheCategory = nameof(LengthGraphics);
	/// <summary>
	/// Backing list for Points; the getter refills it from the current lines and returns it as
	/// stored only when none of the three lines exists.
	/// </summary>
	private ObservablePointCollection points;

	public LengthGraphics() : base(nameof(LengthGraphics))
	{
		SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines | GraphicElementMetadata.GraphicElementFeatures.HasText | GraphicElementMetadata.GraphicElementFeatures.HasLineBegin | GraphicElementMetadata.GraphicElementFeatures.HasLineEnd));
		LineBeginStyle = NormalLine.LineBeginStyle;
		LineEndStyle = NormalLine.LineEndStyle;
	}

	public ObservablePointCollection Points
	{
		get
		{
			points ??= [];
			// Any existing line causes a full rebuild, so edits made to the returned list are lost
			// on the next read.
			if (NormalLine != null || BaseLine1 != null || BaseLine2 != null)
			{
				points.Clear();
				if (NormalLine != null)
				{
					points.Add(new(NormalLine.X1, NormalLine.Y1));
					points.Add(new(NormalLine.X2, NormalLine.Y2));
				}
				if (BaseLine1 != null)
				{
					// Base lines are written end first (X2,Y2 then X1,Y1); the setter undoes this
					// by reading index 3 into X1 and index 2 into X2, so change both orders
					// together.
					points.Add(new(BaseLine1.X2, BaseLine1.Y2));
					points.Add(new(BaseLine1.X1, BaseLine1.Y1));
				}
				if (BaseLine2 != null)
				{
					points.Add(new(BaseLine2.X2, BaseLine2.Y2));
					points.Add(new(BaseLine2.X1, BaseLine2.Y1));
				}
			}
			return points;
		}
		set
		{
			if (points != value)
			{
				points = value;
				// Only 4 to 6 points rebuild the lines: 4 or 5 give NormalLine and BaseLine1 and
				// clear BaseLine2, while 6 also builds BaseLine2 from indices 4 and 5. Any other
				// count, or null, only stores the list and leaves the existing lines alone.
				if (points != null && points.Count >= 4 && points.Count <= 6)
				{
					NormalLine = new LineGraphics();
					BaseLine1 = new LineGraphics();
					BaseLine2 = points.Count >= 6 ? new LineGraphics() : null;
					// RenderAdornerLayerCore draws a part's non-negative handle only if its index
					// is listed in that part's VisibleHandles, so only handle 0 of the new normal
					// line shows.
					NormalLine.VisibleHandles.Add(0);
					NormalLine.X1 = points[0].X;
					NormalLine.Y1 = points[0].Y;
					NormalLine.X2 = points[1].X;
					NormalLine.Y2 = points[1].Y;
					BaseLine1.X1 = points[3].X;
					BaseLine1.Y1 = points[3].Y;
					BaseLine1.X2 = points[2].X;
					BaseLine1.Y2 = points[2].Y;
					if (BaseLine2 != null)
					{
						BaseLine2.X1 = points[5].X;
						BaseLine2.Y1 = points[5].Y;
						BaseLine2.X2 = points[4].X;
						BaseLine2.Y2 = points[4].Y;
					}
				}
				OnPropertyChanged(nameof(Geometry));
				OnVisualPropertyChanged(nameof(Points));
			}
		}
	}

	protected override HandleCollection GetHandlesCore()
	{
		HandleCollection handles = [];

		// Add normal line handles.
		if (NormalLine != null)
		{
			NormalLine.HandleSize = HandleSize;
			HandleCollection normalHandles = NormalLine.GetHandles();
			foreach (Handle handle in normalHandles)
			{
				handle.OwnerParent = this;
				handles.Add(handle);
			}
		}

		// Add base line 1 handles.
		if (BaseLine1 != null)
		{
			BaseLine1.HandleSize = HandleSize;
			HandleCollection baseHandles1 = BaseLine1.GetHandles();
			foreach (Handle handle in baseHandles1)
			{
				handle.OwnerParent = this;
				handles.Add(handle);
			}
		}

		// Add base line 2 handles.
		if (BaseLine2 != null)
		{
			BaseLine2.HandleSize = HandleSize;
			HandleCollection baseHandles2 = BaseLine2.GetHandles();
			foreach (Handle handle in baseHandles2)
			{
				handle.OwnerParent = this;
				handles.Add(handle);
			}
		}

		// Add move handle.
		Geometry geometry = GetGeometry();
		if (geometry != null)
		{
			// The move handle's hit area is the outline widened by a pen twice HandleSize wide;
			// for example, a HandleSize of 4 gives an 8-wide band along every line.
			geometry = geometry.GetWidenedPathGeometry(new System.Windows.Media.Pen(Stroke, HandleSize * 2));
			handles.Add(new(this, 0, geometry, MoveCursor));
		}

		// Add text handles.
		int textIndex = 0;
		foreach (GraphicElementText text in TextCollection)
		{
			// Each text gets its position in TextCollection as its handle index.
			text.AddTextHandles(handles, textIndex);
			textIndex++;
		}
		return handles;
	}

	protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
	{
		if (NormalLine != null)
		{
			NormalLine.Render(drawingContext, renderContext);
		}
		// Extension lines need both base lines, so with only BaseLine1 (4 or 5 points) nothing is
		// drawn here beyond the normal line.
		if (BaseLine1 != null && BaseLine2 != null)
		{
			Pen normalPen = GetLinePen(renderContext);
			Pen linePen = null;
			double additionalLength = 0;
			if (normalPen != null)
			{
				// Extension lines use half the line pen's thickness and overshoot by three
				// thicknesses; for example, a 2-wide pen gives 1-wide lines stretched 6 units
				// further. Without a pen they get a null pen and no extra length.
				linePen = new(normalPen.Brush, 0.5 * normalPen.Thickness);
				additionalLength = normalPen.Thickness * 3;
			}
			drawingContext.DrawGeometry(Stroke, linePen, GetExtensionLineGeometry(drawingContext, renderContext, additionalLength));
		}
	}

	protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
	{
		HandleCollection handles = GetHandles();
		if (handles != null)
		{
			Brush brush = SharedResources.HandleBrush;
			Pen handlePen = GetHandlePen(renderContext);
			foreach (Handle handle in handles)
			{
				// The cast throws if a handle's OwnerContext is not a boxed int. Negative indices
				// are always drawn.
				int index = (int)handle.OwnerContext;
				if (index < 0 || handle.Owner == BaseLine1 && BaseLine1.VisibleHandles.Contains(index) ||
					handle.Owner == BaseLine2 && BaseLine2.VisibleHandles.Contains(index) ||
					handle.Owner == NormalLine && NormalLine.VisibleHandles.Contains(index))
				{
					handle.Render(drawingContext, brush, handlePen);
				}
			}
		}
	}

	protected override void InitCore(Point startPoint)
	{
		// A new element starts as a zero-length normal line at the press point; the base lines are
		// not touched here.
		NormalLine = new LineGraphics();
		NormalLine.X1 = startPoint.X;
		NormalLine.Y1 = startPoint.Y;
		NormalLine.X2 = startPoint.X;
		NormalLine.Y2 = startPoint.Y;
	}

	protected override string GetIconNameCore()
	{
		return "OverlayLength";
	}

	protected override Geometry GetGeometryCore()
	{
		// With no normal line the result is null, even if base lines exist.
		if (NormalLine == null)
		{
			return null;
		}
		StreamGeometry geometry = new StreamGeometry();
		using (StreamGeometryContext context = geometry.Open())
		{
			// Each line is its own open, unfilled figure, so no segment joins the lines to one
			// another.
			context.BeginFigure(new(NormalLine.X1, NormalLine.Y1), false, false);
			context.LineTo(new(NormalLine.X2, NormalLine.Y2), true, true);
			if (BaseLine1 != null)
			{
				context.BeginFigure(new(BaseLine1.X1, BaseLine1.Y1), false, false);
				context.LineTo(new(BaseLine1.X2, BaseLine1.Y2), true, true);
			}
			if (BaseLine2 != null)
			{
				context.BeginFigure(new(BaseLine2.X1, BaseLine2.Y1), false, false);
				context.LineTo(new(BaseLine2.X2, BaseLine2.Y2), true, true);
			}
		}
		// Freezing makes the returned geometry unmodifiable.
		geometry.Freeze();
		return geometry;
	}

	private Geometry GetExtensionLineGeometry(DrawingContext drawingContext, RenderContext renderContext, double additionalLength)
	{
		Vector vector = new(BaseLine1.X2 - BaseLine1.X1, BaseLine1.Y2 - BaseLine1.Y1);
		// Scaling by 1 + additionalLength / length makes the line exactly additionalLength longer
		// from the same start point; for example, a 30-long line with 6 extra gets a factor of 1.2
		// and becomes 36.
		vector = Vector.Multiply(vector, 1 + additionalLength / vector.Length);
		Geometry geometry1 = new LineGeometry(new(BaseLine1.X1, BaseLine1.Y1), new(BaseLine1.X1 + vector.X, BaseLine1.Y1 + vector.Y));
		vector = new(BaseLine2.X2 - BaseLine2.X1, BaseLine2.Y2 - BaseLine2.Y1);
		vector = Vector.Multiply(vector, 1 + additionalLength / vector.Length);
		Geometry geometry2 = new LineGeometry(new(BaseLine2.X1, BaseLine2.Y1), new(BaseLine2.X1 + vector.X, BaseLine2.Y1 + vector.Y));
		GeometryGroup group = new();
		if (geometry1 != null)
		{
			group.Children.Add(geometry1);
		}
		if (geometry2 != null)
		{
			group.Children.Add(geometry2);
		}
		return group;
	}
}

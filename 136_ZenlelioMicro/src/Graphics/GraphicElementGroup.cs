using System.Windows.Media;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Reflection;
using System.ComponentModel;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Graphics
{
	/// <summary>The graphic element group is a graphic element that will contain other graphic elements</summary>
	public class GraphicElementGroup : GraphicElement
	{
		[LocalizationKeyConstant(GroupKey = "GraphicElement")]
		private const string TheCategory = "GraphicElementGroup";

		/// <summary>Initializes a new instance of the <see cref="GraphicElementGroup"/> class.</summary>
		public GraphicElementGroup() : this(TheCategory)
		{
		}

		private GraphicElementCollection children = new GraphicElementCollection();

		/// <summary>Initializes a new instance of the <see cref="GraphicElementGroup"/> class.</summary>
		/// <param name="category">The category.</param>
		protected GraphicElementGroup(string category) : base(category)
		{
			// Rotation is turned off for groups; children keep their own rotation, which is
			// applied in the combined geometry.
			IsRotationEnable = false;
		}

		/// <summary>Gets the graphic element children collection.</summary>
		public GraphicElementCollection Children
		{
			get
			{
				return children;
			}
		}

		/// <summary>Adds a graphic element to the group</summary>
		/// <param name="element">The graphic element.</param>
		public void AddChild(GraphicElement element)
		{
			// A change to any child property marks the group as modified. The handler is attached
			// even if the same element is added again.
			element.WeakPropertyChanged += OnChildPropertyChanged;
			children.Add(element);
		}

		/// <summary>Loads the properties for a derived class.</summary>
		/// <param name="st">The <see cref="IXStorage"/> to read the properties from.</param>
		protected override void LoadFromXmlCore(IXStorage st)
		{
		}

		/// <summary>Saves the properties for a derived class.</summary>
		/// <param name="st">The <see cref="IXStorage" /> to write the properties to.</param>
		protected override void SaveToXmlCore(IXStorage st)
		{
		}

		/// <summary>Draws the graphic element object to the drawingContext.</summary>
		/// <param name="drawingContext">Context of the drawing.</param>
		/// <param name="renderContext"></param>
		protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
		{
		}

		/// <summary>Renders the graphic element adorners.</summary>
		/// <param name="drawingContext">Context of the drawing.</param>
		/// <param name="renderContext"></param>
		protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
		{
		}

		/// <summary>Returns the handles of the graphic element object.</summary>
		/// <returns>The HandleCollection for this graphicElement</returns>
		protected override HandleCollection GetHandlesCore()
		{
			// Handles are gathered from all children in order; children that return no handles are
			// skipped.
			HandleCollection handles = new HandleCollection();
			foreach (GraphicElement element in children)
			{
				HandleCollection handleElements = element.GetHandles();
				if (handleElements != null)
				{
					foreach (Handle handle in handleElements)
					{
						handles.Add(handle);
					}
				}
			}
			return handles;
		}

		/// <summary>Checks to see if a rect overlaps the graphic element.</summary>
		/// <param name="rect">The rectangle to test.</param>
		/// <returns>True if rect overlaps with an area of the graphic element, False otherwise.</returns>
		protected override bool IntersectsRectCore(RotatedRect rect)
		{
			// Always false, so a rectangle never hits the group itself; hit tests have to work on
			// the children.
			return false;
		}

		/// <summary>Gets the geometry.</summary>
		/// <returns>A new geometry.</returns>
		protected override Geometry GetGeometryCore()
		{
			// The group outline is the union of the children outlines, each with its rotation
			// applied.
			GeometryGroup group = new GeometryGroup();
			foreach (GraphicElement element in children)
			{
				Geometry geometry = element.GetGeometry();
				if (geometry != null)
				{
					if (element.Rotation != 0.0)
					{
						Transform trans = element.GetRotateTransform(false);
						// A frozen geometry cannot take a new transform, so a clone is changed and
						// frozen again. An unfrozen geometry is changed in place and keeps the
						// rotation afterwards.
						if(geometry.IsFrozen)
						{
							geometry = geometry.Clone();
							geometry.Transform = trans;
							geometry.Freeze();
						}
						else
						{
							geometry.Transform = trans;
						}
					}
					group.Children.Add(geometry);
				}
			}
			return group;
		}

		private void OnChildPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			SetModified();
		}
	}
}

using System;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Reflection;
using LineGeometry = System.Windows.Media.LineGeometry;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// The reference point graphic element type registration.
    /// </summary>
    [GraphicElement(GraphicElement.ReferencePointGraphicsName, GraphicElement.OverlayCategory)]
    public class ReferencePointGraphics : GraphicElement
    {
        /// <summary>
        /// THE CATEGORY
        /// </summary>
        [LocalizationKeyConstant(GroupKey = GraphicElement.GraphicElementGroup)]
        private const string TheCategory = GraphicElement.ReferencePointGraphicsName;

        /// <summary>
        /// CenterX
        /// </summary>
        private double centerX;

        /// <summary>
        /// CenterY
        /// </summary>
        private double centerY;

        /// <summary>
        /// CrossSize
        /// </summary>
        private double crossSize;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferencePointGraphics"/> class.
        /// </summary>
        public ReferencePointGraphics()
            : base("ReferencePointGraphics")
        {
            SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.HasLines | GraphicElementMetadata.GraphicElementFeatures.HasFill));
            crossSize = 100;
        }

        public double CenterX
        {
            get
            {
                return centerX;
            }
            set
            {
                // The change test is an exact inequality, since double.Epsilon is the smallest
                // positive double. Any real change raises Geometry and then the visual change.
                if (Math.Abs(centerX - value) > double.Epsilon)
                {
                    centerX = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("CenterX");
                }
            }
        }

        public double CenterY
        {
            get
            {
                return centerY;
            }
            set
            {
                if (Math.Abs(centerY - value) > double.Epsilon)
                {
                    centerY = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("CenterY");
                }
            }
        }

        public double CrossSize
        {
            get
            {
                return crossSize;
            }
            set
            {
                // The >= test fires even when the values are equal, so every set raises Geometry
                // and a visual change.
                if (Math.Abs(crossSize - value) >= double.Epsilon)
                {
                    crossSize = value;
                    OnPropertyChanged("Geometry");
                    OnVisualPropertyChanged("CrossSize");
                }
            }
        }

        /// <summary>
        /// Scales the image transform.
        /// </summary>
        /// <param name="scale">The scale.</param>
        public override void ScaleImageTransform(double scale)
        {
            base.ScaleImageTransform(scale);
            // The centre goes through the setters so that Geometry notifications fire. CrossSize
            // is not scaled.
            CenterX *= scale;
            CenterY *= scale;
        }

        /// <summary>
        /// Loads the element from XML storage.
        /// </summary>
        /// <param name="st">The element in XML storage.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            // Only the centre is persisted. CrossSize is not saved, so a loaded element keeps its
            // constructed size of 100. A missing Geometry node leaves the current centre.
            IXStorage polygonStorage = st.GetElement("Geometry");
            if (polygonStorage != null)
            {
                this.CenterX = polygonStorage.GetElementValue("CenterX", this.CenterX);
                this.CenterY = polygonStorage.GetElementValue("CenterY", this.CenterY);
            }
        }

        /// <summary>
        /// Saves this element to the XML storage.
        /// </summary>
        /// <param name="st">The element in XML storage.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            IXStorage polygonStorage = st.OpenElement("Geometry");
            if (polygonStorage != null)
            {
                polygonStorage.AddElementValue("CenterX", this.CenterX);
                polygonStorage.AddElementValue("CenterY", this.CenterY);
            }
        }

        /// <summary>
        /// Renders the element with the given context.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="renderContext">The context for the rendering settings.</param>
        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            Geometry geometry = GetGeometry();

            if (geometry != null)
            {
                // A stroke thickness of zero falls back to the hairline width.
                drawingContext.DrawGeometry(GetFillBrush(), GetLinePen(Math.Abs(StrokeThickness) < double.Epsilon ? HairlineThickness : StrokeThickness), geometry);
            }
        }

        /// <summary>
        /// Gets the handles.
        /// </summary>
        protected override HandleCollection GetHandlesCore()
        {
            // The single move handle is a circle whose radius equals the cross arm length, so the
            // whole cross area drags it.
            var rect = new Rect(CenterX - crossSize, CenterY - crossSize, 2 * crossSize, 2 * crossSize);
            var collection = new HandleCollection {new Handle(this, 0, new EllipseGeometry(rect), MoveCursor)};
            return collection;
        }

        /// <summary>
        /// Starts the resize or drag operation from a initial point.
        /// </summary>
        /// <param name="startPoint">The start point in image coordinates.</param>
        protected override void InitCore(Point startPoint)
        {
            // The fields are written directly, bypassing the setters. Only CenterX and CenterY are
            // raised, not Geometry.
            centerX = startPoint.X;
            centerY = startPoint.Y;
            OnPropertyChanged("CenterX");
            OnPropertyChanged("CenterY");
        }

        protected override string GetIconNameCore()
        {
            return "OverlayCross";
        }

        /// <summary>
        /// Gets the geometry.
        /// </summary>
        protected override Geometry GetGeometryCore()
        {
            // Each arm extends crossSize on both sides of the centre, so the cross spans 2 ×
            // crossSize. Freezing makes the returned geometry immutable.
            var geometryGroup = new GeometryGroup();

            geometryGroup.Children.Add(new LineGeometry(new Point(CenterX - crossSize, CenterY), new Point(CenterX + crossSize, CenterY)));
            geometryGroup.Children.Add(new LineGeometry(new Point(CenterX, CenterY - crossSize), new Point(CenterX, CenterY + crossSize)));
            geometryGroup.Freeze();

            return geometryGroup;
        }

        /// <summary>
        /// Copies the geometry from.
        /// </summary>
        /// <param name="sourceElement">The source element.</param>
        protected override void CopyGeometryFromCore(GraphicElement sourceElement)
        {
            var sourceCrossGraphics = sourceElement as ReferencePointGraphics;
            if (sourceCrossGraphics == null)
            {
                return;
            }

            // The fields are set directly, so no change notification is raised. CrossSize is not
            // copied.
            centerX = sourceCrossGraphics.CenterX;
            centerY = sourceCrossGraphics.CenterY;
        }
    }
}

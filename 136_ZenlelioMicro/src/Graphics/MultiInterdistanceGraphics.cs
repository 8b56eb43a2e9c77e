/*
 * Serializes and edits a multi-distance measurement built from a base line plus collections of
 * normal lines and base lines. Loading reads only a point string and then restyles the sub-lines
 * from the parent; saving writes only that same point string. Handles are gathered from all
 * sub-lines and re-parented to this element. They are followed by one move handle over the widened
 * outline and by the text handles. Handle updates, adorner rendering and transforms are also
 * forwarded to the sub-lines.
 */
namespace Zenlelio.Micro.Graphics
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Media;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    [GraphicElement(
        "MultiInterdistanceGraphics", 
        "Overlay", 
        @"Zenlelio.Micro.ResourcePool;Zenlelio.Micro.Resources.Icons.OverlayMultiDistance", 
        FeatureGroup.Lines, 
        FeatureGroup.Image)]
    public class MultiInterdistanceGraphics : MultiDistanceGraphics
    {
        #region Static Fields

        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string TheCategory = "MultiInterdistanceGraphics";

        #endregion

        #region Constructors and Destructors

        public MultiInterdistanceGraphics()
        {
            this.Category = TheCategory;
            // Keeps the vertical part of the inherited text position and forces the horizontal
            // part to Center.
            this.RelativeTextPosition = RelativePositionHelper.VerticalPart(this.RelativeTextPosition) | RelativePosition.Center;
        }

        #endregion

        #region Methods

        protected override void LoadFromXmlCore(IXStorage st)
        {
            var geometry = st.GetElement("Geometry");
            if (geometry != null)
            {
                string points = geometry.GetAttributeValue("Points", string.Empty);
                var col = new ObservablePointCollection();
                // The loops below run after Points is assigned and restyle whatever lines
                // NormalLines and BaseLines hold at that moment.
                this.Points = PropertyConverter.GetPointCollectionFromInvariantString(points, col);
                foreach (LineGraphics line in this.NormalLines)
                {
                    line.CopyRenderPropertiesFrom(this, false);
                    // Normal lines show their measurement only when the parent does, while base
                    // lines always hide theirs. Both kinds keep only handle 0 visible.
                    line.IsMeasurementVisible = this.IsMeasurementVisible;
                    line.VisibleHandles.Clear();
                    line.VisibleHandles.Add(0);
                }

                foreach (LineGraphics line in this.BaseLines)
                {
                    line.CopyRenderPropertiesFrom(this, false);
                    line.IsMeasurementVisible = false;
                    line.VisibleHandles.Clear();
                    line.VisibleHandles.Add(0);
                }
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // Only the point string is stored under Geometry. Sub-line render settings are not
            // written, because LoadFromXmlCore copies them from the parent again.
            IXStorage element = st.OpenElement("Geometry");
            string points = PropertyConverter.GetInvariantStringFromPointCollection(this.Points);
            element.SetAttributeValue("Points", points);
        }

        /// <summary>
        ///  Gets the handles of all lines together with the move and text handles
        /// <see cref="LineGraphics.GetHandlesCore()"/>
        /// </summary>
        /// <returns>Collection of handles</returns>
        protected override HandleCollection GetHandlesCore()
        {
            // Result order is: the single base line's handles, the normal-line handles, the
            // base-lines handles, the move handle, then the text handles. Every handle taken from
            // a sub-line gets this element as OwnerParent.
            var handles = new HandleCollection();
            if (this.BaseLine != null)
            {
                var pointHandles = this.BaseLine.GetHandles();
                foreach (Handle h in pointHandles)
                {
                    h.OwnerParent = this;
                    handles.Add(h);
                }
            }

            foreach (var line in this.NormalLines)
            {
                var pointHandles = line.GetHandles();
                foreach (Handle h in pointHandles)
                {
                    h.OwnerParent = this;
                    handles.Add(h);
                }
            }

            foreach (var line in this.BaseLines)
            {
                var pointHandles = line.GetHandles();
                foreach (Handle h in pointHandles)
                {
                    h.OwnerParent = this;
                    handles.Add(h);
                }
            }

            Geometry geometry = this.GetGeometry();

            if (geometry != null)
            {
                // Widening with a pen twice the handle size gives a band reaching HandleSize on
                // each side of the outline. With HandleSize 5, the move area is 10 units wide,
                // centred on the lines.
                geometry = geometry.GetWidenedPathGeometry(new Pen(this.Stroke, this.HandleSize * 2));
                handles.Add(new Handle(this, 0, geometry, MoveCursor));
            }

            // Create text handles
            int index = 0;
            foreach (GraphicElementText text in this.TextCollection)
            {
                // Each text receives its zero-based position in TextCollection.
                text.AddTextHandles(handles, index);
                index++;
            }

            return handles;
        }

        protected override void UpdateHandlesCore(RenderContext renderContext)
        {
            // The base lines refresh their handles here before the base class performs its own
            // update.
            foreach (LineGraphics line in this.BaseLines)
            {
                line.UpdateHandles(renderContext);
            }
            
            base.UpdateHandlesCore(renderContext);
        }
        protected override void RenderAdornerLayerCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            base.RenderAdornerLayerCore(drawingContext, renderContext);

            foreach (var line in this.BaseLines)
            {
                line.RenderAdornerLayer(drawingContext, renderContext);
            }
        }

        protected override void TransformCore(Transform transform)
        {
            // The same transform is applied to the single base line, every base line and every
            // normal line, which keeps their relative layout. SetModified then flags the change
            // once, after all lines have moved.
            this.BaseLine.Transform(transform);

            foreach (var line in this.BaseLines)
            {
                line.Transform(transform);
            }

            foreach (var line in this.NormalLines)
            {
                line.Transform(transform);
            }

            this.SetModified();
        }

        #endregion
    }
}

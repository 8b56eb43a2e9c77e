/*
 * Draws a set of child geometries as one overlay. Each child is outlined with the element's line
 * pen unless its bounding rectangle appears in SelectedGeometries, in which case it gets a thicker
 * yellow pen. The constructor makes the element a fixed layer: handles hidden, rotation and moving
 * off, no feature metadata, and DoesModificationAffectDocumentSaving set to false. Deselecting the
 * element empties the selection list, so the next render draws every child with the normal pen.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Graphics
{
    [GraphicElement("MultiGeometryRectangleGraphics", "Overlay")]
    public class MultiGeometryRectangleGraphics : RectangleGraphics
    {
        #region Fields

        [LocalizationKeyConstant(GroupKey = "GraphicElement")]
        private const string TheCategory = "MultiGeometryRectangleGraphics";

        /// <summary>
        /// Bounding rectangles of the children to highlight. RenderCore matches a child by exact
        /// Rect equality between its Bounds and an entry of this list.
        /// </summary>
        private IList<Rect> selectedGeometries;

        private ObservableCollection<Geometry> children;

        /// <summary>
        /// Cached highlight pen. It stays null until InitializeSelectionPen first runs during a
        /// render.
        /// </summary>
        private Pen selectionPen;

        #endregion

        #region Contructors

        public MultiGeometryRectangleGraphics() : base("MultiGeometryRectangleGraphics")
        {
            this.Fill = Brushes.Transparent;
            this.DoesModificationAffectDocumentSaving = false;
            this.HandleVisibility = Visibility.Hidden;
            this.StrokeZoomWithImage = false;
            this.IsRotationEnable = false;
            this.IsMovingEnabled = false;
            this.HandleVisibility = Visibility.Hidden;
            this.SetMetadata(new GraphicElementMetadata(GraphicElementMetadata.GraphicElementFeatures.None));

            // Subscribed for the element's lifetime. The handler empties the current list in place
            // rather than replacing it, so no property change is raised.
            this.Unselected += this.OnUnselected;

            this.selectedGeometries = new List<Rect>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets child geometries
        /// </summary>
        public ObservableCollection<Geometry> Children
        {
            get
            {
                // The getter creates the collection lazily without raising a change notification;
                // only the setter notifies.
                if (this.children == null)
                {
                    this.children = new ObservableCollection<Geometry>();

                }

                return this.children;
            }
            set
            {
                this.children = value;
                this.OnThisPropertyChanged("Children");
            }
        }

        public IList<Rect> SelectedGeometries
        {
            get
            {
                return this.selectedGeometries;
            }
            set
            {
                this.selectedGeometries = value;
                this.OnThisPropertyChanged("SelectedGeometries");
            }
        }

        #endregion

        #region Methods

        protected override void RenderCore(DrawingContext drawingContext, RenderContext renderContext)
        {
            // Reads through the property, so Children is created if it was not read or set before
            // the first render.
            if (this.Children.Any())
            {
                var unselectedGroup = new GeometryGroup();
                // Children whose Bounds are not in the selection list go into the group drawn with
                // the ordinary line pen. List Contains uses Rect equality, so a child bounded by
                // (0, 0, 10, 10) matches only an entry with exactly those four values.
                var selectedGeometries = this.children.Where(child => !this.selectedGeometries.Contains(child.Bounds)).ToList();
                unselectedGroup.Children = new GeometryCollection(selectedGeometries);

                var selectedGroup = new GeometryGroup();
                // The complement of the previous filter: children whose Bounds do match are
                // collected for the highlight pen, so each child lands in exactly one of the two
                // groups.
                var unselectedGeometries = this.children.Where(child => this.selectedGeometries.Contains(child.Bounds)).ToList();
                selectedGroup.Children = new GeometryCollection(unselectedGeometries);

                drawingContext.DrawGeometry(this.Fill, this.GetLinePen(renderContext), unselectedGroup);

                // The highlighted group is drawn second, so its outlines paint over normal
                // outlines where the two overlap.
                this.InitializeSelectionPen(renderContext);
                drawingContext.DrawGeometry(this.Fill, this.selectionPen, selectedGroup);
            }
        }

        protected override string GetIconNameCore()
        {
            return IconNameString;
        }

        protected override void UpdateHandleSizeCore(bool handleSizeReset)
        {
        }

        private void OnUnselected(object sender, EventArgs eventArgs)
        {
            this.SelectedGeometries.Clear();
        }

        private void InitializeSelectionPen(RenderContext renderContext)
        {
            if (this.selectionPen == null)
            {
                // Cloned so that setting thickness and brush leaves the pen from GetLinePen
                // untouched. The field is filled only once, so later stroke changes don't reach
                // the highlight pen.
                this.selectionPen = this.GetLinePen(renderContext).Clone();
                this.selectionPen.Thickness = 2.0;
                this.selectionPen.Brush = new SolidColorBrush(Colors.Yellow);
            }
        }

        #endregion
    }
}

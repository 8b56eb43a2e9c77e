using calnera.browser.drawing;
using Drawing = System.Drawing;

namespace calnera.objectstoreui.tools
{
    /// <summary>
    /// Editable Rectangle Figure for the 3D region tool
    /// </summary>
    class RegionPreviewFigure : RectangleAnnotationFigure
    {
        /// <summary>
        /// Starts hidden and selected, so it shows only once bounds are set and its handles can be
        /// used when shown.
        /// </summary>
        public RegionPreviewFigure() : base(0)
        {
            ForegroundColor = ObjectToolsFigureStyle.Current.SelectionOutlineColor;
            LineWidth = 2f;
            EditMode = ObjectEditMode.EditWhenSelected;
            Visible = false;
            Selected = true;
        }

        public override void Resize(Drawing.Rectangle region)
        {
            base.Resize(region);

            // only show when a rectangle has been created
            Visible = !Bounds.IsEmpty;
        }
    }
}

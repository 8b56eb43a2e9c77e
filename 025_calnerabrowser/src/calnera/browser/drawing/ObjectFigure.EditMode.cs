using System;
using System.Drawing;

namespace calnera.browser.drawing
{
    /// <summary>How far the user may edit (resize) an object figure with the mouse.</summary>
    public enum ObjectEditMode
    {
        NotEditable,
        /// <summary>Editable while the figure is selected.</summary>
        EditWhenSelected,
        All
    }

    public abstract partial class ObjectFigure
    {
        private ObjectEditMode m_editMode = ObjectEditMode.NotEditable;

        /// <summary>Whether (and when) the figure's box can be resized: any mode but NotEditable makes it resizable.</summary>
        public ObjectEditMode EditMode
        {
            get { return m_editMode; }
            set
            {
                m_editMode = value;
                SetResizable(value != ObjectEditMode.NotEditable);
            }
        }

        /// <summary>Whether the mouse may edit the figure now: always, or only while it is selected.</summary>
        public bool IsEditable => m_editMode == ObjectEditMode.All || (m_editMode == ObjectEditMode.EditWhenSelected && Selected);

        /// <summary>Spans the figure's box between the two corners, in whatever order they are given.</summary>
        public void SetBounds(Point corner1, Point corner2)
        {
            ObjectBounds = Rectangle.FromLTRB(Math.Min(corner1.X, corner2.X), Math.Min(corner1.Y, corner2.Y),
                Math.Max(corner1.X, corner2.X), Math.Max(corner1.Y, corner2.Y));
        }
    }
}

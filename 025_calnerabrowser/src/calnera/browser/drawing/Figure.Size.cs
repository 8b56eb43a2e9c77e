using System.Drawing;

namespace calnera.browser.drawing
{
    public abstract partial class Figure
    {
        /// <summary>The size of the figure's bounds.</summary>
        public Size Size
        {
            get { return Bounds.Size; }
        }

        public void setSize(Size size)
        {
            setSize(size.Width, size.Height);
        }
    }
}

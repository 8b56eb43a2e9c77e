using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Media.Media3D;

namespace calnera.browser.scopefusion
{
    /// <summary>
    /// The volume fusion's 3D preview: draws its overlays' renderables with the view and
    /// projection onto the control (see <see cref="Renderable"/>).
    /// </summary>
    public class RenderingHost : UserControl
    {
        public RenderingHost()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        /// <summary>The background; empty means the control's BackColor.</summary>
        public Color ClearColor { get; set; }

        public List<Overlay> Overlays { get; } = new List<Overlay>();

        public Matrix3D View { get; set; } = Matrix3D.Identity;

        public Matrix3D Projection { get; set; } = Matrix3D.Identity;

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(ClearColor.IsEmpty ? BackColor : ClearColor);
            var canvas = new Canvas { Graphics = e.Graphics, Width = ClientSize.Width, Height = ClientSize.Height };
            foreach (Overlay overlay in Overlays)
                foreach (Renderable renderable in overlay.Renderables)
                    renderable.Render(canvas, View, Projection);
            base.OnPaint(e);
        }
    }
}

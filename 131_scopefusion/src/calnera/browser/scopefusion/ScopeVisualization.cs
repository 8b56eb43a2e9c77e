using System;
using System.Drawing;
using System.Linq;
using System.Windows.Media.Media3D;
using calnera.alignment;
using calnera.ImageAbstraction;

namespace calnera.browser.scopefusion
{
    /// <summary>
    /// Shows the base image set's box and the moving one's box where the registration's
    /// transformation puts it, seen from above and fitted into the rendering host.
    /// </summary>
    public class ScopeVisualization
    {
        private readonly RenderingHost m_host;
        private readonly Overlay m_overlay = new Overlay();

        public ScopeVisualization(RenderingHost host)
        {
            m_host = host;
            m_host.Overlays.Add(m_overlay);
        }

        public void Update(RegistrationDescriptor descriptor)
        {
            m_overlay.Renderables.Clear();
            if (descriptor?.BaseScope != null && descriptor.MovingScope != null)
            {
                RegistrationTransformation transformation = descriptor.Transformation;
                Matrix3D moving = transformation?.Matrix != null && transformation.Offset != null
                    ? ScopeFusionDialog.buildMatrix(descriptor.MovingScope, transformation.Offset, transformation.Matrix)
                    : Matrix3D.Identity;
                m_overlay.Renderables.Add(Box(descriptor.BaseScope, Matrix3D.Identity, Color.Gray));
                m_overlay.Renderables.Add(Box(descriptor.MovingScope, moving, Color.Orange));
                m_host.View = FitView();
            }
            m_host.Invalidate();
        }

        /// <summary>The image set's extent in physical units, placed by the transformation.</summary>
        private static Renderable Box(IImage5D image, Matrix3D transformation, Color color)
        {
            Rectangle bounds = image.Bounds.Bounds2D;
            PixelSize pixelSize = image.PixelSize;
            Renderable box = GeometryProvider.ProvideCube(1, false);
            box.Scaling = new Vector3D(Math.Max(bounds.Width - 1, 1) * pixelSize.X, Math.Max(bounds.Height - 1, 1) * pixelSize.Y, Math.Max(image.Bounds.SizeZ - 1, 1) * pixelSize.Z);
            Matrix3D place = Matrix3D.Identity;
            place.Translate(new Vector3D(bounds.X * pixelSize.X, bounds.Y * pixelSize.Y, 0));
            box.Transform = place * transformation;
            box.WireframeColor = color;
            box.SolidColor = Color.FromArgb(32, color);
            return box;
        }

        /// <summary>
        /// Centres the boxes' corners and scales them uniformly into 90% of the host; image rows
        /// run downwards.
        /// </summary>
        private Matrix3D FitView()
        {
            Point3D[] corners = m_overlay.Renderables.SelectMany(r => r.Vertices.Select(v =>
            {
                Matrix3D model = Matrix3D.Identity;
                model.Scale(r.Scaling);
                return (model * r.Transform).Transform(v);
            })).ToArray();
            double minX = corners.Min(p => p.X), maxX = corners.Max(p => p.X);
            double minY = corners.Min(p => p.Y), maxY = corners.Max(p => p.Y);
            double minZ = corners.Min(p => p.Z), maxZ = corners.Max(p => p.Z);
            double half = Math.Max(Math.Max(maxX - minX, maxY - minY), 1e-9) / 2;
            Matrix3D view = Matrix3D.Identity;
            view.Translate(new Vector3D(-(minX + maxX) / 2, -(minY + maxY) / 2, -(minZ + maxZ) / 2));
            view.Scale(new Vector3D(0.9 / half, -0.9 / half, 0.9 / half));
            return view;
        }
    }
}

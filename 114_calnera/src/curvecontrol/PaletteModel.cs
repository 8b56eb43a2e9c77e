/*
 * Model extension that draws a set of byte palettes as polylines over the shared viewport.
 * Palettes are painted in two passes so active ones lie on top of inactive ones, and SyncTo copies
 * one palette's values into all the others.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace calnera.curvecontrol
{
    public class PaletteModel : ModelExtensionBase
    {
        protected List<Palette> m_palettes;

        public PaletteModel()
            : base()
        {
            m_palettes = new List<Palette>();
        }

        public void AddPalette(Palette palette)
        {
            m_palettes.Add(palette);
        }

        private void RemovePalette(Palette palette)
        {
            m_palettes.Remove(palette);
        }

        public void Clear()
        {
            m_palettes.Clear();
        }

        /// <summary>
        /// A read-only wrapper over the live list, so later additions show through it.
        /// </summary>
        public ReadOnlyCollection<Palette> Palettes
        {
            get
            {
                return m_palettes.AsReadOnly();
            }
        }

        /// <summary>
        /// Copies by value through Palette.CopyFrom, so only the samples change, not flags or
        /// colours. An index outside the list throws ArgumentOutOfRangeException.
        /// </summary>
        public void SyncTo(int index)
        {
            Palette palette = m_palettes[index];
            foreach (Palette other in m_palettes)
            {
                if (other != palette)
                {
                    other.CopyFrom(palette);
                }
            }
        }

        public override void PaintExtension(PaintEventArgs e)
        {
            // Inactive palettes are drawn first so that the active ones, drawn in the second loop,
            // end up on top.
            foreach (Palette palette in m_palettes)
            {
                if (palette.Visible && !palette.Active)
                    PaintPalette(e, palette);
            }
            foreach (Palette palette in m_palettes)
            {
                if (palette.Visible && palette.Active)
                    PaintPalette(e, palette);
            }
        }

        protected virtual void PaintPalette(PaintEventArgs e, Palette palette)
        {
            List<Point> drawingPoints = palette.GetDrawingPoints(Base.Viewport);
            // DrawLines needs at least two points, so an empty palette, or a view that shows only
            // one sample, draws nothing.
            if (drawingPoints == null || drawingPoints.Count < 2)
            {
                return;
            }
            // Smoothing is raised only for this palette and restored afterwards, leaving the
            // Graphics as the next extension or tool expects it.
            System.Drawing.Drawing2D.SmoothingMode oldMode = e.Graphics.SmoothingMode;
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.PaintTopLine(e, drawingPoints.ToArray(), palette.Active, palette.Color);
            e.Graphics.SmoothingMode = oldMode;
        }

        protected virtual void PaintTopLine(PaintEventArgs e, Point[] drawingPoints, bool active, Color color)
        {
            // Active palettes are drawn with a 2 pixel pen and inactive ones with a 1 pixel pen.
            float width = active ? 2.0f : 1.0f;
            using (Pen pen = new Pen(color, width))
            {
                e.Graphics.DrawLines(pen, drawingPoints);
            }
        }
    }
}

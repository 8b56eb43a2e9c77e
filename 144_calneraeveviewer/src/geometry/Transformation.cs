using SharpDX;
using calnera.eve.support;

namespace calnera.eveviewer.geometry
{
    /// <summary>
    /// Scale and rotation act about Center, then Translation is added; Recenter keeps the overall
    /// mapping unchanged.
    /// </summary>
    class Transformation
    {
        /// <summary>
        /// Path of the source document, or null.
        /// </summary>
        public string SourceDocument { get; set; }
        /// <summary>
        /// Path of the scope within the document, or null.
        /// </summary>
        public string SourceScope { get; set; }
        public int SourceFrame { get; set; }

        // Transformation matrix = T * R * S

        public Vector3 Center { get; set; }
        public Vector3 Scaling { get; set; }
        public Vector3 Rotation { get; set; }
        public Vector3 Translation { get; set; }

        // Methods

        /// <summary>
        /// Sets Center, Scaling, Rotation and Translation to the identity.
        /// </summary>
        public Transformation()
        {
            // Identity transformation.
            Center = new Vector3(0);
            Scaling = new Vector3(1);
            Rotation = new Vector3(0);
            Translation = new Vector3(0);
        }

        /// <summary>
        /// Provide new center position. This is the center for the scaling and rotation.
        /// Translation will be changed accordingly to lead to the same transformation.
        /// </summary>
        /// <param name="newCenter">New center.</param>
        public void Recenter(Vector3 newCenter)
        {
            // r holds only scale and rotation; translation is applied separately, so r stands for
            // the linear part the centre shift has to be compensated through.
            Matrix r = Matrix.Scaling(Scaling) * Matrix.RotationX(Rotation.X) * 
                Matrix.RotationY(Rotation.Y) * Matrix.RotationZ(Rotation.Z);

            // Prior transformation moves a scaled/rotated point by
            // t0 = (r(p - c) - (p - c)) + t

            // After t1 = t0.
            // t = p ( r - 1 ) - c ( r - 1) + t
            // t = ( p - c ) ( r - 1 ) + t
            // => t1 - t = ( p - c ) ( r - 1 )

            Vector3 pc = newCenter - Center;
            // Moving the centre by pc changes the output by r(pc) - pc, so Translation absorbs
            // exactly that difference. Example: scale 2 and centre moved by (1,0,0) adds (1,0,0)
            // to Translation.
            var pcr = MatrixEx.TransformVector(r, pc);

            Translation = pcr - pc + Translation;
            // Center must only change after Translation is updated, because pc is measured from
            // the old centre.
            Center = newCenter;
        }
    }
}

/*
 * Older bookmark camera format, holding view vectors, the model centre, a quaternion model
 * rotation and a separate base model matrix. When it is built from live camera properties, the
 * full rotation matrix goes into BaseModelMatrix.
 */
using SharpDX;

namespace calnera.eveviewer.bookmarks
{
    internal class CameraProperties0300
    {
        #region Properties

        public Vector3 Front { get; set; }

        public Vector3 Position { get; set; }

        public Vector3 Right { get; set; }

        public Vector3 Up { get; set; }

        public Vector3 ModelCenter { get; set; }

        public Quaternion ModelRotation { get; set; }

        public MatrixWrapper BaseModelMatrix { get; set; }

        public float ProjectionFactor { get; set; } 
        #endregion Properties

        #region Constructors

        public CameraProperties0300()
        {
        }

        public CameraProperties0300(calnera.eve.CameraProperties camProps)
        {
            this.Front = camProps.Front;
            this.Position = camProps.Position;
            this.Right = camProps.Right;
            this.Up = camProps.Up;
            this.ModelCenter = camProps.ModelCenter;
            // The quaternion part starts as identity because BaseModelMatrix carries the whole
            // rotation.
            this.ModelRotation = SharpDX.Quaternion.Identity;
            this.BaseModelMatrix = new MatrixWrapper(camProps.ModelRotation);
            this.ProjectionFactor = camProps.ProjectionFactor;
        }  
        #endregion Constructors
    }
}

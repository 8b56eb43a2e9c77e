/*
 * Current bookmark camera format, which stores the model's full transform as a single matrix. It
 * is built from the older CameraProperties0300 or from live engine camera properties, and
 * ToEveCameraProperties turns it back into engine properties.
 */
using SharpDX;
using eve = calnera.eve;

namespace calnera.eveviewer.bookmarks
{
    internal class CameraProperties0301
    {
        #region Properties

        public Vector3 Front { get; set; }

        public Vector3 Position { get; set; }

        public Vector3 Right { get; set; }

        public Vector3 Up { get; set; }

        public Vector3 ModelCenter { get; set; }

        public Matrix ModelTransformation { get; set; }

        public float ProjectionFactor { get; set; } 
        #endregion Properties

        #region Constructors

        public CameraProperties0301()
        {
        }

        public CameraProperties0301(CameraProperties0300 camProps)
        {
            this.Front = camProps.Front;
            this.Position = camProps.Position;
            this.Right = camProps.Right;
            this.Up = camProps.Up;
            this.ModelCenter = camProps.ModelCenter;
            this.ProjectionFactor = camProps.ProjectionFactor;

            // Translations by minus and plus the model centre bracket the quaternion rotation.
            Matrix moveToOrigin = eve.MatrixGenerator.GenerateTranslationMatrix(new Vector3(-ModelCenter.X, -ModelCenter.Y, -ModelCenter.Z));
            Matrix moveBack = eve.MatrixGenerator.GenerateTranslationMatrix(new Vector3(ModelCenter.X, ModelCenter.Y, ModelCenter.Z));

            var rot = Matrix.RotationQuaternion(camProps.ModelRotation);
            // Folds the old quaternion and base matrix into one matrix, multiplied in this order:
            // translate by +ModelCenter, rotate, translate by -ModelCenter, then the base matrix.
            // Matrix products do not commute, so reordering these factors changes every migrated
            // camera.
            this.ModelTransformation = moveBack * rot * moveToOrigin * camProps.BaseModelMatrix.ToSharpDx();
        }

        public CameraProperties0301(calnera.eve.CameraProperties camProps)
        {
            this.Front = camProps.Front;
            this.Position = camProps.Position;
            this.Right = camProps.Right;
            this.Up = camProps.Up;
            this.ModelCenter = camProps.ModelCenter;
            // The engine's ModelRotation already holds the whole model matrix, so it is copied
            // unchanged.
            ModelTransformation = camProps.ModelRotation;
            this.ProjectionFactor = camProps.ProjectionFactor;
        } 
        #endregion Constructors


        #region Methods

        /// <summary>
        /// ModelScale is fixed at 1 and ModelLimitUpper at (1,1,1). Neither value is stored in the
        /// bookmark, so other live values are not restored.
        /// </summary>
        internal eve.CameraProperties ToEveCameraProperties()
        {
            return new eve.CameraProperties()
            {
                Front = this.Front,
                Position = this.Position,
                Right = this.Right,
                Up = this.Up,
                ModelCenter = this.ModelCenter,
                ModelRotation = this.ModelTransformation,
                ModelScale = 1,
                ModelLimitUpper = new SharpDX.Vector3(1),
                ProjectionFactor = this.ProjectionFactor
            };
        } 
        #endregion Methods
    }
}

/*
 * Makes a screen-sized handle for one face of the preview box, drawn as a cone and turned by a
 * fixed rotation chosen by its handle type. Ymax keeps the cone unrotated, and each other type
 * turns it a quarter or half turn about the X or Z axis.
 */
using calnera.eve;
using calnera.eve.Rendering.SceneObjects;
using SharpDX;
using System;

namespace calnera.eveviewer.preview
{
    /// <summary>
    /// An independent handle for sizing and position of preview box
    /// </summary>
    class PreviewBoxHandle : BoxedScreenSizeHandle {
        public PreviewBoxHandle(HandleType handleType,
            EveViewerModel model,
            Vector3 normalizedModelDimensions) :
            base(GenerateGeometry(), model.InternalModel) {
            // Both values are stored before Init, which reads HandleType to pick the rotation.
            this.HandleType = handleType;
            NormalizedModelDimensions = normalizedModelDimensions;
            Init();
        }

        static GeometryInstance GenerateGeometry() {
            // Static because it runs in the base-constructor call, before the instance exists;
            // each handle gets its own geometry instance.
            return new GeometryInstance(GeometryProvider.ProvideCone(1.2f, 0.7f, 18, true, false), UsageHint.Sphere);
        }

        /// <summary>
        /// Type of the handle (which corner / edge)
        /// </summary>
        public HandleType HandleType {
            get;
        }

        /// <summary>
        /// Initializes rotation of handle
        /// </summary>
        public sealed override void Init() {
            // The rotation is assigned after base.Init, so it takes precedence over any rotation
            // set there.
            base.Init();

            Vector3 newRotation;
            switch (this.HandleType) {
            case HandleType.Xmin:
                newRotation = new Vector3(0f, 0f, (float)(-Math.PI / 2));
                break;
            case HandleType.Xmax:
                newRotation = new Vector3(0f, 0f, (float)(+Math.PI / 2));
                break;
            case HandleType.Ymin:
                newRotation = new Vector3((float)(Math.PI), 0f, 0f);
                break;
            case HandleType.Ymax:
                newRotation = new Vector3(0f, 0f, 0f);
                break;
            case HandleType.Zmin:
                newRotation = new Vector3((float)(+Math.PI / 2), 0f, 0f);
                break;
            case HandleType.Zmax:
                newRotation = new Vector3((float) (-Math.PI/2), 0f, 0f);
                break;
            default:
                // Any value besides the six faces throws, so a new HandleType value needs its own
                // case.
                throw new InvalidOperationException($"Unknown handle type: {this.HandleType}");
            }

            this.Rotation = newRotation;
        }


    }
}

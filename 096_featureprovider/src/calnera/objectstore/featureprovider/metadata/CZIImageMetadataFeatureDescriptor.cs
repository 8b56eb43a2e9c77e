/*
 * Builds one image-metadata record for an object from the image accessor of its document scope. It
 * returns null when the object or the accessor is missing. First it resolves a display name, then
 * sets a path formatter to the scene, then reads the stage position. After that it fills each
 * property by keyed DataAccessor lookups. Times become ticks, and lengths pass through
 * Length.Micrometers(...).Value.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.units;
using System.Windows.Media.Media3D;
using Zenlelio.Micro;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Metadata;
using ZenlelioIO = System.IO;

namespace calnera.objectstore.featureprovider.metadata
{
    public class CZIImageMetadataFeatureDescriptor : FeatureDescriptor<CZIImageMetadataFeature>
    {
        public const string ID = "calnera.analysis.features.czi.metadata.image";

        public CZIImageMetadataFeatureDescriptor()
            : base(ID, "Image Metadata (CZI)")
        {
        }

        public override string? Group => "Attributes";

        /// <summary>
        /// CreateInstance reads only the document scope of the object.
        /// </summary>
        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.DocumentScope;
        }

        public override CZIImageMetadataFeature? CreateInstance(IFeatureContext context, long objectId, System.Threading.CancellationToken token)
        {
            var obj = context.GetObject(objectId);
            if (obj == null)
                return null;

            // When no accessor can be obtained from the scope, no feature is produced for the
            // object.
            var accessor = Adaptable.GetAdapter<ImageAccessor>(context.GetDocumentScope(objectId));
            if (accessor == null)
                return null;

            // Image is null when the container is not an ImageDocument. Naming falls back to the
            // accessor, and SaveTime falls back to zero.
            var image = accessor.Container as ImageDocument;
            // StartS gives the scene, and StartX and StartY pick the point whose stage position is
            // read.
            var bounds = accessor.Bounds;
            string imageName = string.Empty;
            // The name is resolved in order: the image title, then the file name of image.Name,
            // then the accessor's display name. For example, with a Name of "C:\data\a.czi" and a
            // StorageItem.Name of "a.czi", the result is "a".
            if (image != null)
            {
                imageName = image.Title;
                if (string.IsNullOrEmpty(imageName))
                {
                    imageName = ZenlelioIO.Path.GetFileName(image.Name);
                    // With no storage item, Equals gets null and returns false, so the extension
                    // is kept.
                    if (imageName.Equals(image.StorageItem?.Name))
                        imageName = ZenlelioIO.Path.GetFileNameWithoutExtension(imageName);
                }
            }

            if (string.IsNullOrEmpty(imageName))
                imageName = accessor.ImageDisplayName;

            // The formatter is set to the scene before its key properties are read for the scene
            // lookups below.
            var formatter = new PathFormatter();
            formatter.SetSceneIndex(bounds.StartS);

            // Both coordinates stay 0 when GetStagePosition reports failure.
            double stagePositionX = 0.0;
            double stagePositionY = 0.0;
            var point = default(Point3D);
            if (accessor.GetStagePosition(out point, bounds.StartX, bounds.StartY))
            {
                stagePositionX = point.X;
                stagePositionY = point.Y;
            }

            // IndexScene is one-based, so a StartS of 0 gives 1. SaveTime is 0 when the image or
            // its FileInfo is null.
            return new CZIImageMetadataFeature
            {
                AcquisitionTime = DataAccessor.Get<System.DateTime>(accessor, "AcquisitionTime").Ticks,
                ContainerCategory = DataAccessor.Get<string>(accessor, formatter.ImageSceneCategoryName),
                DepthOfFocus = DepthOfFocusUtility.GetValue(image),
                FocusPosition = Length.Micrometers(accessor.FocusPosition).Value,
                ImageName = imageName,
                IndexScene = bounds.StartS + 1,
                RelativeTime = DataAccessor.Get<System.TimeSpan>(accessor, "ImageRelativeTime").Ticks,
                RelativeTime1 = DataAccessor.Get<System.TimeSpan>(accessor, "ImageRelativeTime1").Ticks,
                RelativeTime2 = DataAccessor.Get<System.TimeSpan>(accessor, "ImageRelativeTime2").Ticks,
                RelativeTime3 = DataAccessor.Get<System.TimeSpan>(accessor, "ImageRelativeTime3").Ticks,
                RelativeTime4 = DataAccessor.Get<System.TimeSpan>(accessor, "ImageRelativeTime4").Ticks,
                SaveTime = image?.FileInfo?.LastWriteTime.Ticks ?? 0,
                SceneColumnIndex = DataAccessor.Get<int>(accessor, formatter.ImageSceneColumn),
                SceneContainerName = DataAccessor.Get<string>(accessor, formatter.ImageSceneContainerName),
                SceneName = DataAccessor.Get<string>(accessor, formatter.ImageSceneName),
                SceneRowIndex = DataAccessor.Get<int>(accessor, formatter.ImageSceneRow),
                StagePositionX = Length.Micrometers(stagePositionX).Value,
                StagePositionXImageCenter = Length.Micrometers(DataAccessor.Get<double>(accessor, "Image.StageXPosition")).Value,
                StagePositionY = Length.Micrometers(stagePositionY).Value,
                StagePositionYImageCenter = Length.Micrometers(DataAccessor.Get<double>(accessor, "Image.StageYPosition")).Value
            };
        }
    }
}

/*
 * Computes a CZICenterStageFeature by combining the stage position from the image metadata feature
 * with a per-object pixel center from a second descriptor. CreateInstance builds both inputs. It
 * then shifts the pixel center by the stage offset expressed in pixels and converts the shifted
 * center to lengths using the object's pixel size. Dependencies, MemberDependencies and DependsOn
 * declare the same two inputs, so the registry can order them ahead of this feature. The two
 * factory methods differ only in id, name and center descriptor. Both read members 9, 10 and 11 of
 * their center feature.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.units;

namespace calnera.objectstore.featureprovider.metadata
{
    public class CZICenterStageFeatureDescriptor : FeatureDescriptor<CZICenterStageFeature>, IDependentFeatureDescriptor<CZICenterStageFeature>
    {
        public const string BoundingBoxID = "calnera.analysis.features.czi.center-stage.bounding-box-pixel";
        public const string GeometricBoxID = "calnera.analysis.features.czi.center-stage.geometric-bounding-box-pixel";
        private IFeatureDescriptor<CZIImageMetadataFeature> metadataFeatureDescriptor;
        private IFeatureDescriptor<IFeature> centerFeatureDescriptor;
        private CZICenterStageParameter centerFeatureParameter;

        public static CZICenterStageFeatureDescriptor CreateBoundingBoxPixelBasedFeature()
        {
            // The indices 9, 10 and 11 are used both to name center members in MemberDependencies
            // and to read values in CreateInstance. They must therefore point at the X, Y and Z
            // center members of the passed descriptor.
            return new CZICenterStageFeatureDescriptor(BoundingBoxID, "Center of Bounding Box (Stage)", new BoundingBoxPixelLocalFeatureDescriptor(), new CZICenterStageParameter() { ValueXIndex = 9, ValueYIndex = 10, ValueZIndex = 11 });
        }
        public static CZICenterStageFeatureDescriptor CreateGeometricBoxPixelBasedFeature()
        {
            return new CZICenterStageFeatureDescriptor(GeometricBoxID, "Geometric Center of Bounding Box (Stage)", new GeometricBoundingBoxPixelLocalFeatureDescriptor(), new CZICenterStageParameter() { ValueXIndex = 9, ValueYIndex = 10, ValueZIndex = 11 });
        }

        public CZICenterStageFeatureDescriptor(string featureId, string name, IFeatureDescriptor<IFeature> centerFeatureDescriptor, CZICenterStageParameter centerFeatureParameter) : base(featureId, name)
        {
            // Each instance builds its own metadata descriptor, and its Id is what the dependency
            // lists report.
            this.metadataFeatureDescriptor = new CZIImageMetadataFeatureDescriptor();
            this.centerFeatureDescriptor = centerFeatureDescriptor;
            this.centerFeatureParameter = centerFeatureParameter;
            Categories = new string[] { "Advanced" };
        }

        public string[] Dependencies => new[] {
            metadataFeatureDescriptor.Id,
            centerFeatureDescriptor.Id
        };
        /// <summary>
        /// Lists exactly the members CreateInstance reads: stage X and Y from the metadata, and X,
        /// Y and Z from the center feature. A null descriptor is skipped.
        /// </summary>
        public IEnumerable<(IFeatureDescriptor<IFeature> dependency, string usage)> MemberDependencies
        {
            get
            {
                if (metadataFeatureDescriptor != null)
                {
                    yield return (metadataFeatureDescriptor, nameof(CZIImageMetadataFeature.StagePositionX));
                    yield return (metadataFeatureDescriptor, nameof(CZIImageMetadataFeature.StagePositionY));
                }

                if (centerFeatureDescriptor != null)
                {
                    yield return (centerFeatureDescriptor, centerFeatureDescriptor.GetMemberName(centerFeatureParameter.ValueXIndex));
                    yield return (centerFeatureDescriptor, centerFeatureDescriptor.GetMemberName(centerFeatureParameter.ValueYIndex));
                    yield return (centerFeatureDescriptor, centerFeatureDescriptor.GetMemberName(centerFeatureParameter.ValueZIndex));
                }
            }
        }

        public bool DependsOn(string featureId) =>
            featureId == metadataFeatureDescriptor.Id ||
            featureId == centerFeatureDescriptor.Id;

        /// <summary>
        /// Combines with a bitwise OR whatever parts the center descriptor needs with
        /// ObjectParts.Info.
        /// </summary>
        public override ObjectParts GetRequiredParts() => centerFeatureDescriptor.GetRequiredParts() | ObjectParts.Info;


        public override CZICenterStageFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            var metadataFeature = metadataFeatureDescriptor.CreateInstance(context, objectId, token);
            // If either input cannot be built, no feature is produced at all, rather than a
            // partial one.
            if (metadataFeature == null)
                return null;

            var centerFeature = (IFeature)centerFeatureDescriptor.CreateInstance(context, objectId, token);
            if (centerFeature == null)
                return null;

            var so = context.GetObject(objectId);
            var pixelSize = context.GetPixelSize(so);
            // The 1e6 factor puts the stage position on the scale of pixelSize. Products with
            // pixelSize are later read as micrometers.
            double stagePositionX = metadataFeature.StagePositionX*1e6;
            double stagePositionY = metadataFeature.StagePositionY*1e6;

            double centerX = centerFeature.GetDoubleValue(centerFeatureParameter.ValueXIndex);
            double centerY = centerFeature.GetDoubleValue(centerFeatureParameter.ValueYIndex);
            double centerZ = centerFeature.GetDoubleValue(centerFeatureParameter.ValueZIndex);

            // For example, a stage X of 0.001 becomes 1000, and with pixelSize.X = 0.5 that adds
            // 2000 pixels, so a center of 10 becomes 2010. Z is not shifted because the metadata
            // read here gives no stage Z.
            centerX += stagePositionX / pixelSize.X;
            centerY += stagePositionY / pixelSize.Y;


            // Adding 0.5 moves to the middle of the pixel before scaling. Continuing the example,
            // (2010 + 0.5) × 0.5 = 1005.25.
            double mmCenterX = (centerX + 0.5) * pixelSize.X;
            double mmCenterY = (centerY + 0.5) * pixelSize.Y;
            double mmCenterZ = (centerZ + 0.5) * pixelSize.Z;



            // The pixel coordinates store the shifted center without the 0.5 offset, while the
            // lengths include it.
            return new CZICenterStageFeature
            {
                PixelX = centerX,
                PixelY = centerY,
                PixelZ = centerZ,
                LengthX = Length.Micrometers(mmCenterX).Value,
                LengthY = Length.Micrometers(mmCenterY).Value,
                LengthZ = Length.Micrometers(mmCenterZ).Value,
            };
        }

    }

    /// <summary>
    /// Holds the indices into the center feature that select its X, Y and Z values.
    /// </summary>
    public class CZICenterStageParameter
    {
        public int ValueXIndex { get; set; }
        public int ValueYIndex { get; set; }
        public int ValueZIndex { get; set; }
    }
}

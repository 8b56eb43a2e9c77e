using System;
using System.Linq;
using calnera.ImageAbstraction;

namespace calnera.browser.util
{
    /// <summary>
    /// One image and projection type the wells of a plate are imaged in (e.g. "MIP - Brightfield");
    /// wells of one plate can come in several.
    /// </summary>
    public sealed class WellImageType : IEquatable<WellImageType>
    {
        public WellImageType(string imageType, string projectionType)
        {
            ImageType = imageType;
            ProjectionType = projectionType;
        }

        public string ImageType { get; }

        public string ProjectionType { get; }

        /// <summary>The label the type is shown with.</summary>
        public string Label => WellPos.GetImageAndProjectType(ImageType, ProjectionType);

        public bool Equals(WellImageType other)
        {
            return other is not null && ImageType == other.ImageType && ProjectionType == other.ProjectionType;
        }

        public override bool Equals(object obj) => Equals(obj as WellImageType);

        public override int GetHashCode() => ((ImageType?.GetHashCode() ?? 0) * 397) ^ (ProjectionType?.GetHashCode() ?? 0);

        public static bool operator ==(WellImageType a, WellImageType b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(WellImageType a, WellImageType b) => !(a == b);

        public override string ToString() => Label;
    }

    public static class WellUtils
    {
        /// <summary>The image and projection types of the plate's wells, each once, in sort order.</summary>
        public static WellImageType[] GetAllWellImageTypes(this IWellPlateDescriptor wellPlate)
        {
            if (wellPlate == null)
                return Array.Empty<WellImageType>();
            return wellPlate.Wells
                .Select(w => new WellImageType(w.Position.ImageType, w.Position.ProjectionType))
                .Distinct()
                .OrderBy(t => t.Label, StringComparer.Ordinal)
                .ToArray();
        }
    }
}

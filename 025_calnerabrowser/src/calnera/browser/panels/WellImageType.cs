using System;
using System.Collections.Generic;
using System.ComponentModel;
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

    public static partial class WellUtils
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

        /// <summary>
        /// The well that shows the position (row, column, field) of the image in the other image
        /// and projection type; the first field of that well when the field is missing there; null
        /// when the plate has no such well.
        /// </summary>
        public static WellDescriptor GetWellForImageTypeSwitch(IWellPlateDescriptor wellPlate, string imageId, string imageType, string projectionType)
        {
            WellDescriptor current = wellPlate?.GetWell(imageId);
            if (current == null)
                return null;
            WellDescriptor[] sameWell = wellPlate.Wells
                .Where(w => w.Position.Row == current.Position.Row && w.Position.Column == current.Position.Column
                            && w.Position.ImageType == imageType && w.Position.ProjectionType == projectionType)
                .OrderBy(w => w.Position.Field)
                .ToArray();
            return sameWell.FirstOrDefault(w => w.Position.Field == current.Position.Field) ?? sameWell.FirstOrDefault();
        }

        /// <summary>The names of the fields of the well (its image and projection type), by field.</summary>
        public static IEnumerable<string> GetAllFieldNamesForWell(IWellPlateDescriptor wellPlate, WellDescriptor well)
        {
            return wellPlate.Wells
                .Where(w => w.Position.Row == well.Position.Row && w.Position.Column == well.Position.Column
                            && w.Position.ImageType == well.Position.ImageType && w.Position.ProjectionType == well.Position.ProjectionType)
                .Select(w => w.Position.Field)
                .Distinct()
                .OrderBy(f => f)
                .Select(f => new WellPos { Field = f }.FieldName)
                .ToList();
        }

        /// <summary>The zero-based field of a field name (names count from one, see <see cref="WellPos.FieldName"/>).</summary>
        public static bool FieldNameToIndex(string fieldName, out int index)
        {
            if (int.TryParse(fieldName, out int number) && number > 0)
            {
                index = number - 1;
                return true;
            }
            index = -1;
            return false;
        }
    }

    /// <summary>The well views' shared choices, kept in the preferences: whether empty wells are hidden.</summary>
    public static class WellPreferences
    {
        private const string NodeId = "com.calnera.browser.wells";

        public static event PropertyChangedEventHandler PropertyChanged;

        public static bool HideEmptyWells
        {
            get => Node?.getBoolean(nameof(HideEmptyWells), false) ?? false;
            set
            {
                if (HideEmptyWells == value)
                    return;
                Node?.setBoolean(nameof(HideEmptyWells), value);
                PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(nameof(HideEmptyWells)));
            }
        }

        private static preferences.IPreferencesNode Node => Browser.PreferencesService?.getPreferences(NodeId)?.getRootNode();
    }
}

/*
 * Ties one well position on a plate to the id of the image taken there, with optional well, field
 * and plate names. As a record it compares by value, which the plate descriptor relies on;
 * ordering goes by well position only.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace calnera.ImageAbstraction
{
    [DebuggerDisplay("Well {Label}")]
    public record WellDescriptor : IComparable<WellDescriptor>, IComparable
    {
        /// <summary>
        /// The default initializer
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="imageId"></param>
        /// <param name="wellName"></param>
        /// <param name="fieldName"></param>
        /// <param name="plateId"></param>
        public WellDescriptor(WellPos pos, string? imageId, string? wellName, string fieldName, string plateId)
        {
            Position = pos;
            ImageId = imageId;
            FieldName = fieldName;
            PlateId = plateId;

            // A null or empty name falls back to the position's name, e.g. Row 1, Column 2 gives
            // "B3".
            WellName = string.IsNullOrEmpty(wellName) ? Position.WellName : wellName;
        }

        public WellPos Position { get; init; }

        public string? ImageId { get; init; }

        public string? WellName { get; init; }

        public string? FieldName { get; init; }

        public string? PlateId { get; init; }

        public string Label
        {
            get
            {
                if (Position.IsUndefined())
                {
                    return "unknown";
                }

                // Built from the position rather than the WellName property; the field suffix is
                // one-based and shown only past the first field, e.g. Field 3 gives "B3 (Field
                // 4)", Field 0 just "B3".
                string label = Position.WellName;

                if (Position.Field > 0)
                {
                    label += $" (Field {Position.Field + 1})";
                }

                return label;
            }
        }

        [MemberNotNullWhen(true, nameof(ImageId))]
        public bool IsValid => !Position.IsUndefined() && ImageId != null;

        public int CompareTo(WellDescriptor? other)
        {
            if (ReferenceEquals(this, other))
            {
                return 0;
            }

            if (other is null)
            {
                // Null sorts after every descriptor.
                return -1;
            }

            return Position.CompareTo(other.Position);
        }

        public int CompareTo(object? obj)
        {
            // Any object that is not a WellDescriptor becomes null here and so compares as -1.
            return CompareTo(obj as WellDescriptor);
        }
    }
}

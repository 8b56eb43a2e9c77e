/*
 * Builds a well plate description in memory: wells are stored by image id, while plate size and
 * field count grow to cover every well added. SetWell keeps at most one well per position and per
 * image id, replacing older entries. Copies share the well records but not the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.ImageAbstraction
{
    public class WritableWellPlateDescriptor : IWellPlateDescriptor, IEquatable<IWellPlateDescriptor>
    {
        private readonly Dictionary<string, WellDescriptor> m_wellDict;

        public WritableWellPlateDescriptor()
        {
            m_wellDict = new Dictionary<string, WellDescriptor>();
        }

        public WritableWellPlateDescriptor(WellSize size)
        {
            Size = size;
            m_wellDict = new Dictionary<string, WellDescriptor>();
        }

        public WritableWellPlateDescriptor(WritableWellPlateDescriptor other)
        {
            Size = other.Size;
            FieldCount = other.FieldCount;
            // A new dictionary over the same WellDescriptor instances, so later SetWell or
            // RemoveWell on either copy leaves the other unchanged.
            m_wellDict = new Dictionary<string, WellDescriptor>(other.m_wellDict);
        }

        public int SampleCount => m_wellDict.Count;

        public IEnumerable<WellDescriptor> Wells => m_wellDict.Values;

        public WellSize Size { get; set; }

        public int FieldCount { get; set; }

        public WellDescriptor? GetWell(WellPos pos)
        {
            // Linear scan using full WellPos equality, so field and type strings must match as
            // well.
            return m_wellDict.Values.FirstOrDefault(w => w.Position == pos);
        }

        public WellDescriptor? GetWell(string imageId)
        {
            return m_wellDict.TryGetValue(imageId, out var well) ? well : null;
        }

        public WritableWellPlateDescriptor Clone()
        {
            return new WritableWellPlateDescriptor(this);
        }

        public void SetWell(WellPos pos, string imageId)
        {
            SetWell(new WellDescriptor(pos, imageId, string.Empty, string.Empty, string.Empty));
        }

        public void SetWell(WellDescriptor well)
        {
            // dynamic sizing: the plate size is not known in advance
            if (well.Position.Column >= Size.Columns || well.Position.Row >= Size.Rows)
            {
                // Grows each dimension to fit the zero-based position, e.g. an 8x12 plate and a
                // well at Row 9, Column 3 become 10x12; undefined positions of -1 never trigger
                // this.
                Size = new WellSize(Math.Max(well.Position.Row + 1, Size.Rows), Math.Max(well.Position.Column + 1, Size.Columns));
            }

            if (!well.Position.IsUndefined())
            {
                // Drops whatever well already sits at this exact position, even under another
                // image id.
                RemoveWell(well.Position);
            }

            if (well.ImageId != null)
            {
                // Overwrites any earlier well with this image id; a well with a null id is not
                // stored, though size and field count still grow.
                m_wellDict[well.ImageId] = well;
            }

            // Field is zero-based, so Field 2 raises FieldCount to at least 3; an undefined field
            // of -1 leaves it unchanged.
            FieldCount = Math.Max(well.Position.Field + 1, FieldCount);
        }

        public void RemoveWell(string imageId)
        {
            m_wellDict.Remove(imageId);
        }

        public void RemoveWell(WellPos pos)
        {
            var w = GetWell(pos);

            if (w != null && w.ImageId != null)
            {
                RemoveWell(w.ImageId);
            }
        }

        #region Equals and GetHashCode

        public bool Equals(IWellPlateDescriptor? other)
        {
            // Equal size and counts plus a value-equal well in the other plate for every local
            // image id make the plates equal.
            return other != null
                   && Size == other.Size
                   && FieldCount == other.FieldCount
                   && SampleCount == other.SampleCount
                   && m_wellDict.Keys.All(k =>
                   {
                       var well = other.GetWell(k);
                       return well is not null && m_wellDict[k].Equals(well);
                   });
        }

        public override bool Equals(object? obj)
        {
            return obj is IWellPlateDescriptor other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashes only the members that Equals compares directly, so equal plates share a hash
            // code.
            return HashCode.Combine(SampleCount, Size, FieldCount);
        }

        #endregion
    }
}

/*
 * Describes one channel passed between analysis operations: its identity strings from the base
 * class, its pixel type, display gradient and index in the source image. Two identifiers count as
 * equal when their identity fields, pixel type, replace flag and source index all match. Static
 * helpers compare whole channel lists, either in order or sorted by Id. A record pairs a channel
 * with one pixel-type component, which defaults to the plain value component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.ImageAbstraction;

namespace calnera.analysis.core
{
    public class ChannelIdentifier : InputIdentifier, IEquatable<ChannelIdentifier>
    {
        /// <summary>
        /// Only code in this assembly can create identifiers; the name is passed to the base twice,
        /// while pixel type, gradient and source index are kept here.
        /// </summary>
        internal ChannelIdentifier(string id, string name, string operationName, PixelType pixelType, ColorGradient gradient, int sourceIndex, string originalId, string parentId, bool replaceParent)
            : base(id, name, name, operationName, originalId, parentId, replaceParent)
        {
            PixelType = pixelType;
            Gradient = gradient;
            SourceChannelIndex = sourceIndex;
        }

        public PixelType PixelType { get; }
        public ColorGradient Gradient { get; }


        [Obsolete("Do not use outside of voxelstorage")]
        public int ChannelIndex => SourceChannelIndex;

        internal int SourceChannelIndex { get; set; }

        public static bool AreEqual(IEnumerable<ChannelIdentifier> first, IEnumerable<ChannelIdentifier> second)
        {
            if (first == null && second == null)
                return true;

            if (first == null || second == null)
                return false;

            // SequenceEqual applies Equals element by element, so both lists must hold field-equal
            // channels in the same order; two empty lists compare equal.
            return first.SequenceEqual(second);
        }

        public static bool AreEqualIgnoreOrder(IEnumerable<ChannelIdentifier> first, IEnumerable<ChannelIdentifier> second)
        {
            if (first == null && second == null)
                return true;

            if (first == null || second == null)
                return false;

            // Both lists are sorted by Id before comparing, and a null entry sorts as if its Id
            // were empty; OrderBy is stable, so channels sharing an Id keep their original
            // relative order.
            return first.OrderBy(x => x != null ? x.Id : String.Empty).SequenceEqual(second.OrderBy(x=> x != null ? x.Id : String.Empty));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ChannelIdentifier);
        }

        public bool Equals(ChannelIdentifier other)
        {
            if (other is null)
                return false;

            return this == other;
        }

        /// <summary>
        /// Only Id, ParentId and OriginalId feed the hash; == requires all three to match, so equal
        /// channels always produce the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            int h = Id.GetHashCode();
            if (ParentId != null)
                h = h ^ ParentId.GetHashCode();
            if (OriginalId != null)
                h = h ^ OriginalId.GetHashCode();
            return h;
        }


        public static bool operator ==(ChannelIdentifier left, ChannelIdentifier right)
        {
            if (left is null && right is null)
                return true;

            if (left is null || right is null)
                return false;

            // Gradient takes no part in equality, so two channels that differ only in display
            // colours compare equal.
            return left.Id == right.Id && left.Name == right.Name && left.OperationName == right.OperationName &&
                   left.OriginalId == right.OriginalId && left.ParentId == right.ParentId &&
                   left.PixelType == right.PixelType && left.ReplacesParent == right.ReplacesParent &&
                   left.SourceChannelIndex == right.SourceChannelIndex;
        }

        public static bool operator !=(ChannelIdentifier left, ChannelIdentifier right)
        {
            return !(left == right);
        }
    }

    public record ChannelIdentifierWithComponent
    {
        public ChannelIdentifier Channel { get; init; }
        public IPixelTypeComponent Component { get; init; }

        public ChannelIdentifierWithComponent(ChannelIdentifier channel, IPixelTypeComponent component = null)
        {
            Channel = channel;
            // A null component falls back to PixelTypeComponent.Value.
            Component = component ?? PixelTypeComponent.Value;
        }
    }
}

/*
 * Builds three parent-based features for a stored object, each from the parent ids that
 * context.GetCommands().GetParentIds returns for it. FirstParentIdFeatureDescriptor keeps only the
 * smallest id, ParentIdsFeatureDescriptor keeps all ids in ascending order, and
 * ParentNamesFeatureDescriptor sorts the ids and then fetches their object names in one call. The
 * two records here expose their values through index accessors, where index 0 is the single
 * declared member and other indices throw ArgumentOutOfRangeException. No descriptor asks for
 * object parts, since all data comes from the command queries.
 */
#nullable enable
using calnera.objectstore.features;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace calnera.objectstore.featureprovider
{
    [GenerateIndexAccessor]
    public record FirstParentIdFeature : IFeature
    {
        [UnitlessFeatureMember("ParentId", 0, ValueDataType.Int64)]
        public long ParentId { get; init; }

        /// <summary>
        /// Index 0 is the only valid slot, matching the order 0 given in the ParentId member
        /// attribute; any other index throws.
        /// </summary>
        public long? GetInt64Value(int index)
        {
            return index switch
            {
                0 => ParentId,
                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
        }

        public double GetDoubleValue(int index)
        {
            // The long id is widened to double here, so ids above 2^53 lose precision in this
            // view.
            return index switch
            {
                0 => ParentId,
                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
        }

        public string GetStringValue(int index)
        {
            // Invariant culture keeps the text free of locale-specific digit formatting.
            return index switch
            {
                0 => ParentId.ToString(CultureInfo.InvariantCulture),
                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
        }
    }

    public class FirstParentIdFeatureDescriptor : FeatureDescriptor<FirstParentIdFeature>
    {
        public const string ID = "calnera.analysis.features.first-parent-id";

        public FirstParentIdFeatureDescriptor() :
            base(
                ID,
               "First Parent Id")
        {
            this.Categories = new string[] { "Advanced" };
        }

        public override string Group => "Attributes";

        public override FirstParentIdFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            // ToArray lets Any and Min work on one array instead of enumerating the returned
            // sequence twice.
            var ids = context.GetCommands().GetParentIds(objectId).ToArray();

            // An object without parents yields null rather than a default id of 0; for parents
            // {42, 7, 19} ParentId becomes 7.
            if (ids.Any() == false)
                return null;

            return new()
            {
                ParentId = ids.Min(),
            };
        }

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.None;
        }
    }

    public class ParentIdsFeatureDescriptor: FeatureDescriptor<IdsFeature>
    {
        public const string ID = "calnera.analysis.features.parent-ids";

        /// <summary>
        /// One comparer instance is shared by every value index of this descriptor.
        /// </summary>
        private IComparer<IFeature> comparer = new IdsFeatureComparer();

        public ParentIdsFeatureDescriptor() :
            base(
                ID,
               "Parent Ids")
        {
        }

        public override string Group => "Attributes";

        public override IdsFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            // Sorting makes the stored list independent of the order the query returns; an object
            // with no parents gets an empty array, not null.
            var ids = context.GetCommands().GetParentIds(objectId).ToArray();
            Array.Sort(ids);

            return new()
            {
                IdsValues = ids,
            };
        }

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.None;
        }

        public override IComparer<IFeature> GetComparer(int valueIndex)
        {
            return comparer;
        }
    }

    [GenerateIndexAccessor]
    public record ParentNamesFeature : IFeature, IComparable
    {
        /// <summary>
        /// Names are held in the order the descriptor supplies, which is ascending parent id;
        /// ParentNames joins them with ", ", so ["A", "B"] becomes "A, B".
        /// </summary>
        public string[] ParentNamesValues { get; init; }

        [UnitlessFeatureMember("Parent Names", 0, ValueDataType.String)]
        public string ParentNames => string.Join(", ", ParentNamesValues);

        // This sorting is currently assumed to be implemented exactly this way by the query nodes.
        // If that changes in the future, it is necessary to rework things.
        public int CompareTo(object obj)
        {
            if (this == obj)
                return 0;
            if (obj == null)
                return 1;

            // The cast has no type check, so comparing with an object of another type throws
            // InvalidCastException.
            var target = (ParentNamesFeature)obj;

            // An empty list sorts before any non-empty one; two empty lists skip the loop and
            // compare equal.
            if (!ParentNamesValues.Any() && target.ParentNamesValues.Any())
                return -1;
            if (!target.ParentNamesValues.Any() && ParentNamesValues.Any())
                return 1;

            // Only the common prefix is compared, so lists that differ only in length, such as
            // ["A"] and ["A", "B"], return 0.
            for (int i = 0; i < target.ParentNamesValues.Count() && i < ParentNamesValues.Count(); i++)
            {
                var cmp = target.ParentNamesValues[i].CompareTo(ParentNamesValues[i]);
                if (cmp != 0)
                    return cmp;
            }

            return 0;
        }

        /// <summary>
        /// The names are text only, so both numeric accessors throw for every index.
        /// </summary>
        public long? GetInt64Value(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public double GetDoubleValue(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public string GetStringValue(int index)
        {
            return index switch
            {
                0 => ParentNames,
                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
        }
    }

    public class ParentNamesFeatureDescriptor : FeatureDescriptor<ParentNamesFeature>
    {
        public const string ID = "calnera.analysis.features.parent-names";

        public ParentNamesFeatureDescriptor() :
            base(
                ID,
               "Parent Names")
        {
        }

        public override string Group => "Attributes";

        public override ParentNamesFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            var commands = context.GetCommands();

            // Ids are sorted before the name lookup so the names are requested in ascending id
            // order.
            var ids = commands.GetParentIds(objectId).ToArray();
            Array.Sort(ids);

            var names = commands.GetObjectNames(ids).ToArray();

            return new()
            {
                ParentNamesValues = names,
            };
        }

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.None;
        }
    }
}

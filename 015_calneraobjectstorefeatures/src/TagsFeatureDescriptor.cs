using calnera.objectstore.analysis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace calnera.objectstore.features
{
    /// <summary>
    /// Feature descriptor of the TagsFeature.
    /// </summary>
    /// <seealso cref="FeatureDescriptor{TagsFeature}"/>
    public class TagsFeatureDescriptor : FeatureDescriptor<TagsFeature>
    {
        /// <summary>
        /// Feature Id of the TagsFeature.
        /// </summary>
        public const string ID = FeatureIds.Tags;

        /// <summary>
        /// Comparer used when a feature should be sorted.
        /// </summary>
        private readonly IComparer<IFeature> comparer = new TagsComparer();

        /// <summary>
        /// Initializes a new instance of the <see cref="TagsFeatureDescriptor"/> class.
        /// </summary>
        public TagsFeatureDescriptor()
            : base(ID, "Tags")
        {
        }

        /// <summary>
        /// the group of features this one belongs to
        /// </summary>
        public override string Group => "Attributes";

        /// <summary>
        /// Gets the object parts needed for calculation.
        /// </summary>
        /// <returns>Tags are required.</returns>
        public override ObjectParts GetRequiredParts() => ObjectParts.Tags;

        /// <summary>
        /// Creates an instance of the feature for the specific object.
        /// </summary>
        /// <param name="context">Context containing the storage object.</param>
        /// <param name="objectId">Id of the object.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>The instance.</returns>
        public override TagsFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            var storageObject = context.GetObject(objectId);
            if (storageObject == null)
            {
                return null;
            }

            // Tags are sorted here so that TagsComparer can compare two features position by
            // position without sorting them again.
            var tags = storageObject.Tags.Select(tag => tag.Name).ToArray();
            Array.Sort(tags);
            return new TagsFeature
            {
                TagsValues = tags
            };
        }

        /// <inheritdoc/>
        public override IComparer<IFeature> GetComparer(int valueIndex)
        {
            return comparer;
        }

        /// <summary>
        /// Comparer of the tags feature.
        /// </summary>
        /// <seealso cref="FeatureComparer{TagsFeature}"/>
        private class TagsComparer : FeatureComparer<TagsFeature>
        {
            /// <inheritdoc/>
            protected override int CompareFeatures(TagsFeature a, TagsFeature b)
            {
                // Reference equality also covers the case where both arrays are null, so two null
                // tag lists compare equal.
                if (a.TagsValues == b.TagsValues)
                {
                    return 0;
                }

                // A null tag list sorts before any non-null list, including an empty one.
                if (a.TagsValues is null)
                {
                    return -1;
                }

                if (b.TagsValues is null)
                {
                    return 1;
                }

                var aTags = a.TagsValues;
                var bTags = b.TagsValues;
                var length = Math.Min(aTags.Length, bTags.Length);

                // Compares tags in order and stops at the first difference; with no difference,
                // the shorter list sorts first. For example, [a] comes before [a, b].
                for (int i = 0; i < length; i++)
                {
                    var r = string.Compare(aTags[i], bTags[i]);
                    if (r != 0)
                    {
                        return r;
                    }
                }

                if (aTags.Length < bTags.Length)
                {
                    return -1;
                }
                else if(aTags.Length > bTags.Length)
                {
                    return 1;
                }

                return 0;
            }

            /// <inheritdoc/>
            protected override int GetHashCodeForFeature(TagsFeature x)
            {
                var tags = x.TagsValues;
                if (tags is null)
                {
                    return 0;
                }

                // Hashes the joined string, so lists with equal elements hash alike and compare
                // equal. A null list hashes to 0.
                return x.Tags.GetHashCode();
            }
        }
    }
}

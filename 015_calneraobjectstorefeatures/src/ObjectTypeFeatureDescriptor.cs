using calnera.objectstore.analysis;
using System.Collections.Generic;
using System.Threading;

namespace calnera.objectstore.features
{
    /// <summary>
    /// Feature descriptor for the ObjectTypeFeature.
    /// </summary>
    /// <seealso cref="FeatureDescriptor{ObjectTypeFeature}"/>
    public class ObjectTypeFeatureDescriptor : FeatureDescriptor<ObjectTypeFeature>
    {
        /// <summary>
        /// Feature id of the ObjectTypeFeature.
        /// </summary>
        public const string ID = FeatureIds.ObjectType;

        /// <summary>
        /// Comparer used when a feature should be sorted.
        /// </summary>
        private readonly IComparer<IFeature> comparer = new TypeComparer();

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectTypeFeatureDescriptor"/> class.
        /// </summary>
        public ObjectTypeFeatureDescriptor()
            : base(ID, "Type")
        {
        }

        /// <summary>
        /// the group of features this one belongs to
        /// </summary>
        public override string Group => "Attributes";

        /// <summary>
        /// Gets the object parts needed for calculation.
        /// </summary>
        /// <returns>No parts are required.</returns>
        public override ObjectParts GetRequiredParts() => ObjectParts.None;

        /// <summary>
        /// Creates an instance of the feature for the specific object.
        /// </summary>
        /// <param name="context">Context containing the storage object.</param>
        /// <param name="objectId">Id of the object.</param>
        /// <param name="token">Cancellation token.</param>
        /// <returns>The instance.</returns>
        public override ObjectTypeFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            var storageObject = context.GetObject(objectId);
            if (storageObject == null)
            {
                return null;
            }

            // Only the numeric type id is stored; the name is resolved each time Type is read.
            return new ObjectTypeFeature { TypeValue = storageObject.NumericTypeId };
        }

        /// <inheritdoc/>
        public override IComparer<IFeature> GetComparer(int valueIndex)
        {
            return comparer;
        }

        /// <summary>
        /// Comparer of the type feature.
        /// </summary>
        /// <seealso cref="FeatureComparer{ObjectTypeFeature}"/>
        private class TypeComparer : FeatureComparer<ObjectTypeFeature>
        {
            /// <inheritdoc/>
            protected override int CompareFeatures(ObjectTypeFeature a, ObjectTypeFeature b)
            {
                // TypeValue is a byte, so the difference stays within -255 to 255 and cannot
                // overflow; for example, 3 and 7 give -4.
                return a.TypeValue - b.TypeValue;
            }

            /// <inheritdoc/>
            protected override int GetHashCodeForFeature(ObjectTypeFeature obj)
            {
                // Types that compare equal have equal TypeValue and so get the same hash, which
                // keeps this consistent with CompareFeatures.
                return obj.TypeValue;
            }
        }
    }
}

/*
 * Describes a custom feature that counts the children of an object. The count can be filtered by
 * tag and object type and can optionally reach into subgroups. Each instance is computed directly
 * from the store for one object.
 */
using calnera.objectstore.annotations;
using System.Threading;

namespace calnera.objectstore.features.impl
{
    public class ObjCountFeatureDescriptor : FeatureDescriptor<ObjCountFeature>, ICustomFeatureDescriptor<ObjCountFeature>, ITagFeatureDescriptor
    {
		private ObjCountFeatureParameter m_parameter;

		public ObjCountFeatureDescriptor(string id, string name, ObjCountFeatureParameter parameter) : base(id, name)
        {
            // A null parameter falls back to defaults: no tag, no subgroups and no object type.
            m_parameter = parameter ?? new ObjCountFeatureParameter();
        }

        public override string Group => "Custom";

        public string FactoryID => ObjCountFeatureDescriptorFactory.ID;

		public bool CanRename => true;

		CustomFeatureParameter ICustomFeatureDescriptor<ObjCountFeature>.Parameter => m_parameter;

		public void Rename(string name)
        {
            Name = name;
		}

		/// <summary>
		/// Lets callers find features that depend on a tag, by exact comparison with the configured
		/// tag.
		/// </summary>
		bool ITagFeatureDescriptor.UsesTag(string tag) => m_parameter?.Tag == tag;

		IFeature IFeatureDescriptor<IFeature>.CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
		{
			return this.CreateInstance(context, objectId, token);
		}

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.None;
        }

        /// <summary>
        /// Only these four numeric type ids can be counted; every other type is rejected.
        /// </summary>
        public override bool IsObjectSupported(byte objectTypeID)
        {
            switch (objectTypeID)
            {
                case 30:
                case 40:
                case 50:
                case 60:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns null when the object is missing or its type is unsupported. Subgroups chooses
        /// ResolveChildren over GetChildren. Both receive the same tag and object type filter, and
        /// the count is the length of the returned id array.
        /// </summary>
        public override ObjCountFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
			var storageObject = context.GetObject(objectId);

			if (storageObject is null)
			{
				return null;
			}
			if (!IsObjectSupported(storageObject.NumericTypeId))
			{
				return null;
			}

			long[] children;
			if (m_parameter.Subgroups)
			{
				children = ObjectStoreHelper.ResolveChildren(context.GetStore(), objectId, m_parameter.Tag, m_parameter.ObjectType);
			}
			else
			{
				children = ObjectStoreHelper.GetChildren(context.GetStore(), objectId, m_parameter.Tag, m_parameter.ObjectType);
			}
			return new ObjCountFeature() { Count = children.Length };
		}
    }
}

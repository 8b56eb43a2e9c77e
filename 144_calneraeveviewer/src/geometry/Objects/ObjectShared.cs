/*
 * Defines two small value types that compare by their field values. CompoundId pairs a component
 * id with a sub-component index. ObjectStoragePreferences takes a snapshot of the object preload
 * preference. Each type builds its hash code from the same fields it compares, so equal values
 * hash alike and can serve as dictionary keys or be compared to spot a changed setting.
 */
using System;
using calnera.tools.log;
using calnera.eveviewer.extension;
using calnera.eveviewer.util;
using calnera.eveviewer.preferences;
using calnera.browser.util;
using calnera.tools;
using calnera.objectstore;
using eve;

namespace calnera.eveviewer.geometry.objects
{
    internal struct CompoundId(long componentId, long subComponentIndex)
    {
        /// <summary>
        /// The one-argument form sets SubComponentIndex to -1, so CompoundId(5) is not equal to
        /// CompoundId(5, 0).
        /// </summary>
        public CompoundId(long componentId) : this(componentId, -1) { }

        public long ComponentId { get; set; } = componentId;
        public long SubComponentIndex { get; set; } = subComponentIndex;

        public static bool operator ==(CompoundId id1, CompoundId id2)
        {
            return id1.Equals(id2);
        }

        public static bool operator !=(CompoundId id1, CompoundId id2)
        {
            return !(id1 == id2);
        }

        /// <summary>
        /// Null and boxed values of any other type return false; == and != both route through here.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj is CompoundId)
            {
                CompoundId id = (CompoundId)obj;
                return ComponentId == id.ComponentId && SubComponentIndex == id.SubComponentIndex;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(ComponentId.GetHashCode(),SubComponentIndex.GetHashCode());
        }
    }

    internal struct ObjectStoragePreferences
    {
        public bool ObjectsPreload;

        /// <summary>
        /// Reads EvePreferences.ObjectsPreload once, so later changes to the preference do not
        /// affect the returned copy.
        /// </summary>
        public static ObjectStoragePreferences FromPreferences()
        {
            var ret = new ObjectStoragePreferences()
            {
                ObjectsPreload = EvePreferences.ObjectsPreload,
            };

            return ret;
        }

        public static bool operator ==(ObjectStoragePreferences a, ObjectStoragePreferences b)
        {
            return a.ObjectsPreload == b.ObjectsPreload;
        }

        public static bool operator !=(ObjectStoragePreferences a, ObjectStoragePreferences b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            int res = HashHelper.CombineHashes(ObjectsPreload.GetHashCode());
            return res;
        }

        /// <summary>
        /// Defers to ==, so ObjectsPreload alone decides equality.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj is ObjectStoragePreferences)
            {
                ObjectStoragePreferences item = (ObjectStoragePreferences)obj;
                return this == item;
            }
            return false;
        }

    }
}

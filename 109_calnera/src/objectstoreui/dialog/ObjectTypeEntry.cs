/*
 * Pairs an optional object type code with a display name for use in type lists. A null type stands
 * for no specific type, labelled "All" unless a name is given. ToString returns Name, so list
 * controls show it.
 */
using calnera.objectstore;
using System;

namespace calnera.objectstoreui.dialog
{
    public class ObjectTypeEntry
    {
        public readonly int? Type;
        public readonly string Name;

        public ObjectTypeEntry(int? type)
        {
            this.Type = type;
            // A given type is named through ObjectTypes.GetName; only a null type uses the fixed
            // label.
            this.Name = type.HasValue ? ObjectTypes.GetName(type.Value) : "All";
        }

        ///<summary>
        ///    Initializes new instances of <see cref="ObjectTypeEntry"/>
        ///</summary>
        public ObjectTypeEntry(int? type, string name)
        {
            this.Type = type;
            this.Name = name;
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Each call builds new instances, in the order listed here rather than in numeric order,
        /// with the null "All" entry first.
        /// </summary>
        public static ObjectTypeEntry[] GetAllEntries()
        {
            return new ObjectTypeEntry[] {
                new ObjectTypeEntry(null),
                new ObjectTypeEntry(10),
                new ObjectTypeEntry(30),
                new ObjectTypeEntry(40),
                new ObjectTypeEntry(20),
                new ObjectTypeEntry(60),
                new ObjectTypeEntry(70),
                new ObjectTypeEntry(90),
                new ObjectTypeEntry(50)
            };
        }

        public static ObjectTypeEntry[] GetSpotEntries()
        {
            return new ObjectTypeEntry[]
            {
                new ObjectTypeEntry(null),
                new ObjectTypeEntry(10),
                new ObjectTypeEntry(30)
            };
        }

        /// <summary>
        /// The null entry here is labelled "Parents" instead of "All".
        /// </summary>
        public static ObjectTypeEntry[] GetParentEntries()
        {
            return new ObjectTypeEntry[]
            {
                new ObjectTypeEntry(null, "Parents"),
                new ObjectTypeEntry(40),
                new ObjectTypeEntry(60),
                new ObjectTypeEntry(30),
                new ObjectTypeEntry(50)
            };
        }
    }
}

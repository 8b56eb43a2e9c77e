/*
 * Holds an inclusive integer box over X, Y, Z and T, with value equality and a union that merges
 * two boxes. The eight coordinates are mapped columns stored inline with the owning entity as a
 * complex type. The Size properties are computed and left unmapped.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace calnera.objectstore
{
    [ComplexType]
    [System.Diagnostics.DebuggerDisplay("X1={X1}, X2={X2}, Y1={Y1}, Y2={Y2}, Z1={Z1}, Z2={Z2}, T1={T1}, T2={T2}")]
    public class ObjectBounds : IEquatable<ObjectBounds>
    {
        public ObjectBounds() { }
        public ObjectBounds(int x1, int x2, int y1, int y2, int z1, int z2, int t1, int t2)
        {
            X1 = x1;
            X2 = x2;
            Y1 = y1;
            Y2 = y2;
            Z1 = z1;
            Z2 = z2;
            T1 = t1;
            T2 = t2;
        }

        public int X1 { get; set; }
        public int X2 { get; set; }
        public int Y1 { get; set; }
        public int Y2 { get; set; }
        public int Z1 { get; set; }
        public int Z2 { get; set; }
        public int T1 { get; set; }
        public int T2 { get; set; }

        [NotMapped]
        public int SizeX => X2 - X1 + 1;
        [NotMapped]
        public int SizeY => Y2 - Y1 + 1;
        [NotMapped]
        public int SizeZ => Z2 - Z1 + 1;
        [NotMapped]
        public int SizeT => T2 - T1 + 1;

        public bool Equals(ObjectBounds other)
        {
            if(other == null)
                return false;

            if(X1 != other.X1
                || X2 != other.X2
                || Y1 != other.Y1
                || Y2 != other.Y2
                || Z1 != other.Z1
                || Z2 != other.Z2
                || T1 != other.T1
                || T2 != other.T2)
                return false;

            return true;
        }

        /// <summary>
        /// Runs the same comparison as the typed Equals when the argument is typed as object; any
        /// argument that is not an ObjectBounds gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as ObjectBounds;
            if(other == null)
                return false;

            if(X1 != other.X1
                || X2 != other.X2
                || Y1 != other.Y1
                || Y2 != other.Y2
                || Z1 != other.Z1
                || Z2 != other.Z2
                || T1 != other.T1
                || T2 != other.T2)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Equal bounds always XOR to the same hash, which keeps hashing consistent with
            // Equals.
            return X1 ^ X2 ^ Y1 ^ Y2 ^ Z1 ^ Z2 ^ T1 ^ T2;
        }

        public static bool operator == (ObjectBounds o1, ObjectBounds o2)
        {
            // Casting to object compares references, so this check does not call the overloaded
            // operator again and recurse.
            if((object)o1 == null)
                return (object)o2 == null;
            return o1.Equals(o2);
        }

        public static bool operator != (ObjectBounds o1, ObjectBounds o2)
        {
            return !(o1 == o2);
        }

        public static ObjectBounds Union(ObjectBounds o1, ObjectBounds o2)
        {
            // A null side returns the other argument itself rather than a copy, and two nulls give
            // null.
            if(o1 == null)
                return o2;
            if(o2 == null)
                return o1;

            // Each axis takes the smaller lower end and the larger upper end, so X ranges 0..3 and
            // 2..7 merge into 0..7.
            return new ObjectBounds
            {
                X1 = Math.Min(o1.X1, o2.X1),
                X2 = Math.Max(o1.X2, o2.X2),
                Y1 = Math.Min(o1.Y1, o2.Y1),
                Y2 = Math.Max(o1.Y2, o2.Y2),
                Z1 = Math.Min(o1.Z1, o2.Z1),
                Z2 = Math.Max(o1.Z2, o2.Z2),
                T1 = Math.Min(o1.T1, o2.T1),
                T2 = Math.Max(o1.T2, o2.T2)
            };
        }
    }
}

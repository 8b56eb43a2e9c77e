/*
 * Describes a 3D box by origin and size, taken from an image's pixel bounds, and offers value
 * equality, an array form and a size-only vector. Equality is decided by the two operators, which
 * both Equals overloads call.
 */
using System;
using calnera.ImageAbstraction;

namespace calnera.eveviewer.core
{
    struct ClippingRegion : IEquatable<ClippingRegion>
    {
        /// <summary>
        /// A null image leaves every coordinate and size at zero, so the region reports IsEmpty.
        /// </summary>
        public ClippingRegion(IImage5D image)
            : this()
        {
            if(image != null)
            {
                PixelBounds bounds = image.Bounds;
                this.X = bounds.X;
                this.Y = bounds.Y;
                this.Z = bounds.Z;
                this.SizeX = bounds.SizeX;
                this.SizeY = bounds.SizeY;
                this.SizeZ = bounds.SizeZ;
            }
        }


        public Int32 X { set; get; }
        public Int32 Y { set; get; }
        public Int32 Z { set; get; }
        public Int32 SizeX { set; get; }
        public Int32 SizeY { set; get; }
        public Int32 SizeZ { set; get; }


        /// <summary>
        /// A zero size on any one axis is enough; for example, 100x50x0 is empty even with a
        /// nonzero origin.
        /// </summary>
        public Boolean IsEmpty { get { return (this.SizeX == 0 || this.SizeY == 0 || this.SizeZ == 0); } }


        public Int32[] ToArray()
        {
            return new Int32[]{ this.X, this.Y, this.Z, this.SizeX, this.SizeY, this.SizeZ };
        }

        /// <summary>
        /// Only the three sizes go into the vector; the origin is dropped.
        /// </summary>
        public SharpDX.Vector3 ToVector()
        {
            return new SharpDX.Vector3((Single)this.SizeX, (Single)this.SizeY, (Single)this.SizeZ);
        }


        /// <summary>
        /// XOR of all six values, so equal regions get equal hashes, while distinct regions can
        /// still share one.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return (this.X ^ this.Y ^ this.Z ^ this.SizeX ^ this.SizeY ^ this.SizeZ);
        }

        public override Boolean Equals(Object obj)
        {
            // A boxed value of another type yields null here and compares unequal.
            ClippingRegion? other = obj as ClippingRegion?;
            if(other == null) { return false; }

            return (this == other.Value);
        }

        public Boolean Equals(ClippingRegion other)
        {
            return (this == other);
        }


        public static Boolean operator !=(ClippingRegion a, ClippingRegion b)
        {
            return (a.X != b.X || a.Y != b.Y || a.Z != b.Z || a.SizeX != b.SizeX || a.SizeY != b.SizeY || a.SizeZ != b.SizeZ);
        }
        public static Boolean operator ==(ClippingRegion a, ClippingRegion b)
        {
            return (a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.SizeX == b.SizeX && a.SizeY == b.SizeY && a.SizeZ == b.SizeZ);
        }
    }
}

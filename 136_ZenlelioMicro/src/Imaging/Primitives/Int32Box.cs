using System;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Windows.Markup;
using System.Diagnostics;

namespace Zenlelio.Micro.Imaging.Primitives
{
    /// <summary>
    /// Basic blocks for the cartesian 3D world which store z position and depth as
    /// common ... For more info about containment behavior analog to Int32Rect
    /// <see cref="Int32Rect"/>
    /// </summary>
    [Serializable]
    public struct Int32Box : IFormattable, IEquatable<Int32Box>
    {
        internal int _x; // x position
        internal int _y; // y position
        internal int _z; // z position
        internal int _width; // width
        internal int _height; // height
        internal int _depth; // z depth

        /// <summary>
        /// The empty box has every field zero, so a box at the origin with zero size counts as
        /// Empty everywhere IsEmpty and == are used.
        /// </summary>
        private static readonly Int32Box empty = new Int32Box(0,0,0,0,0,0);

        /// <summary>
        /// Parameterized constructor for Int32Box.
        /// </summary>
        /// <param name="x">X corrdinate for the top left point.</param>
        /// <param name="y">Y corrdinate for the top left point.</param>
        /// <param name="z">Z corrdinate for the near point.</param>
        /// <param name="width">Width of the rectangle.</param>
        /// <param name="height">Height of the rectangle.</param>
        /// <param name="depth">Depth of the rectangle in z direction.</param>
        [DebuggerStepThrough]
        public Int32Box(int x, int y, int z, int width, int height, int depth)
        {
            _x = x;
            _y = y;
            _z = z;
            _width = width;
            _height = height;
            _depth = depth;
        }

        /// <summary>
        /// Empty Int32Box.
        /// </summary>
        public static Int32Box Empty
        {
            [DebuggerStepThrough]
            get
            {
                return empty;
            }
        }

        /// <summary>
        /// Drops z and depth and gives the xy footprint as an Int32Rect, for example
        /// (1,2,3)-(4,5,6) gives the rect (1,2) with size 4x5.
        /// </summary>
        public Int32Rect BoxSlice
        {
            [DebuggerStepThrough]
            get
            {
                return new Int32Rect(_x, _y, _width, _height); 
            }
        }

        /// <summary>
        /// This property indicates whether a Int32Box is the Empty Int32Box, which has no position and no area.
        /// </summary>
        /// <value>
        /// If position, Width, Height and Depth are all zero, this property will return true. Otherwise it will return false.
        /// </value>
        public bool IsEmpty
        {
            [DebuggerStepThrough]
            get
            {
                // Emptiness needs all six fields at zero; a box with zero width but a nonzero
                // position is not Empty.
                if (_x == 0 && _y == 0 && _z == 0 && _width == 0 && _height == 0 && _depth == 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// The X coordinate of the top left point of the Int32Box.
        /// </summary>
        public int X
        {
            get
            {
                return _x;
            }

            set
            {
                _x = value;
            }
        }

        /// <summary>
        /// The Y coordinate of the top left point of the Int32Box.
        /// </summary>
        public int Y
        {
            get
            {
                return _y;
            }

            set
            {
                _y = value;
            }
        }

        /// <summary>
        /// The Z coordinate of the top left point of the Int32Box.
        /// </summary>
        public int Z
        {
            get
            {
                return _z;
            }

            set
            {
                _z = value;
            }
        }

        /// <summary>
        /// The width the Int32Box
        /// </summary>
        public int Width
        {
            get
            {
                return _width;
            }

            set
            {
                _width = value;
            }
        }

        /// <summary>
        /// The height the Int32Box
        /// </summary>
        public int Height
        {
            get
            {
                return _height;
            }

            set
            {
                _height = value;
            }
        }

        /// <summary>
        /// The depth of the Int32Box
        /// </summary>
        public int Depth
        {
            get
            {
                return _depth;
            }

            set
            {
                _depth = value;
            }
        }

        /// <summary>
        /// Operator == returns true if all the properties of the two Int32Boxes match
        /// </summary>
        /// <returns>bool - true if all the properties of the two Int32Boxes match </returns>
        /// <param name="int32Box1">first rectangle to compare</param>
        /// <param name="int32Box2">second rectangle to compare</param>
        [DebuggerStepThrough]
        public static bool operator == (Int32Box int32Box1, Int32Box int32Box2)
        {
            // Compares all six fields directly, so for these fields it agrees with the static
            // Equals and GetHashCode.
            if (int32Box1.X == int32Box2.X &&
                int32Box1.Y == int32Box2.Y &&
                int32Box1.Z == int32Box2.Z &&
                int32Box1.Width == int32Box2.Width &&
                int32Box1.Height == int32Box2.Height &&
                int32Box1.Depth == int32Box2.Depth)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Operator != returns true if any the properties of the two Int32Boxes do not match
        /// </summary>
        /// <returns>bool - true if any the properties of the two Int32Boxes do not match </returns>
        /// <param name="int32Box1">first Int32Box to compare</param>
        /// <param name="int32Box2">second Int32Box to compare</param>
        [DebuggerStepThrough]
        public static bool operator != (Int32Box int32Box1, Int32Box int32Box2)
        {
            return !(int32Box1 == int32Box2);
        }

        /// <summary>
        /// Equals - compares this Int32Box with the passed in object.
        /// </summary>
        /// <returns>bool - true if the object is an instance of Int32Box and if it's equal to "this".</returns>
        /// <param name="o">Object to compare to "this"</param>
        [DebuggerStepThrough]
        public override bool Equals(Object o)
        {
            // Null and non-Int32Box objects are unequal; boxed Int32Box values are unboxed and
            // compared field by field.
            if ((null == o) || !(o is Int32Box))
            {
                return false;
            }

            Int32Box value = (Int32Box) o;
            return Equals(this,value);
        }

        /// <summary>
        /// Equals - compares this Int32Box with the passed in Int32Box.
        /// </summary>
        /// <returns>bool - true if the passed in Int32Box is equal to "this".</returns>
        /// <param name="value">Int32Box to compare to "this"</param>
        [DebuggerStepThrough]
        public bool Equals(Int32Box value)
        {
            return Equals(this,value);
        }

        /// <summary>
        /// Equals - compares two Int32Boxes.
        /// </summary>
        /// <returns>bool - true if the two Int32Boxes are equal.</returns>
        /// <param name="int32Box1">first Int32Box to compare</param>
        /// <param name="int32Box2">second Int32Box to compare</param>
        [DebuggerStepThrough]
        public static bool Equals(Int32Box int32Box1, Int32Box int32Box2)
        {
            // An Empty box equals only another Empty box; otherwise all six fields must match.
            if (int32Box1.IsEmpty)
            {
                return int32Box2.IsEmpty;
            }
            else
            {
                return int32Box1.X.Equals(int32Box2.X) &&
                       int32Box1.Y.Equals(int32Box2.Y) &&
                       int32Box1.Z.Equals(int32Box2.Z) &&
                       int32Box1.Width.Equals(int32Box2.Width) &&
                       int32Box1.Height.Equals(int32Box2.Height) &&
                       int32Box1.Depth.Equals(int32Box2.Depth);
            }
        }

        /// <summary>
        /// Intersect - Returns the box that is covered by this Int32Box and the passed in Int32Box.
        /// If the passed in Int32Box is Empty, this Int32Box is returned.
        /// </summary>
        /// <returns>Int32Box - the intersection, or Empty if the boxes do not overlap.</returns>
        /// <param name="other">Int32Box to intersect with "this"</param>
        [DebuggerStepThrough]
        public Int32Box Intersect(Int32Box other)
        {
            // An Empty argument leaves this box unchanged instead of giving an empty intersection.
            if (other == Empty)
            {
                return this;
            }

            int left = Math.Max(_x, other._x);
            int top = Math.Max(_y, other._y);
            int near = Math.Max(_z, other._z);
            // Far edges are position plus size and can overflow int for values near int.MaxValue.
            int right = Math.Min(_x + _width, other._x + other._width);
            int bottom = Math.Min(_y + _height, other._y + other._height);
            int far = Math.Min(_z + _depth, other._z + other._depth);
            // Boxes that only touch, or have zero or negative extent on an axis, give Empty, for
            // example x ranges [0,5) and [5,8).
            if (left >= right || top >= bottom || near >= far)
            {
                return Empty;
            }

            // Example: (0,0,0)-(10,10,10) and (5,5,5)-(10,10,10) give (5,5,5)-(5,5,5).
            return new Int32Box(left, top, near, right - left, bottom - top, far - near);
        }

        /// <summary>
        /// Union - Returns the smallest box that contains this Int32Box and the passed in Int32Box.
        /// Empty Int32Boxes are ignored.
        /// </summary>
        /// <returns>Int32Box - the enclosing box.</returns>
        /// <param name="other">Int32Box to unite with "this"</param>
        [DebuggerStepThrough]
        public Int32Box Union(Int32Box other)
        {
            // Empty boxes are skipped on either side so the origin is not pulled into the union.
            if (other == Empty)
            {
                return this;
            }

            if (this == Empty)
            {
                return other;
            }

            int left = Math.Min(_x, other._x);
            int top = Math.Min(_y, other._y);
            int near = Math.Min(_z, other._z);
            int right = Math.Max(_x + _width, other._x + other._width);
            int bottom = Math.Max(_y + _height, other._y + other._height);
            int far = Math.Max(_z + _depth, other._z + other._depth);
            // Example: (0,0,0)-(2,2,2) and (5,5,5)-(1,1,1) give (0,0,0)-(6,6,6), which also covers
            // the gap between them.
            return new Int32Box(left, top, near, right - left, bottom - top, far - near);
        }

        /// <summary>
        /// GetHashCode - Returns the HashCode for this Int32Box
        /// </summary>
        /// <returns>int - the HashCode for this Int32Box</returns>
        [DebuggerStepThrough]
        public override int GetHashCode()
        {
            // Empty hashes to 0 so that equal boxes get equal hash codes.
            if (IsEmpty)
            {
                return 0;
            }
            else
            {
                // Perform field-by-field XOR of HashCodes
                return X.GetHashCode() ^
                       Y.GetHashCode() ^
                       Z.GetHashCode() ^
                       Width.GetHashCode() ^
                       Height.GetHashCode() ^
                       Depth.GetHashCode();
            }
        }

        /// <summary>
        /// ToString - Returns the string representation of this Int32Box.
        /// Format is "(X,Y,Z) - (Width,Height,Depth)", or "Empty" for the Empty Int32Box.
        /// </summary>
        /// <returns>String - representation of this Int32Box.</returns>
        public override string ToString()
        {
            return ConvertToString(null /* format string */, null /* format provider */);
        }

        /// <summary>
        /// ToString - Returns the string representation of this Int32Box using the given format provider.
        /// Format is "(X,Y,Z) - (Width,Height,Depth)", or "Empty" for the Empty Int32Box.
        /// </summary>
        public string ToString(IFormatProvider provider)
        {
            return ConvertToString(null /* format string */, provider);
        }

        #region IFormattable

        /// <summary>
        /// IFormattable.ToString - Returns the string representation of this Int32Box.
        /// Format is "(X,Y,Z) - (Width,Height,Depth)", or "Empty" for the Empty Int32Box.
        /// </summary>
        /// <returns>String - representation of this Int32Box.</returns>
        string IFormattable.ToString(string format, IFormatProvider provider)
        {
            return ConvertToString(format, provider);
        }

        #endregion IFormattable

        #region Private Methods

        /// <summary>
        /// Implement the formatting functionality for ToString() and IFormattable.ToString
        /// </summary>
        /// <param name="format">The format string; it is not used</param>
        /// <param name="provider">IFormatProvider, it's null for ToString()</param>
        /// <returns>The string representation of Int32Box</returns>
        internal string ConvertToString(string format, IFormatProvider provider)
        {
            // The format string is ignored; only the provider affects how the numbers are written.
            if (IsEmpty)
            {
                return "Empty";
            }

            return String.Format(provider,
                                 "({0},{1},{2}) - ({3},{4},{5})",
                                 _x,
                                 _y,
                                 _z,
                                 _width,
                                 _height,
                                 _depth);
        }

        #endregion PrivatePropertyAccessors
    }
}

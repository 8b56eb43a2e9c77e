using System;

namespace Zenlelio.Micro.Imaging.Primitives
{
    /// <summary>
    /// 2d image2dNative border
    /// </summary>
    public struct Image2dBorder : ICloneable
    {
        /// <summary>
        /// left
        /// </summary>
        public int left;
        /// <summary>
        /// top
        /// </summary>
        public int top;
        /// <summary>
        /// right
        /// </summary>
        public int right;
        /// <summary>
        /// bottom
        /// </summary>
        public int bottom;

        /// <summary>
        /// mode
        /// </summary>
        public int mode;

        /// <summary>
        /// arbitrary data related to the meaning of the border
        /// </summary>
        public object relatedData;

        /// <summary>
        /// Indicates if the border will be written back to the source
        /// </summary>
        private bool useAsMargin;

        /// <summary>
        /// Storage for our empty border instance
        /// </summary>
        private static readonly Image2dBorder empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="Image2dBorder"/> struct.
        /// </summary>
        /// <param name="uniformLength">Length of the uniform.</param>
        public Image2dBorder(int uniformLength)
        {
            // Only this constructor rejects negative lengths. The others accept any side values,
            // including negative ones.
            if (uniformLength < 0)
                throw new System.ArgumentOutOfRangeException("uniformLength");
            left = top = right = bottom = uniformLength;
            // Constructors without a mode argument default to Reflect.
            mode = (int)BorderMode.Reflect;
            relatedData = null;
            useAsMargin = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image2dBorder"/> struct.
        /// </summary>
        /// <param name="uniformLength">Length of the uniform.</param>
        /// <param name="mode">The mode.</param>
        public Image2dBorder(int uniformLength, BorderMode mode)
        {
            left = top = right = bottom = uniformLength;
            this.mode = (int)mode;
            relatedData = null;
            useAsMargin = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image2dBorder"/> struct.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="top">The top.</param>
        /// <param name="right">The right.</param>
        /// <param name="bottom">The bottom.</param>
        public Image2dBorder(int left, int top, int right, int bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
            this.mode = (int)BorderMode.Reflect;
            relatedData = null;
            useAsMargin = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image2dBorder"/> struct.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="top">The top.</param>
        /// <param name="right">The right.</param>
        /// <param name="bottom">The bottom.</param>
        /// <param name="mode">The mode.</param>
        public Image2dBorder(int left, int top, int right, int bottom, BorderMode mode)
        {

            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
            this.mode = (int)mode;
            relatedData = null;
            useAsMargin = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Image2dBorder"/> struct.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="top">The top.</param>
        /// <param name="right">The right.</param>
        /// <param name="bottom">The bottom.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="relatedData">The related data.</param>
        /// <param name="useAsMargin">UseAsMargin.</param>
        public Image2dBorder(int left, int top, int right, int bottom, BorderMode mode, object relatedData, bool useAsMargin)
        {

            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
            this.mode = (int)mode;
            this.relatedData = relatedData;
            this.useAsMargin = useAsMargin;
        }

        /// <summary>
        /// Gets the empty.
        /// </summary>
        /// <value>The empty.</value>
        public static Image2dBorder Empty
        {
            // Empty is the default struct: all sides 0, mode 0, no related data and not a margin.
            // new Image2dBorder(0) compares equal to it only when BorderMode.Reflect has the value
            // 0.
            get { return empty; }
        }

        /// <summary>
        /// Gets the width of the total.
        /// </summary>
        /// <value>The width of the total.</value>
        public int TotalWidth
        {
            // Sum of the horizontal margins in pixels. For example, left 2 and right 3 give 5.
            get { return this.left + this.right; }
        }

        /// <summary>
        /// Gets the height of the total.
        /// </summary>
        /// <value>The height of the total.</value>
        public int TotalHeight
        {
            get { return this.top + this.bottom; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is uniform.
        /// </summary>
        /// <value><c>true</c> if this instance is uniform; otherwise, <c>false</c>.</value>
        public bool IsUniform
        {
            // True when all four sides are equal. The mode plays no part.
            get { return left == right && bottom == top && top == left; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
        public bool IsEmpty
        {
            // Looks only at the sides, so a border with zero sides but a different mode is empty
            // yet not == Empty.
            get { return left == 0 && top == 0 && right == 0 && bottom == 0; }
        }

        /// <summary>
        /// Gets or sets the left.
        /// </summary>
        /// <value>The left.</value>
        public int Left
        {
            get { return left; }
            set { left = value; }
        }

        /// <summary>
        /// Gets or sets the top.
        /// </summary>
        /// <value>The top.</value>
        public int Top
        {
            get { return top; }
            set { top = value; }
        }

        /// <summary>
        /// Gets or sets the right.
        /// </summary>
        /// <value>The right.</value>
        public int Right
        {
            get { return right; }
            set { right = value; }
        }

        /// <summary>
        /// Gets or sets the bottom.
        /// </summary>
        /// <value>The bottom.</value>
        public int Bottom
        {
            get { return bottom; }
            set { bottom = value; }
        }

        /// <summary>
        /// Gets or sets the border mode.
        /// </summary>
        /// <value>The border mode.</value>
        public BorderMode Mode
        {
            // mode is stored as an int, so any int written to the field comes back cast to
            // BorderMode even if no member has that value.
            get { return (BorderMode)mode; }
            set { mode = (int)value; }
        }

        /// <summary>
        /// Gets or sets the arbitary data related to meaning of the border.
        /// </summary>
        /// <value>Related data</value>
        public object RelatedData
        {
            get { return relatedData; }
            set { relatedData = value; }
        }

        /// <summary>
        /// Indicates if the border will be written back to the source
        /// </summary>
        public bool UseAsMargin
        {
            get { return useAsMargin; }
            set { useAsMargin = value; }
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="t1">The t1.</param>
        /// <param name="t2">The t2.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(Image2dBorder t1, Image2dBorder t2)
        {
            // Equality covers the four sides and the mode. relatedData and useAsMargin are
            // ignored, so borders that differ only there are equal.
            return (t1.left == t2.left && t1.top == t2.top &&
                    t1.bottom == t2.bottom && t1.right == t2.right && t1.mode == t2.mode);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="t1">The t1.</param>
        /// <param name="t2">The t2.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(Image2dBorder t1, Image2dBorder t2)
        {
            return !(t1 == t2);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // XOR of the sides without the mode, which keeps equal borders hashing alike. Every
            // uniform border hashes to 0, e.g. 3^3^3^3, and so do mirrored ones such as left 1,
            // top 2, right 1, bottom 2.
            return left.GetHashCode() ^ top.GetHashCode() ^ right.GetHashCode() ^ bottom.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Null or any other type gives false. A boxed border is unboxed and compared with ==.
            if (obj is Image2dBorder)
            {
                Image2dBorder o = (Image2dBorder)obj;
                return this == o;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Image2dBorder"/> is equal to this instance.
        /// </summary>
        /// <param name="border">The <see cref="Image2dBorder"/> to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="Image2dBorder"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(Image2dBorder border)
        {
            return this == border;
        }

        /// <summary>
        /// Determines whether this instance is inside the given border.
        /// </summary>
        /// <param name="border">The border.</param>
        /// <returns>
        /// 	<c>true</c> if this instance is inside the specified border; otherwise, <c>false</c>.
        /// </returns>
        public bool IsInside(Image2dBorder border)
        {
            // True when each side of this border is at least the matching side of the argument.
            // For example, (3,3,3,3) against (2,2,2,2) gives true, while one smaller side gives
            // false.
            return (left >= border.left && top >= border.top &&
                    bottom >= border.bottom && right >= border.right);
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format("{0},{1},{2},{3} - {4}", Left, Top, Right, Bottom, Mode);
        }

        /// <summary>
        /// Inflates the border structure.
        /// </summary>
        /// <param name="deltaBorder">The delta border.</param>
        public void Inflate(Image2dBorder deltaBorder)
        {
            // Adds side by side with no range check. Mode, relatedData and useAsMargin stay as
            // they are. Because this is a mutating struct method, calling it on a value read from
            // a property or a readonly field changes only a copy.
            left += deltaBorder.Left;
            top += deltaBorder.Top;
            right += deltaBorder.Right;
            bottom += deltaBorder.Bottom;
        }

        /// <summary>
        /// Inflates the border structure.
        /// </summary>
        /// <param name="deltaBorder">The delta border.</param>
        public void Inflate(int deltaBorder)
        {
            left += deltaBorder;
            top += deltaBorder;
            right += deltaBorder;
            bottom += deltaBorder;
        }

        /// <summary>
        /// Deflates the border structure.
        /// </summary>
        /// <param name="deltaBorder">The delta border.</param>
        public void Deflate(Image2dBorder deltaBorder)
        {
            // Subtracts side by side without clamping, so sides can become negative. For example,
            // 2 deflated by 3 gives -1.
            left -= deltaBorder.Left;
            top -= deltaBorder.Top;
            right -= deltaBorder.Right;
            bottom -= deltaBorder.Bottom;
        }

        /// <summary>
        ///Deflates the border structure.
        /// </summary>
        /// <param name="deltaBorder">The delta border.</param>
        public void Deflate(int deltaBorder)
        {
            left -= deltaBorder;
            top -= deltaBorder;
            right -= deltaBorder;
            bottom -= deltaBorder;
        }

        /// <summary>
        /// Create an exact copy of this <see cref="Image2dBorder"/>.
        /// </summary>
        /// <returns>The clone of this instance.</returns>
        public object Clone()
        {
            // Field-by-field copy, the same as plain struct assignment. relatedData still refers
            // to the same object.
            Image2dBorder ret = new Image2dBorder();
            ret.left = left;
            ret.top = top;
            ret.right = right;
            ret.bottom = bottom;
            ret.mode = mode;
            ret.relatedData = relatedData;
            ret.useAsMargin = useAsMargin;
            return ret;
        }
    }
}

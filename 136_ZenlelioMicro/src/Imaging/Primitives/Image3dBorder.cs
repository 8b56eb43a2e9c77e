/*
 * Holds the border widths of a 3D image, one per side: left and right on X, top and bottom on Y,
 * front and back on Z. It also keeps a border mode stored as an int, an untyped data object and a
 * margin flag. The Total properties add opposite sides, and BorderSlice reduces the border to its
 * four in-plane sides as a 2D border. Equality compares the six sides and the mode but ignores
 * relatedData and useAsMargin. Inflate and Deflate change the struct in place, so on a copy they
 * only change that copy.
 */
namespace Zenlelio.Micro.Imaging.Primitives
{
	public struct Image3dBorder
	{
		public int left;
		public int top;
		public int front;
		public int right;
		public int bottom;
		public int back;

		/// <summary>
		/// Kept as a raw int; the Mode property casts it to and from BorderMode.
		/// </summary>
		public int mode;
		public object relatedData;

		/// <summary>
		/// Never assigned, so Empty is the default value: all sides zero, mode 0, no related data
		/// and useAsMargin false.
		/// </summary>
		private static readonly Image3dBorder empty;
		/// <summary>
		/// Passed on by BorderSlice but not compared by ==, Equals or GetHashCode.
		/// </summary>
		private bool useAsMargin;

		public Image3dBorder(int uniformLength)
		{
			// The chained assignment gives every side the same value; for example 2 gives
			// TotalWidth, TotalHeight and TotalDepth of 4 each.
			this.left = top = front = right = bottom = back = uniformLength;

			mode = (int)BorderMode.Constant;
			relatedData = null;
			useAsMargin = false;
		}

		public Image3dBorder(int uniformLength, BorderMode mode)
		{
			this.left = top = front = right = bottom = back = uniformLength;

			this.mode = (int)mode;
			relatedData = null;
			useAsMargin = false;
		}
		public Image3dBorder(int left, int top, int front, int right, int bottom, int back)
		{
			this.left = left;
			this.top = top;
			this.front = front;
			this.right = right;
			this.bottom = bottom;
			this.back = back;
			mode = (int)BorderMode.Constant;
			relatedData = null;
			useAsMargin = false;
		}

		public Image3dBorder(int left, int top, int front, int right, int bottom, int back, BorderMode mode)
		{
			this.left = left;
			this.top = top;
			this.front = front;
			this.right = right;
			this.bottom = bottom;
			this.back = back;
			this.mode = (int)mode;
			relatedData = null;
			useAsMargin = false;
		}

		public static Image3dBorder Empty => empty;

		public Image2dBorder BorderSlice
		{
			get
			{
				// Front and back are dropped; mode, related data and the margin flag carry over to
				// the 2D border.
				return new Image2dBorder(left, top, right, bottom, Mode, relatedData, useAsMargin);
			}
		}
		public int TotalWidth
		{
			get
			{
				return left + right;
			}
		}

		public int TotalHeight
		{
			get
			{
				return top + bottom;
			}
		}

		public int TotalDepth
		{
			get
			{
				return front + back;
			}
		}

		public bool IsUniform
		{
			// True only when all six sides equal left.
			get { return (left == right) && (bottom == top) && (top == left) && (front == back) && (front == left); }
		}

		public bool IsEmpty
		{
			// Looks only at the six sides; the mode and related data do not affect it.
			get { return (left == 0) && (top == 0) && (front == 0) && (right == 0) && (bottom == 0) && (back == 0); }
		}

		public int Left
		{
			get
			{
				return left;
			}
			set
			{
				left = value;
			}
		}

		public int Top
		{
			get
			{
				return top;
			}
			set
			{
				top = value;
			}
		}

		public int Front
		{
			get
			{
				return front;
			}
			set
			{
				front = value;
			}
		}

		public int Right
		{
			get
			{
				return right;
			}
			set
			{
				right = value;
			}
		}

		public int Bottom
		{
			get
			{
				return bottom;
			}
			set
			{
				bottom = value;
			}
		}

		public int Back
		{
			get
			{
				return back;
			}
			set
			{
				back = value;
			}
		}

		public BorderMode Mode
		{
			get { return (BorderMode)mode; }
			set { mode = (int)value; }
		}

		public object RelatedData
		{
			get { return relatedData; }
			set
			{
				relatedData = value;
			}
		}

		public bool UseAsMargin
		{
			get { return useAsMargin; }
			set { useAsMargin = value; }
		}

		public static bool operator ==(Image3dBorder t1, Image3dBorder t2)
		{
			// Sides and mode must all match; relatedData and useAsMargin are not compared.
			return ((((t1.left == t2.left) && (t1.top == t2.top)) && (t1.front == t2.front)) && (((t1.bottom == t2.bottom) && (t1.right == t2.right)) && (t1.back == t2.back))) && (t1.mode == t2.mode);
		}

		public static bool operator !=(Image3dBorder t1, Image3dBorder t2)
		{
			return !(t1 == t2);
		}

		public override string ToString()
		{
			return string.Format("{0},{1},{2},{3},{4},{5} - {6}", Left, Top, Front, Right, Bottom, Back, Mode);
		}

		public override int GetHashCode()
		{
			// XORs the six sides without the mode, so borders that differ only in mode share a
			// hash, which stays consistent with ==.
			return left.GetHashCode() ^ top.GetHashCode() ^ right.GetHashCode() ^ bottom.GetHashCode() ^ front.GetHashCode() ^ back.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj is Image3dBorder)
			{
				Image3dBorder src = (Image3dBorder)obj;
				return this == src;
			}

			return false;
		}

		public bool Equals(Image3dBorder border)
		{
			return this == border;
		}

		public bool IsInside(Image3dBorder border)
		{
			// True when every side of this border is at least the matching side of the argument;
			// for example, all sides 3 against all sides 2 gives true.
			if (left >= border.left && top >= border.top && front >= border.front && bottom >= border.bottom && right >= border.right && back >= border.back)
				return true;

			return false;
		}

		public void Inflate(Image3dBorder deltaBorder)
		{
			// Adds the sides one by one and leaves mode and data alone.
			left = left + deltaBorder.Left;
			top = top + deltaBorder.Top;
			front = front + deltaBorder.Front;
			right = right + deltaBorder.Right;
			bottom = bottom + deltaBorder.Bottom;
			back = back + deltaBorder.Back;
		}

		public void Deflate(Image3dBorder deltaBorder)
		{
			// Subtracts the sides one by one with no clamping, so a side can become negative.
			left = left - deltaBorder.Left;
			top = top - deltaBorder.Top;
			front = front - deltaBorder.Front;
			right = right - deltaBorder.Right;
			bottom = bottom - deltaBorder.Bottom;
			back = back - deltaBorder.Back;
		}
	}
}

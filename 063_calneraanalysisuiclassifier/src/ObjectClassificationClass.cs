/*
 * Describes one object class by name, colour and active flag, with field-by-field equality so that
 * two instances with the same values are equal; a new instance starts active, blue and named
 * "Class #1".
 */
using System;
using System.Drawing;

namespace calnera.analysis.ui.classifier
{
	public class ObjectClassificationClass : System.IEquatable<ObjectClassificationClass>
	{ 
		public String Name;
		public Color Color;
		public bool Active;

		public ObjectClassificationClass()
		{
			Active = true;
			Name = "Class #1";
			Color = Color.Blue;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as ObjectClassificationClass);
		}

		/// <summary>
		/// Returns true only when Active, Color and Name all match; Name uses ordinal string
		/// equality, so the comparison is case-sensitive.
		/// </summary>
		public bool Equals(ObjectClassificationClass other)
		{
			if (other == (ObjectClassificationClass)null)
			{
				return false;
			}

			if (Active != other.Active) return false;
			if (Color != other.Color) return false;
			if (Name != other.Name) return false;
						
			return true;
		}

		/// <summary>
		/// XORs the hashes of the same three fields Equals compares; because the fields are public
		/// and mutable, editing an instance changes its hash while it sits in a hashed collection.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = Active.GetHashCode();
			if (Color != null)
				hash ^= Color.GetHashCode();
			if (Name != null)
				hash ^= Name.GetHashCode();
			return hash;
		}

		/// <summary>
		/// Handles a null on either side before calling Equals, so == does not throw for null
		/// operands.
		/// </summary>
		public static bool operator ==(ObjectClassificationClass left, ObjectClassificationClass right)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals(left, right))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)left == null) || ((object)right == null))
			{
				return false;
			}

			// Return true if the fields match:
			return left.Equals(right);
		}

		public static bool operator !=(ObjectClassificationClass left, ObjectClassificationClass right)
		{
			return !(left == right);
		}

	}
}

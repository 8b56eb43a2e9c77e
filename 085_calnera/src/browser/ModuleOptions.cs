/*
 * Wraps a raw DataBuffer pointer in a value type that compares and hashes by address and converts
 * implicitly to and from the pointer. The == and != overloads accept any mix of wrapper and raw
 * pointer. Zero holds the null pointer. DataBufferArray keeps a fixed-length array of raw
 * DataBuffer pointers sized at construction.
 */
using System;

namespace calnera.browser
{
	public unsafe struct DataBufferPtr : IEquatable<DataBufferPtr>
	{
		public static DataBufferPtr Zero;

		static DataBufferPtr()
		{
			// Zero wraps the null pointer, so comparing a wrapper with Zero tests for null.
			Zero = new DataBufferPtr(null);
		}

		public DataBufferPtr(DataBuffer* ptr)
		{
			m_ptr = ptr;
		}

		public bool Equals(DataBufferPtr o)
		{
			return m_ptr == o.m_ptr;
		}

		public override int GetHashCode()
		{
			// Casting the address to int keeps only its low 32 bits on a 64-bit process, so
			// distinct pointers can share a hash code while Equals still compares full addresses.
			return (int)(nint)m_ptr;
		}

		public DataBuffer* Ptr
		{
			get
			{
				return m_ptr;
			}
		}

		public DataBuffer* op_MemberSelection()
		{
			return m_ptr;
		}

		public static bool operator !=(DataBufferPtr v1, DataBufferPtr v2)
		{
			return v1.m_ptr != v2.m_ptr;
		}

		public static bool operator !=(DataBuffer* v1, DataBufferPtr v2)
		{
			return v1 != v2.m_ptr;
		}

		public static bool operator !=(DataBufferPtr v1, DataBuffer* v2)
		{
			return v1.m_ptr != v2;
		}

		public static bool operator ==(DataBufferPtr v1, DataBufferPtr v2)
		{
			return v1.m_ptr == v2.m_ptr;
		}

		public static bool operator ==(DataBuffer* v1, DataBufferPtr v2)
		{
			return v1 == v2.m_ptr;
		}

		public static bool operator ==(DataBufferPtr v1, DataBuffer* v2)
		{
			return v1.m_ptr == v2;
		}

		public static implicit operator DataBuffer*(DataBufferPtr value)
		{
			return value.m_ptr;
		}

		public static implicit operator DataBufferPtr(DataBuffer* ptr)
		{
			return new DataBufferPtr(ptr);
		}

		private DataBuffer* m_ptr;
	}
}

namespace calnera.browser.filter
{
	public unsafe partial class DataBufferArray
	{
		public DataBufferArray(int length)
		{
			// New array elements are zeroed, so every slot starts as a null pointer.
			m_items = new calnera.browser.DataBuffer*[length];
		}

		public int Length
		{
			get
			{
				return m_items.Length;
			}
		}

		private calnera.browser.DataBuffer*[] m_items;
	}
}

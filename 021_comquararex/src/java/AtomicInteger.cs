/*
 * Wraps an Int32 that compareAndSet and incrementAndGet change through Interlocked operations.
 */
using System;
using System.Threading;

namespace com.quararex.java
{
	public class AtomicInteger
	{
		private Int32 _value; 
		
		private Object _lockObject = new Object();

		public AtomicInteger()
		{
			_value = 0;
		}

		public AtomicInteger(Int32 value)
		{
			_value = value;
		}

		/// <summary>
		/// Returns true only if the value equaled expect and was swapped: with value 5,
		/// compareAndSet(5, 7) returns true and stores 7.
		/// </summary>
		public Boolean compareAndSet(Int32 expect, Int32 update)
		{
			Boolean set = false;

			lock (_lockObject)
			{ 
				// If value = expect, change value to update
				set = Interlocked.CompareExchange(ref _value, update, expect) == expect;
			}

			return set;
		}

		public Int32 incrementAndGet()
		{
			return Interlocked.Increment(ref _value);
		}
	}
}

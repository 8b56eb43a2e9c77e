using System;

namespace com.quararex.common.utils
{
	public class UniqueID
	{
		public UniqueID()
		{
		}

		/**
		 * Generate a guid with a prefix.
		 */
		public static String generateGUID(String prefix)
		{
			// The prefix is joined with no separator; a null prefix adds nothing.
			return String.Format("{0}{1}", prefix, generateGUID());
		}

		/**
		 * Generate a guid.
		 */
		public static String generateGUID()
		{
            // "N" gives 32 hex digits with no hyphens or braces, so the ID is always 32 chars plus
            // the prefix.
            return Guid.NewGuid().ToString("N");
		}
	}
}

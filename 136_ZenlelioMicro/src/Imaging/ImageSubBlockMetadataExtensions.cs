/*
 * Adds a null-checked test for whether sub block metadata carries a given tag.
 */
#region Using Directives

using System;
using Zenlelio.Micro.Metadata;

#endregion //Using Directives

namespace Zenlelio.Micro.Imaging
{
	public static class ImageSubBlockMetadataExtensions
	{
		#region Public API

		public static bool HasTag(this ImageSubBlockMetadata self, string tag)
		{
			if (self == null)
				throw new ArgumentNullException(nameof(self));

			// HasTags is checked first, so the lookup never creates the tag collection.
			return self.HasTags && self.Tags.Contains(tag);
		}


		#endregion //Public API


	} //end of class ImageSubBlockMetadataExtensions
} //end of namespace Zenlelio.Micro.Imaging

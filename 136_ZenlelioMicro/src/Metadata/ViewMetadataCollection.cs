using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
	public class ViewMetadataCollection : System.Collections.ObjectModel.Collection<ViewMetadata>, IXPersistable
	{
	    /// <summary>
	    /// Searches for a view with a given id. If the requested view is not part of the collection a new
	    /// view will be created and added to the collection.
	    /// </summary>
	    /// <param name="id">Id of the view to search for</param>
	    /// <returns>View with given id, never <code>null</code>.</returns>
	    public ViewMetadata Open(string id)
		{
			foreach (ViewMetadata lc in this)
			{
				// Ordinal string comparison; the first match wins if ids repeat.
				if (lc.Id == id)
				{
					return lc;
				}
			}
			// Only reached when no view matched, so each call with an unknown id adds exactly one
			// view.
			ViewMetadata newChannel = new ViewMetadata();
			newChannel.Id = id;
			this.Add(newChannel);
			return newChannel;
		}

		/// <summary>
		/// Searches for a view with a given id. If the requested view is not part of the collection
		/// <code>null</code> is returned.
		/// </summary>
		/// <param name="id">Id of the view to search for</param>
		/// <returns>View with given id, or <code>null</code> if the view was not found.</returns>
		public ViewMetadata Find (string id)
		{
			foreach (ViewMetadata lc in this)
			{
				if (lc.Id == id)
				{
					return lc;
				}
			}
			return null;
		}

		public ViewMetadataCollection Clone()
		{
			ViewMetadataCollection res = new ViewMetadataCollection();
			foreach (ViewMetadata channel in this)
			{
				// Each view is cloned so the copy shares no view objects with this collection.
				res.Add(channel.Clone());
			}
			return res;
		}

		#region IXPersistable Members

		public void LoadFromXml(IXStorage st)
		{
			// Clearing first makes loading replace the contents instead of appending to them.
			this.Clear();
			foreach (IXStorage child in st.GetElements("View"))
			{

				ViewMetadata channel = new ViewMetadata();
				channel.LoadFromXml(child);
				this.Add(channel);
			}
		}

		public void SaveToXml(IXStorage st)
		{
			// Existing child nodes are removed so saving twice does not duplicate View elements.
			st.RemoveNodes();
			foreach (ViewMetadata channel in this)
			{
				st.SaveAddElementData("View", channel);
			}
		}

		#endregion
	}
}

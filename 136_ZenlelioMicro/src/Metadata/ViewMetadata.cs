/*
 * Holds a view's id and name on top of the shared metadata store, and writes them as Id and Name
 * attributes alongside the base store's XML. Clone creates an empty view and lets the overridden
 * AddClonedItems copy the base items together with both fields.
 */
using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
	public class ViewMetadata : MetadataStore
	{
		private string name;
		private string id = "1";
		public string Name
		{
			get { return this.name; }
			set { this.name = value;}
		}

		public string Id
		{
			get { return this.id;}
			set { this.id = value;}
		}

		public ViewMetadata Clone()
		{
			ViewMetadata res = new ViewMetadata();
			this.AddClonedItems(res);
			return res;
		}

		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);
			// The as-cast lets a target that is not a ViewMetadata receive only the base items.
			ViewMetadata res = store as ViewMetadata;
			if (res != null)
			{
				res.id = this.id;
				res.name = this.name;
			}
		}

		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);
			id = st.GetAttributeValue("Id", string.Empty);
			name = st.GetAttributeValue("Name", string.Empty);
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);
			st.SetAttributeValue("Id", this.Id);
			// Id is always written, while Name is written only when it is non-empty.
			if (!string.IsNullOrEmpty(this.name))
			{
				st.SetAttributeValue("Name", this.name);
			}
		}

		protected override string[] GetSchemaPath()
		{
			return new string[] { "View"};
		}
	}
}

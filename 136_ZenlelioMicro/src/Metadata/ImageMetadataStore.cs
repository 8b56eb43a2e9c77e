#region Using Directives

using Zenlelio.Micro;
using System;

#endregion

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Represents the metadata for an image document or annotation.
	/// </summary>
	public class ImageMetadataStore : ImageMetadataNodeStore
	{
		/// <summary>
		/// Created on first access through the matching property; stays null until then, so the
		/// Has* checks and saving can tell "never used" apart from "empty".
		/// </summary>
		private ImageMetadataNodeCollection metadataNodes;
		private ViewMetadataCollection views;
		private AttachmentInfoMetadataCollection attachmentInfos;
		private CustomAttributeElementCollection customAttributes;

		// Constructors ==========================================================================
		#region --- Constructors ----

		public ImageMetadataStore() { }

		#endregion

		// Object Model ==========================================================================
		#region --- Object Model ----

		public ImageMetadataNodeCollection MetadataNodes
		{
			get
			{
				if (metadataNodes == null)
				{
					metadataNodes = new ImageMetadataNodeCollection();
				}
				return metadataNodes;
			}
		}

		public bool HasMetadataNodes
		{
			// Reads the field, not the property, so asking never creates an empty collection.
			get { return metadataNodes != null && metadataNodes.Count > 0; }
		}

		public ViewMetadataCollection Views
		{
			get
			{
				if (views == null)
				{
					views = new ViewMetadataCollection();
				}
				return views;
			}
		}

		public bool HasViews
		{
			get { return views != null && views.Count > 0; }
		}

		public AttachmentInfoMetadataCollection AttachmentInfos
		{
			get
			{
				if (attachmentInfos == null)
				{
					attachmentInfos = new AttachmentInfoMetadataCollection();
				}
				return attachmentInfos;
			}
		}

		public bool HasAttachmentInfos
		{
			get { return attachmentInfos != null && attachmentInfos.Count > 0; }
		}

		/// <summary>
		/// Named texts stored with the image (saved as "CustomAttributes").
		/// </summary>
		public CustomAttributeElementCollection CustomAttributes
		{
			get
			{
				if (customAttributes == null)
				{
					customAttributes = new CustomAttributeElementCollection();
				}
				return customAttributes;
			}
		}

		/// <summary>
		/// The bit count of one component and the pixel type of the image; null when the image
		/// information holds no pixel type.
		/// </summary>
		public Tuple<int, Zenlelio.Micro.Imaging.PixelType> GetComponentBitCountAndPixelType()
		{
			if (!HasInformation || !Information.HasImage || !Information.Image.HasPixelType)
			{
				return null;
			}

			var pixelType = Information.Image.PixelType;
			var bitCount = Information.Image.HasComponentBitCount ? Information.Image.ComponentBitCount : Zenlelio.Micro.Imaging.PixelHelper.GetComponentBitCount(pixelType);
			return Tuple.Create(bitCount, pixelType);
		}

		public bool HasCustomAttributes
		{
			get { return customAttributes != null && customAttributes.Count > 0; }
		}

		#endregion

		/// <summary>
		/// Gets or sets raw codec tags.
		/// Must not be persisted to ImageDocumentMetadata block.
		/// </summary>
		public CustomAttributeElementCollection RawCodecTags { get; set; }

		// Clone =================================================================================
		#region --- Clone ----


		/// <summary>
		/// Clones this instance.
		/// </summary>
		public ImageMetadataStore Clone(bool includeMetadataNodes)
		{
			// The copy starts empty; only collections that hold items are cloned, so empty ones
			// stay null in the copy as well.
			ImageMetadataStore newMetadata = new ImageMetadataStore();
			AddClonedItems(newMetadata, includeMetadataNodes);
			return newMetadata;
		}


		/// <summary>
		/// Clones this instance.
		/// </summary>
		public ImageMetadataStore Clone()
		{
			ImageMetadataStore newMetadata = new ImageMetadataStore();
			AddClonedItems(newMetadata);
			return newMetadata;
		}


		/// <summary>
		/// Adds the cloned items.
		/// </summary>
		/// <param name="store">The store.</param>
		protected void AddClonedItems(MetadataStore store, bool includeMetadataNodes)
		{
			base.AddClonedItems(store);
			ImageMetadataStore newMetadata = store as ImageMetadataStore;
			if (newMetadata != null)
			{
				// Views and attachment infos are always copied; only the data nodes can be left
				// out.
				if (includeMetadataNodes && this.HasMetadataNodes)
				{
					newMetadata.metadataNodes = this.metadataNodes.Clone();
				}
				if (this.HasViews)
				{
					newMetadata.views = this.views.Clone();
				}
				if (this.HasAttachmentInfos)
				{
					newMetadata.attachmentInfos = this.attachmentInfos.Clone();
				}
				if (this.HasCustomAttributes)
				{
					newMetadata.customAttributes = this.customAttributes.Clone();
				}
			}
		}


		/// <summary>
		/// Adds the cloned items.
		/// </summary>
		/// <param name="store">The store.</param>
		protected override void AddClonedItems(MetadataStore store)
		{
			// The plain clone path always includes the data nodes.
			AddClonedItems(store, true);
		}

		#endregion


		// Persistence ===========================================================================
		#region --- Persistence ----
		/// <summary>
		/// Loads a single XML element.
		/// </summary>
		/// <param name="st1">The IXStorage instance representing the element.</param>
		/// <returns>true if the element was successfully loaded, otherwise false</returns>
		protected override bool LoadSingleElement(IXStorage st1)
		{
			// Elements the base class claims are not looked at here; false tells the caller this
			// element was not recognized.
			if (base.LoadSingleElement(st1)) return true;

			var processed = true;

			switch (st1.Name)
			{
			case "MetadataNodes":
				// Reading the property creates the collection, so the null check never fails;
				// loading fills the collection held by this store.
				if (MetadataNodes != null) st1.LoadElementData(MetadataNodes);
				break;
			case "Views":
				if (Views != null) st1.LoadElementData(Views);
				break;
			case "AttachmentInfos":
				if (AttachmentInfos != null) st1.LoadElementData(AttachmentInfos);
				break;
			case "CustomAttributes":
				st1.LoadElementData(CustomAttributes);
				break;
			default:
				processed = false;
				break;
			}

			return processed;
		}


		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);

			// An empty or never-created collection removes its element instead of writing an empty
			// one.
			st.SaveElementDataOrRemoveElement("MetadataNodes", metadataNodes, HasMetadataNodes);
			st.SaveElementDataOrRemoveElement("Views", views, HasViews);
			st.SaveElementDataOrRemoveElement("AttachmentInfos", attachmentInfos, HasAttachmentInfos);
			st.SaveElementDataOrRemoveElement("CustomAttributes", customAttributes, HasCustomAttributes);
		}


		/// <summary>
		/// Shared by every instance; the array itself must not be changed, as it is returned
		/// directly.
		/// </summary>
		private static string[] schemaPath = new string[] { "Metadata" };

		protected override string[] GetSchemaPath()
		{
			return ImageMetadataStore.schemaPath;
		}

		#endregion


		// Events ================================================================================
		#region --- Events ---

		protected override void FreezeEventsCore(bool freeze)
		{
			base.FreezeEventsCore(freeze);
			// Only the data nodes get the freeze; a collection not yet created has nothing to
			// freeze.
			if (metadataNodes != null) metadataNodes.FreezeEvents(freeze);
		}

		#endregion
	}
}

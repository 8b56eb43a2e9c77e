/*
 * Holds the image-specific parts of a metadata node (scaling, display setting, graphic layers and
 * appliances) on top of the common information metadata. Each part is created empty on first
 * access through its property, while the matching Has property is true only when the part exists
 * and has content. Saving and cloning test those Has properties, so parts that were only read and
 * left empty are neither written nor copied. Loading dispatches by element name after the base
 * class has had its turn.
 */
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Imaging.View;

namespace Zenlelio.Micro.Metadata
{
	public class ImageMetadataNodeStore : CommonMetadataStore
	{
		private static readonly ILogger Log = new Logger(typeof(ImageMetadataNodeStore));

		private GraphicLayerCollection layers;

		private Scaling scaling;

		private DisplaySetting displaySetting;

		private ApplianceCollection appliances;

		/// <summary>
		/// GetSchemaPath returns this same array instance on every call.
		/// </summary>
		private static readonly string[] schemaPath = new string[1] { "MetadataNode" };

		public GraphicLayerCollection Layers
		{
			get
			{
				if (layers == null)
				{
					layers = new GraphicLayerCollection();
				}

				return layers;
			}
			set
			{
				layers = value;
			}
		}

		/// <summary>
		/// False both when the field is null and when the collection is empty, so reading Layers
		/// alone does not make this true.
		/// </summary>
		public bool HasLayers
		{
			get
			{
				if (layers != null)
				{
					return layers.Count > 0;
				}

				return false;
			}
		}

		public ApplianceCollection Appliances
		{
			get
			{
				if (appliances == null)
				{
					appliances = new ApplianceCollection();
				}

				return appliances;
			}
			set
			{
				appliances = value;
			}
		}

		public bool HasAppliances
		{
			get
			{
				if (appliances != null)
				{
					return appliances.Count > 0;
				}

				return false;
			}
		}

		public Scaling Scaling
		{
			get
			{
				if (scaling == null)
				{
					scaling = new Scaling();
				}

				return scaling;
			}
			set
			{
				if (Log.IsDebugEnabled())
				{
					// Logs the incoming value and the current field only when debug logging is on;
					// the assignment below happens either way.
					Scaling.LogDebugInfo(Log, value, "Scaling-set: value: ");
					Scaling.LogDebugInfo(Log, scaling, "Scaling-set: Current this.scaling: ");
				}

				scaling = value;
			}
		}

		public bool HasScaling
		{
			get
			{
				if (scaling != null)
				{
					return scaling.Items.Count > 0;
				}

				return false;
			}
		}

		/// <summary>
		/// True as soon as a Scaling object exists, even one with no items, unlike HasScaling.
		/// </summary>
		public bool HasScalingCheckOnlyForExistenceOfNode => scaling != null;

		public DisplaySetting DisplaySetting
		{
			get
			{
				if (displaySetting == null)
				{
					displaySetting = new DisplaySetting();
				}

				return displaySetting;
			}
			set
			{
				displaySetting = value;
			}
		}

		public bool HasDisplaySetting
		{
			get
			{
				if (displaySetting != null)
				{
					return displaySetting.Channels.Count > 0;
				}

				return false;
			}
		}

		/// <summary>
		/// Removes the channel from both the image dimension channels and the display setting
		/// channels; the result is true if either list held it. Going through the Information and
		/// DisplaySetting getters creates those objects when they are absent.
		/// </summary>
		public bool RemoveChannel(string id)
		{
			bool result = false;
			DimensionChannelMetadata dimensionChannelMetadata = Information.Image.Dimensions.Channels.Find(id);
			if (dimensionChannelMetadata != null)
			{
				Information.Image.Dimensions.Channels.Remove(dimensionChannelMetadata);
				result = true;
			}

			ChannelSetting channelSetting = DisplaySetting.Channels.FindById(id);
			if (channelSetting != null)
			{
				DisplaySetting.Channels.Remove(channelSetting);
				result = true;
			}

			return result;
		}

		public ImageMetadataNodeStore Clone()
		{
			ImageMetadataNodeStore imageMetadataNodeStore = new ImageMetadataNodeStore();
			AddClonedItems(imageMetadataNodeStore);
			return imageMetadataNodeStore;
		}

		/// <summary>
		/// Information is synchronized before DisplaySetting; both getters create their object if
		/// it is missing.
		/// </summary>
		public void SynchronizeFrom(IImageContainer imageContainer, SubsetBounds bounds)
		{
			Information.SynchronizeFrom(imageContainer, bounds);
			DisplaySetting.SynchronizeFrom(imageContainer, bounds);
		}

		/// <summary>
		/// Only parts that pass their Has check are cloned; the others stay null in the copy and
		/// are created empty on demand.
		/// </summary>
		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);
			if (store is ImageMetadataNodeStore imageMetadataNodeStore)
			{
				if (HasScaling)
				{
					imageMetadataNodeStore.scaling = scaling.Clone();
				}

				if (HasLayers)
				{
					imageMetadataNodeStore.layers = layers.Clone();
				}

				if (HasDisplaySetting)
				{
					imageMetadataNodeStore.displaySetting = displaySetting.Clone();
				}

				if (HasAppliances)
				{
					imageMetadataNodeStore.appliances = appliances.Clone();
				}
			}
		}

		/// <summary>
		/// The base class sees the element first, so "Information" is handled there; the four names
		/// below load into the lazily created parts, and any other name returns false.
		/// </summary>
		protected override bool LoadSingleElement(IXStorage st1)
		{
			if (base.LoadSingleElement(st1))
			{
				return true;
			}

			bool result = true;
			switch (st1.Name)
			{
				case "Scaling":
					st1.LoadElementData(Scaling);
					break;
				case "DisplaySetting":
					st1.LoadElementData(DisplaySetting);
					break;
				case "Layers":
					st1.LoadElementData(Layers);
					break;
				case "Appliances":
					st1.LoadElementData(Appliances);
					break;
				default:
					result = false;
					break;
			}

			return result;
		}

		/// <summary>
		/// The base writes Information first; each image-specific part is then written only when
		/// its Has check passes.
		/// </summary>
		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);
			if (HasScaling)
			{
				st.SaveElementData("Scaling", scaling);
			}

			if (HasDisplaySetting)
			{
				st.SaveElementData("DisplaySetting", displaySetting);
			}

			if (HasLayers)
			{
				st.SaveElementData("Layers", layers);
			}

			if (HasAppliances)
			{
				st.SaveElementData("Appliances", appliances);
			}
		}

		/// <summary>
		/// Goes through the getters, so absent Scaling, DisplaySetting and Layers are created empty
		/// here; being empty, they still fail their Has checks and stay out of save and clone.
		/// </summary>
		protected override void FreezeEventsCore(bool freeze)
		{
			base.FreezeEventsCore(freeze);
			Scaling.FreezeEvents(freeze);
			DisplaySetting.FreezeEvents(freeze);
			Layers.FreezeEvents(freeze);
		}

		protected override string[] GetSchemaPath()
		{
			return schemaPath;
		}
	}
}

/*
 * Opens and saves ordinary raster formats through WPF bitmap decoders, registering one file type
 * per format group from StandardFileHelper. Opening hands sub-block layout to StandardFileReader.
 * Pixel data are loaded later from "path|frameIndex" codec parameters, and the decoded frames are
 * cached when a file has several. Saving writes one downscaled, display-mapped image. A document
 * with several sub-blocks also gets a "_files" folder with one image and one metadata XML per
 * sub-block.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Media.Imaging;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Imaging.Document;
using Zenlelio.Micro.Imaging.Resources;
using Zenlelio.Micro.Imaging.View;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Imaging.Codecs
{
	public class StandardFileCodec : ImageCodec
	{
		/// <summary>
		/// Decoded frames of a multi-frame file. It is set only when the file has more than one
		/// frame and cleared on each open.
		/// </summary>
		private ReadOnlyCollection<BitmapFrame> framesCache;

		public StandardFileCodec()
		{
			Capabilities = CodecCapabilities.CanUpdateMetadataInplace;
		}

		public static void AddFileTypeInfos(IFileTypeInfoPoolService fileTypeInfoPoolService)
		{
			Tuple<string, string[]>[] extensionsByDescription = StandardFileHelper.ExtensionsByDescription;
			foreach (Tuple<string, string[]> tuple in extensionsByDescription)
			{
				string item = tuple.Item1;
				string[] item2 = tuple.Item2;
				// Extensions of a group are joined with ';', e.g. "jpg;jpeg".
				string text = ((item2.Length == 0) ? string.Empty : string.Join(';', item2));
				fileTypeInfoPoolService.AddInfo(new FileTypeInfo(text, item, typeof(ImageDocument), FileTypeGroups.Images, FileTypeUsage.Linked | FileTypeUsage.Exchange, typeof(StandardFileCodec)));
			}
		}

		protected override void OpenCore(IStorageItem storageItem, ImageOpeningOptions options)
		{
			ImageDocument imageDocument = GetImageDocument();
			imageDocument.SubBlocks.Clear();
			framesCache = null;
			new StandardFileReader().InitializeImageDocument(this, storageItem.GetLocalFileNameOrThrowNotSupported(this), imageDocument, options.DisableFileNameParsing);
			imageDocument.RecalculateBounds();
			ThrowOnUnsupported(imageDocument);
			OnOpened(options);
		}

		/// <summary>
		/// codecParameters must be "path|frameIndex", e.g. "scan.tif|2" selects frame 2. An index
		/// that does not parse becomes 0, and an index past the last frame leaves the sub-block
		/// unchanged.
		/// </summary>
		protected override void InitializeSubBlockDataCore(ImageSubBlock subBlock, object codecParameters, object decoderData)
		{
			TimingSection timingSection = new TimingSection(this, 2, "InitializeSubBlockMemory", "Imaging");
			if (!(codecParameters is string text))
			{
				return;
			}
			string[] array = text.Split('|');
			if (array.Length != 2)
			{
				return;
			}
			int.TryParse(array[1], out var result);
			ReadOnlyCollection<BitmapFrame> readOnlyCollection;
			if (framesCache == null)
			{
				using (FileStream stream = new FileStream(array[0], FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					// OnLoad decodes everything before the stream is closed by the using block.
					BitmapDecoder bitmapDecoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
					readOnlyCollection = bitmapDecoder.Frames;
					if (readOnlyCollection.Count > 1)
					{
						framesCache = bitmapDecoder.Frames;
						foreach (BitmapFrame frame in framesCache)
						{
							// Frozen frames are read-only and can be used from other threads when
							// taken from the cache.
							frame.Freeze();
						}
					}
				}
			}
			else
			{
				readOnlyCollection = framesCache;
			}
			if (result < readOnlyCollection.Count)
			{
				BitmapFrame bitmapFrame = readOnlyCollection[result];
				if (bitmapFrame != null)
				{
					// The sub-block's bounds are kept and restored, because initialising from the
					// bitmap replaces them.
					SubsetBounds bounds = subBlock.Bounds.Clone();
					subBlock.InitializeFromBitmapSource(bitmapFrame);
					subBlock.Bounds.Clear();
					subBlock.Bounds.Union(bounds, false);
				}
				timingSection.Stop();
			}
		}

		protected override void InitializeSubBlockMetadataCore(ImageSubBlock subBlock, object codecParameters)
		{
		}

		/// <summary>
		/// With TrySaveInplace the pixel files are not rewritten; only metadata XML files are
		/// written.
		/// </summary>
		protected override void SaveCore(IStorageItem storageItem, ImageSavingOptions options)
		{
			ImageDocument imageDocument = GetImageDocument();
			bool trySaveInplace = options.TrySaveInplace;
			IStorageContainer container = storageItem.Container;
			string nameWithoutExtension = storageItem.GetNameWithoutExtension();
			string fileExtension = options.FileExtension ?? storageItem.Extension;
			SetProgressInfo(0.0, string.Empty);
			DisplaySetting displaySetting = imageDocument.Metadata.DisplaySetting;
			IStorageContainer container2 = container.GetContainer(nameWithoutExtension + fileExtension + "_files");
			ImageAccessorCollection imageAccessorCollection = imageDocument.CreateAccessor().Split2dBySubBlocks();
			bool flag = ImageCodecHelper.Supports16Bit(fileExtension);
			bool supportsFloat = ImageCodecHelper.SupportsFloat(fileExtension);
			double num = 1.0;
			if (!trySaveInplace)
			{
				// Not in place: the whole document is rendered once at a scaling factor and saved
				// as a single frame. Files left in the "_files" folder are deleted first.
				num = ImageCodecHelper.GetImageScalingFactor(imageDocument, 8192);
				BitmapSource source = imageDocument.CreateAccessor().GetBitmapSource(null, displaySetting, num);
				ImageCodecHelper.SaveFramesInStorageItem(storageItem, fileExtension, new BitmapSource[1] { source }, options);
				if (container2.Exists())
				{
					IStorageItem[] items = container2.GetItems();
					foreach (IStorageItem storageItem2 in items)
					{
						storageItem2.Delete();
					}
				}
			}
			if (options.AddXmlMetadata)
			{
				ImageMetadataStore imageMetadataStore = imageDocument.Metadata;
				// The document's metadata is cloned before any change, so the open document keeps
				// its own. The reference checks make sure it is cloned at most once.
				if ((!flag && !supportsFloat) || imageAccessorCollection.Count == 1)
				{
					imageMetadataStore = imageDocument.Metadata.Clone();
					if (!trySaveInplace)
					{
						ImageCodecHelper.ResetDisplayMappingAndChannels(imageMetadataStore, PixelType.Bgr24, 8, false);
					}
				}
				if (options.BurnInAnnotations && imageMetadataStore.HasLayers)
				{
					if (imageMetadataStore == imageDocument.Metadata)
					{
						imageMetadataStore = imageMetadataStore.Clone();
					}
					imageMetadataStore.Layers.Clear();
				}
				if (!trySaveInplace)
				{
					if (imageMetadataStore == imageDocument.Metadata)
					{
						imageMetadataStore = imageMetadataStore.Clone();
					}
					ImageCodecHelper.AddScalingFactorInMetadata(imageMetadataStore, num);
				}
				imageMetadataStore.SaveToXmlFile("ImageMetadata", container.GetItem(nameWithoutExtension + fileExtension + "_metadata.xml"));
			}
			// More than one sub-block: each is saved uncoloured, with all channels merged and
			// selected, on a cloned display setting.
			if (imageAccessorCollection.Count > 1)
			{
				displaySetting = displaySetting.Clone();
				displaySetting.MergeChannels = true;
				{
					foreach (ChannelSetting channel in displaySetting.Channels)
					{
						channel.ColorMode = ChannelColorModes.None;
						channel.IsSelected = true;
					}
					int itemIndex = 0;
					int percentage = 0;
					int lastPercentage = -1;
					DateTime dateTime = DateTime.Now;
					int count = imageAccessorCollection.Count;
					TimeSpan timeSpan = TimeSpan.FromMilliseconds(200.0);
					foreach (ImageAccessor item in imageAccessorCollection)
					{
						BitmapSource bitmapSource = null;
						// Progress is reported at most every 200 ms when the percentage changed,
						// and always for the last item. With 4 items the values are 0, 25, 50 and
						// 75.
						percentage = itemIndex * 100 / count;
						if (itemIndex == count - 1 || (percentage != lastPercentage && DateTime.Now - dateTime > timeSpan))
						{
							SetProgressInfo(percentage, $"Item {itemIndex:0} of {count:N0}");
							dateTime = DateTime.Now;
							lastPercentage = percentage;
						}
						itemIndex++;
						if (!trySaveInplace)
						{
							bitmapSource = ImageCodecHelper.GetBitmapSourceForImageAccessor(item, displaySetting, 1.0, flag, supportsFloat);
						}
						IStorageItem item2 = container2.GetItem(nameWithoutExtension + "_" + item.Bounds.GetStorageSuffix(includeProperty: true) + fileExtension);
						IStorageItem item3 = container2.GetItem(nameWithoutExtension + "_" + item.Bounds.GetStorageSuffix(includeProperty: true) + fileExtension + "_metadata.xml");
						if (!trySaveInplace)
						{
							ImageCodecHelper.SaveFramesInStorageItem(item2, fileExtension, new BitmapSource[1] { bitmapSource }, options);
						}
						item.FirstPixelSubBlock.Metadata.SaveToXmlFile("METADATA", item3);
						// Each accessor is emptied and disposed after its files are written, so
						// sub-blocks are not all held at once.
						item.MakeSpace(0);
						item.Dispose();
					}
				}
			}
			else if (container2.Exists() && !trySaveInplace)
			{
				// A single sub-block needs no tile folder, so an old one is removed unless saving
				// in place.
				container2.Delete();
			}
			SetProgressInfo(100.0, string.Empty);
		}

		protected override void DisposeCore(bool disposing)
		{
		}

		private static void ThrowOnUnsupported(ImageDocument imageDocument)
		{
			// A TIFF document larger than uint.MaxValue (4294967295) is rejected with
			// NotSupportedException.
			if (imageDocument.IsTiffImage() && imageDocument.Size > uint.MaxValue)
			{
				throw new NotSupportedException(ResourceStrings.ImageCodec_TiffImageTooBig);
			}
		}
	}
}

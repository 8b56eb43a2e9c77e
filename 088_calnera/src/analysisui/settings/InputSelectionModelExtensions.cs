using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using calnera.analysis.core;
using calnera.analysisui.preferences;
using calnera.analysisui.Properties;
using calnera.ImageAbstraction;
using calnera.objectstore.styles;
using imagecore.interop;

namespace calnera.analysisui.settings
{
	/// <summary>
	/// Extension helpers that keep an InputSelectionModel in step with its port and build the 16x16
	/// icons shown next to inputs. The shared static icons must never be disposed; release icons
	/// through DisposeImage.
	/// </summary>
	public static class InputSelectionModelExtensions
	{
		/// <summary>
		/// MultiColor and RandomColor are the same resource instance, so an equality check against
		/// either matches both.
		/// </summary>
		private static Image MultiColor = Properties.Resources.RandomColor;
		private static Image RandomColor = Properties.Resources.RandomColor;
		private static Image TrackColor = Properties.Resources.Track;
		private static Image OriginalColor = Properties.Resources.originalcolor_16;

		public static void ExtendedSelectionModeChanged(this InputSelectionModel model)
		{
			model.OnExtendedSelectionChanged();
			foreach (var input in model.Inputs)
			{
				input.OnExtendedSelectionChanged();
			}
		}



		/// <summary>
		/// Rebuilds AvailableInputs from the port, then remaps every selected input onto the new
		/// identifiers. A selection with no match is kept but flagged invalid rather than dropped.
		/// Returns without changes when the port has no owner or pipeline.
		/// </summary>
		public static void UpdateAvailableInputsFromPort(this InputSelectionModel model, InputPort port)
		{
			if (port?.Owner?.Pipeline == null)
				return;

			InputIdentifier[] portInputs;
			switch (port.StorageType)
			{
				case StorageType.Voxel:
					portInputs = StorageFactory.FindChannels(port).ToArray();
					break;
				case StorageType.Object:
					portInputs = StorageFactory.FindObjectTags(port).ToArray();
					break;
				default:
					throw new NotImplementedException($"Unknown type: {port.StorageType}");
			}

			// Also stops the remapping below from running when nothing changed, so selections are
			// only re-resolved after a real change.
			if (portInputs.SequenceEqual(model.AvailableInputs))
				return; // lists are already matching, nothing to update

			// Events are suppressed during the rebuild so bound views see one reset instead of one
			// event per Clear and Add.
			model.AvailableInputs.RaiseListChangedEvents = false;

			model.AvailableInputs.Clear();
			foreach (var portInput in portInputs)
			{
				model.AvailableInputs.Add(portInput);
			}

			model.AvailableInputs.RaiseListChangedEvents = true;
			model.AvailableInputs.ResetBindings();

			// Extended matching also applies when no channels are present, which means object
			// inputs are always matched this way.
			var hasExtendedChannelSelection = !model.AvailableInputs.Any(input => input is ChannelIdentifier)
				|| AnalysisUIPreferences.ExtendedChannelSelection;

			// Built after AvailableInputs is refilled, so it keeps only the last available input
			// for each OriginalId.
			var latest = new LatestCollection(model.AvailableInputs);

			model.Inputs.RaiseListChangedEvents = false;

			// Extended mode keeps a selection on its exact Id when it can. It only falls back to
			// OriginalId, and a non-latest selection is never moved onto the latest entry.
			if (hasExtendedChannelSelection)
			{
				foreach (var inputModel in model.Inputs)
				{
					// search for the input with the same id in the collection of latest inputs
					var inputModelUpdated = (inputModel.IsLatest)
						? latest.Latest.FirstOrDefault(item => item.Id == inputModel.Input?.Id)
						: null;

					if (inputModelUpdated is null)
						// if not found, search for the input with the same originalId
						inputModelUpdated = (inputModel.IsLatest)
							? latest.Latest.FirstOrDefault(item => item.OriginalId == inputModel.Input?.OriginalId)
							: null;

					if (inputModelUpdated is null)
						// if not found, search for the input with the same id in the list of available inputs
						inputModelUpdated = model.AvailableInputs.FirstOrDefault(newItem => newItem.Id == inputModel.Input?.Id)
						// if still not found, search for the input with the same originalId in the list of available inputs
						?? model.AvailableInputs.FirstOrDefault(newItem => newItem.OriginalId == inputModel.Input?.OriginalId);

					if (inputModelUpdated == null)
					{
						// if there is no matching input found, the input from the selection is invalid
						// mark it as invalid, but keep the input stored
						inputModel.IsValid = false;
					}
					else
					{
						// reset some properties
						inputModel.IsValid = true;
						inputModel.Input = inputModelUpdated;
						inputModel.IsLatest = latest.IsLatest(inputModelUpdated);
					}
				}
			}
			else
			{
				// Non-extended mode prefers the newest input with the same OriginalId. If that
				// fails, it falls back to the first latest input, so a selection can move onto an
				// unrelated input rather than become invalid.
				foreach (var inputModel in model.Inputs)
				{
					// search the input with the same originalId in the collection of latest inputs
					var inputModelUpdated = (inputModel.IsLatest)
						? latest.Latest.FirstOrDefault(item => item.OriginalId == inputModel.Input?.OriginalId)
						: null;

					// if not found grab the last available input
					if (inputModelUpdated == null)
					{
						// Applies only to selections that were latest; others are matched by exact
						// Id first.
						inputModelUpdated = (inputModel.IsLatest)
							? latest.Latest.FirstOrDefault()
							: null;

						// if there is no match, search in the original collection for the same id and return the latest input
						if (inputModelUpdated == null)
							inputModelUpdated = model.AvailableInputs.FirstOrDefault(newItem => newItem.Id == inputModel.Input?.Id)
								?? latest.Latest.FirstOrDefault();
					}

					if (inputModelUpdated == null)
					{
						// if there is no matching input found, the input from the selection is invalid
						// mark it as invalid, but keep the input stored
						inputModel.IsValid = false;
					}
					else
					{
						// reset some properties
						inputModel.IsValid = true;
						inputModel.Input = inputModelUpdated;
						inputModel.IsLatest = latest.IsLatest(inputModelUpdated);
					}
				}
			}

			//  remove duplicates
			if (!model.AllowDuplicates)
			{
				var uniqueInputs = new HashSet<InputIdentifier>();
				var inputs = model.Inputs.ToArray();
				model.Inputs.Clear();
				foreach (var input in inputs)
				{
					if (uniqueInputs.Contains(input.Input))
						continue;

					model.Inputs.Add(input);
					uniqueInputs.Add(input.Input);
				}
			}

			model.Inputs.RaiseListChangedEvents = true;
			model.Inputs.ResetBindings();
		}

		/// <summary>
		/// Replaces the selection with the given ids, in their order. Existing item models are
		/// reused so their IsValid and IsLatest state is kept. Ids not in AvailableInputs resolve
		/// to null and still produce an item.
		/// </summary>
		public static void UpdateInputs(this InputSelectionModel model, InputId[] inputIDs)
		{
			// no used inputs, clear model and stop here
			if (inputIDs == null || inputIDs.Length == 0)
			{
				// only change the model if the model actually has items inside
				if (model.Inputs.Count > 0)
					model.Inputs.Clear();
				// Returns without touching an already empty list, so no ListChanged event fires.
				return;
			}

			var inputs = inputIDs.Select(input => model.AvailableInputs.FirstOrDefault(availableInput => input?.Id == availableInput.Id)).ToArray();

			// check if input list has changed
			if (inputs.SequenceEqual(model.Inputs.Select(input => input.Input)))
				return;

			var availableInputs = new LatestCollection(model.AvailableInputs);
			var items = new List<InputItemModel>(model.Inputs); // copy, because the model will have changed before we read it (if we clear the input first)
			model.Inputs.RaiseListChangedEvents = false;
			model.Inputs.Clear();


			foreach (var input in inputs)
			{
				// A matched item is removed from the pool, so duplicate ids get one reused item
				// and one new item.
				var item = items.FirstOrDefault(inputItemModel => inputItemModel.Input == input);
				if (item is not null)
				{
					items.Remove(item);
					model.Inputs.Add(item);
					continue;
				}
				model.Inputs.Add(new InputItemModel(input, availableInputs.IsLatest(input)));
			}


			model.Inputs.RaiseListChangedEvents = true;
			model.Inputs.ResetBindings();
		}

		/// <summary>
		/// Returns null for missing arguments or for a non-channel input on a channel port. Any
		/// error while rendering a gradient is swallowed and yields no icon.
		/// </summary>
		public static Image GetImage(InputPort port, InputIdentifier input)
		{
			if (port is null || input is null)
				return null;

			switch (port.StorageType)
			{
				case StorageType.Voxel:
					try
					{
						var channel = input as ChannelIdentifier;
						if (channel != null)
						{
							var size = new Size(16, 16);
							var bitmap = channel.Gradient?.ToBitmap(InitIconBuffer(size), size);
							return bitmap;
						}
						return null;
					}
					catch
					{
						return null;
					}
				case StorageType.Object:
					return GetObjectColorImage(input);
				default:
					throw new NotImplementedException($"Unknown type: {port.StorageType}");
			}
		}

		/// <summary>
		/// Vertical ramp from 1 at the top row to 0 at the bottom, so the gradient renders top to
		/// bottom. With h = 16, row 0 gives 15/15 = 1, row 15 gives 0/15 = 0. A height of 1 divides
		/// by zero.
		/// </summary>
		static float[] InitIconBuffer(Size iconSize)
		{
			int w = iconSize.Width;
			int h = iconSize.Height;
			float[] imageBuffer = new float[w * h];

			for (int iRow = 0; iRow < h; ++iRow)
			{
				float gray = (((float)h) - 1.0f - (float)iRow) / ((float)h - 1.0f);
				for (int iCol = 0; iCol < w; ++iCol)
					imageBuffer[iRow * w + iCol] = gray;
			}
			return imageBuffer;
		}

		public static Image GetChannelImage(this ColorGradient gradient)
		{
			var iconSize = new Size(16, 16);
			return gradient?.ToBitmap(InitIconBuffer(iconSize), iconSize);
		}

		/// <summary>
		/// Returns a new bitmap the caller owns. The fill leaves the last row and column, which the
		/// 1px border covers.
		/// </summary>
		private static Image CreateCustomImage(Size iconSize, Color color)
		{
			var image = new Bitmap(iconSize.Width, iconSize.Height);
			using (Graphics graphics = Graphics.FromImage(image))
			{
				using (SolidBrush brush = new SolidBrush(color))
				{
					graphics.FillRectangle(brush, 0, 0, iconSize.Width - 1, iconSize.Height - 1);
				}
				using (Pen pen = new Pen(Color.FromArgb(66, 66, 66)))
				{
					graphics.DrawRectangle(pen, 0, 0, iconSize.Width - 1, iconSize.Height - 1);
				}
			}
			return image;
		}

		/// <summary>
		/// Returns null when the preference hides object colour icons or the input is not an object
		/// tag.
		/// </summary>
		private static Image GetObjectColorImage(InputIdentifier input)
		{
			if (!AnalysisUIPreferences.ShowObjectInputColorIcon)
				return null;
			var objectTag = input as ObjectTagIdentifier;
			if (objectTag == null)
				return null;
			return GetObjectColorImage(objectTag.ColorMode, objectTag.CustomColor);
		}

		public static Image GetObjectColorImage(this ColorMode colorMode, Color customColor)
		{
			switch (colorMode)
			{
				case ColorMode.CUSTOM:
					return CreateCustomImage(new Size(16, 16), customColor);
				case ColorMode.MULTICLASS:
					return MultiColor;
				case ColorMode.ORIGINAL:
					return OriginalColor;
				case ColorMode.RANDOM:
					return RandomColor;
				case ColorMode.NONE:
					return OriginalColor; // cannot be visualized
				case ColorMode.TRACK:
					return TrackColor;
				case ColorMode.BYCOMPONENT:
					return MultiColor;
				default:
					throw new NotImplementedException($"Unknown color mode: {colorMode}");
			}
		}

		public static (Image Image, string Label) GetObjectColorAndLabel(ObjectColoringMode colorMode, int customColor)
		{
			switch (colorMode)
			{
				case ObjectColoringMode.Original:
					return (OriginalColor, "Original");
				case ObjectColoringMode.Fixed:
					return (CreateCustomImage(new Size(16, 16), Color.FromArgb(customColor)), "Fixed");
				case ObjectColoringMode.Random:
					return (RandomColor, "Random");
				case ObjectColoringMode.Tracking:
					return (TrackColor, "Track");
				case ObjectColoringMode.ByComponent:
					return (MultiColor, "Color by component");
				default:
					throw new NotImplementedException($"Unknown color mode: {colorMode}");
			}
		}

		/// <summary>
		/// Skips the shared static icons, because disposing one would break every later use of it.
		/// </summary>
		internal static void DisposeImage(this Image image)
		{
			if (image == null)
				return;

			// the static images are cached for convenience so they shouldn't be disposed
			if (image == MultiColor)
				return;
			if (image == RandomColor)
				return;
			if (image == TrackColor)
				return;
			if (image == OriginalColor)
				return;

			image.Dispose();
		}
	}
}

/*
 * Checks image sets and a TrainerViewModel against a training's pixel type, channel count and
 * minimum image size. An image set is compatible when its pixel type matches and it has enough
 * channels. A usable image set must also be at least 50 pixels wide and high for local training,
 * or 128 for cloud training. ValidateViewModel collects errors and warnings and writes them,
 * together with IsCompatible, back to the view model.
 */
using calnera.browser;
using Vision.Wpf.Controls;
using DeepLearningTrainer.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;

namespace DeepLearningTrainer
{
	internal static class ValidationHelper
	{
		private const int LocalMinInputWidthHeight = 50;

		internal static ImageWithScopeID[] GetCompatibleImagesets(PixelType pixelType, Document document,
			int[] trainingChannelIds, bool useAnalysis)
		{
			List<ImageWithScopeID> imagesets = [];
			// The commands object stays open for the whole loop because each matching image needs
			// a ScopeID from it, and it is disposed on return.
			using (IObjectStoreCommands commands = DocumentObjectStore.GetStore(document, useAnalysis).CreateCommands())
			{
				// Channel ids are zero-based, so the highest id plus one is the channel count
				// required. For example, ids {0, 2} require at least 3 channels, and an empty list
				// requires none.
				int minSizeC = trainingChannelIds.Length == 0 ? 0 : trainingChannelIds.Max() + 1;

				for (int i = 0; i < document.ImageContainer.ImageCount; i++)
				{
					// Null images are skipped silently rather than reported.
					IImage5D image = document.ImageContainer.GetImageAt(i);
					if (image != null && IsImagesetCompatibleWithCurrentTraining(image, minSizeC, pixelType))
					{
						ScopeID scopeID = commands.GetScopeID(image);
						imagesets.Add(new ImageWithScopeID
							{
							Image = image,
								ScopeID = scopeID
							});
					}
				}

				return imagesets.ToArray();
			}
		}

		internal static ImageWithScopeID[] GetImagesetsUsableForTraining(PixelType pixelType, Document document,
			int[] channels, bool isLocalTraining, bool useAnalysis)
		{
			// Same pixel type and channel filter as GetCompatibleImagesets, narrowed further to
			// images that meet the width and height minimum for the chosen training mode.
			return GetCompatibleImagesets(pixelType, document, channels, useAnalysis)
				.Where(image => HasImageSetMinimumSize(image.Image, isLocalTraining)).ToArray();
		}

		internal static void ValidateViewModel(TrainerViewModel viewModel, Document document)
		{
			List<string> warnings = [];
			List<ValidationMessage> errors = [];
			bool viewModelIsCompatible = true;

			// A null channel list is treated as empty, which produces the no-channels error below
			// and skips the current-image compatibility check.
			int[] channels = viewModel.TrainingSetup.Channels ?? [];
			int minSizeC = channels.Length == 0 ? 0 : channels.Max() + 1;
			if (minSizeC == 0)
			{
				string error = "This training has no channels defined. Please select at least one channel.";
				errors.Add(ValidationMessage.Error("Invalid channel selection", error));
				viewModelIsCompatible = false;
			}
			else
			{
				if (!IsImagesetCompatibleWithCurrentTraining(viewModel.CurrentImage, minSizeC, viewModel.PixelType))
				{
					string imagesetInfo =
						$"This training expects {viewModel.PixelType.Info().Name} image sets with at least {minSizeC} {(minSizeC > 1 ? "channels" : "channel")}. " +
						"Create a new training or adapt this training if you wish to use this image set.";
					errors.Add(ValidationMessage.Error("Incompatible image set", imagesetInfo));
					viewModelIsCompatible = false;
				}
			}

			// Local trainings only get warnings about their checkpoint and ONNX model state; cloud
			// trainings are checked for a supported pixel type instead.
			if (viewModel.IsLocalTraining)
			{
				if (viewModel.HasCheckpoint && !viewModel.HasCompatibleVersion)
				{
					warnings.Add(ResourceStrings.DLTrainer_Mismatching_Version_Warning);
				}

				if (viewModel.HasCheckpoint || viewModel.HasONNXModel)
				{
					if (viewModel.HasModifications)
					{
						warnings.Add(ResourceStrings.DLTrainer_HasModification_Warning);
					}
				}

				// Covers an ONNX model that exists without a checkpoint.
				if (!viewModel.HasCheckpoint && viewModel.HasONNXModel)
				{
					warnings.Add(ResourceStrings.DLTrainer_HasOnnxWithoutCheckpoint_Warning);
				}
			}
			else
			{
				if (!IsPixelTypeCompatibleForCloud(viewModel.PixelType))
				{
					string error =
						$"calnera Cloud training supports {PixelType.UInt8.Info().Name}, {PixelType.Int16.Info().Name}, {PixelType.Float32.Info().Name} or {PixelType.Float64.Info().Name} image data.";

					errors.Add(ValidationMessage.Error("Incompatible training setup", error));
					viewModelIsCompatible = false;
				}
			}

			// Union adds the current image to the training images without duplicating it. Any null
			// image fails the size check and raises this error, including a null current image or
			// an id the container resolves to null.
			if (viewModel.TrainingImagesets
				.Select(i => document.ImageContainer.GetImage(i.Id))
				.Union([viewModel.CurrentImage])
				.Any(image => !HasImageSetMinimumSize(image, viewModel.IsLocalTraining)))
			{
				int minWidthHeight = viewModel.IsLocalTraining ? LocalMinInputWidthHeight : 128;
				string error = viewModel.IsLocalTraining
					? $"All image sets should have width and height of at least {minWidthHeight} pixels for local training."
					: $"All image sets should have width and height of at least {minWidthHeight} pixels for calnera Cloud training.";
				errors.Add(ValidationMessage.Error("Invalid imagesets", error));
				viewModelIsCompatible = false;
			}

			// Empty lists are stored as null, which ValidationViewModel reads as "none".
			viewModel.IsCompatible = viewModelIsCompatible;
			viewModel.Validation.ValidationWarnings = warnings.Count > 0 ? warnings.ToArray() : null;
			viewModel.Validation.ValidationErrors = errors.Count > 0 ? errors.ToArray() : null;
		}

		internal static bool IsValid(string path)
		{
			return !string.IsNullOrEmpty(path) && File.Exists(path);
		}

		private static bool IsPixelTypeCompatibleForCloud(PixelType? trainingPixelType)
		{
			// The parameter is nullable, and null matches none of the four types, so it returns
			// false.
			return trainingPixelType == PixelType.UInt8 ||
				trainingPixelType == PixelType.Int16 ||
				trainingPixelType == PixelType.Float32 || trainingPixelType == PixelType.Float64;
		}

		private static bool IsImagesetCompatibleWithCurrentTraining(IImage5D image, int minSizeC, PixelType pixelType)
		{
			if (image == null)
			{
				return false;
			}

			// Both conditions must hold; for example, a 4-channel image of the matching type
			// passes when minSizeC is 3.
			if (image.PixelType == pixelType && image.Bounds.SizeC >= minSizeC)
			{
				return true;
			}

			return false;
		}

		private static bool HasImageSetMinimumSize(IImage5D image, bool isLocalTraining)
		{
			if (image == null)
			{
				return false;
			}

			int minWidthHeight = isLocalTraining ? LocalMinInputWidthHeight : 128;
			return image.Bounds.SizeX >= minWidthHeight && image.Bounds.SizeY >= minWidthHeight;
		}
	}
}

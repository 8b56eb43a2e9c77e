/*
 * Builds a descriptor for each ITK-backed processing operation and registers it with the registry
 * it is given, then hooks native ITK logging into the tool's logger. Each descriptor pairs a
 * public string identifier with a member of one of several ITK filter-id enums. The descriptor
 * class is chosen by the kind of operation: evaluator, binary evaluator, distance map,
 * image-to-image, binary image-to-image, label segmenter, seeded segmenter or RGB segmenter. Some
 * descriptors also carry intermediate layer descriptions, which are given as name, title,
 * description text and layer type. After every descriptor is registered, a delegate to this
 * instance's logging method is handed to native code and kept in a static field, and ITK threading
 * is initialised.
 */
using calnera.processing.data;
using calnera.processing.itk;
using calnera.processing.data;
using Microsoft.Extensions.Logging;
using System;

namespace calnera.processing.itk
{
	/// <summary>
	/// Registry contributor for the ITK-based operations; all of its work happens in
	/// RegisterProcessingObjects.
	/// </summary>
	internal class ItkProcessingObjectProvider : IProcessingObjectProvider
	{
		/// <summary>
		/// Registers each operation by calling one local helper per operation, then initialises the
		/// native side. Every registration goes to the passed registry, but logging later reaches
		/// the registry through the static ProcessingRegistry.Registry() accessor instead.
		/// </summary>
		public void RegisterProcessingObjects(ProcessingRegistry registry)
		{
			// Each local helper captures the registry parameter and wraps one descriptor
			// constructor, so every registration below reduces to an identifier and an enum
			// member. The enum type a helper accepts determines which descriptor class is built.
			void REGISTER_EVALUATOR(string id1, ItkImageEvaluationFilterIds id2)
			{
				registry.RegisterProcessingObjectDescriptor(new ItkDataEvaluatorDescriptor(id1, id2));
			}

			void REGISTER_BINARY_EVALUATOR(string id1, ItkBinaryImageEvaluationFilterIds id2)
			{
				registry.RegisterProcessingObjectDescriptor(new ItkBinaryImageEvaluationDescriptor(id1, id2));
			}

			void REGISTER_IMAGE_TO_DISTANCE(string id1, ItkImageToDistanceMapFilterIds id2)
			{
				registry.RegisterProcessingObjectDescriptor(new ItkImageToDistanceMapDescriptor(id1, id2));
			}

			void REGISTER_IMAGE_TO_IMAGE(string id1, ItkImageToImageFilterIds id2)
			{
				registry.RegisterProcessingObjectDescriptor(new ItkImageToImageDescriptor(id1, id2));
			}

			// Same descriptor class as REGISTER_IMAGE_TO_IMAGE, but built through the constructor
			// overload that also takes the intermediate layers to expose.
			void REGISTER_IMAGE_TO_IMAGE_LAYERS(string id1, ItkImageToImageFilterIds id2, IntermediateLayerDescription[] layers)
			{
				registry.RegisterProcessingObjectDescriptor(new ItkImageToImageDescriptor(id1, id2, layers));
			}

			void REGISTER_BINARY_IMAGE_TO_IMAGE(string id1, ItkBinaryImageToImageFilterIds id2)
			{
				registry.RegisterProcessingObjectDescriptor(new ItkBinaryImageToImageDescriptor(id1, id2));
			}

			void REGISTER_SEGMENTER(string id1, ItkImageToLabelFilterIds id2)
			{
				registry.RegisterProcessingObjectDescriptor(new ItkImageToLabelDescriptor(id1, id2));
			}

			void REGISTER_SEGMENTER_LAYERS(string id1, ItkImageToLabelFilterIds id2, IntermediateLayerDescription[] layers)
			{
				registry.RegisterProcessingObjectDescriptor(new ItkImageToLabelDescriptor(id1, id2, layers));
			}
			// Only a layered form exists for seeded segmenters, so every seeded registration must
			// supply a layer array.
			void REGISTER_SEEDED_SEGMENTER_LAYERS(string id1, ItkSeededImageToLabelFilterIds id2, IntermediateLayerDescription[] layers)
			{
				registry.RegisterProcessingObjectDescriptor(new ItkSeededImageToLabelDescriptor(id1, id2, layers));
			}

			void REGISTER_RGB_SEGMENTER(string id1, ItkRGBImageToLabelFilterIds id2)
			{
				registry.RegisterProcessingObjectDescriptor(new ItkRGBImageToLabelDescriptor(id1, id2));
			}


			// Describe the processes to the registry along with their ids in this function.
			REGISTER_EVALUATOR(ImageEvaluationIdentifiers.ExtremaEvaluatorID, ItkImageEvaluationFilterIds.Extrema);
			// Several operations are registered twice: Canny, GradientMagnitude,
			// AdvancedNormalization, MembraneEnhancement, ObjectnessMeasure and Texture2D. Each
			// appears once here as an evaluator and again further down as an image-to-image
			// filter, under separate identifiers from separate identifier classes and enums.
			REGISTER_EVALUATOR(ImageEvaluationIdentifiers.StatisticsEvaluatorID, ItkImageEvaluationFilterIds.Statistics);
			REGISTER_EVALUATOR(ImageEvaluationIdentifiers.HistogramEvaluatorID, ItkImageEvaluationFilterIds.Histogram);
			REGISTER_EVALUATOR(ImageEvaluationIdentifiers.OrientedBoundingBoxEvaluatorId, ItkImageEvaluationFilterIds.OrientedBoundingBoxEvaluator);
			REGISTER_EVALUATOR(ImageEvaluationIdentifiers.InnerSphereEvaluatorId, ItkImageEvaluationFilterIds.InnerSphereEvaluator);
			REGISTER_EVALUATOR(ImageEvaluationIdentifiers.Texture2DEvaluatorId, ItkImageEvaluationFilterIds.Texture2DEvaluator);
			REGISTER_EVALUATOR(ImageEvaluationIdentifiers.MembraneEnhancementEvaluatorId, ItkImageEvaluationFilterIds.MembraneEnhancementEvaluator);
			REGISTER_EVALUATOR(ImageEvaluationIdentifiers.ObjectnessMeasureEvaluatorId, ItkImageEvaluationFilterIds.ObjectnessMeasureEvaluator);
			REGISTER_EVALUATOR(ImageEvaluationIdentifiers.CannyEdgeDetectionEvaluatorID, ItkImageEvaluationFilterIds.Canny);
			REGISTER_EVALUATOR(ImageEvaluationIdentifiers.GradientMagnitudeEvaluatorID, ItkImageEvaluationFilterIds.GradientMagnitude);
			REGISTER_EVALUATOR(ImageEvaluationIdentifiers.AdvancedNormalizationID, ItkImageEvaluationFilterIds.AdvancedNormalization);
			REGISTER_EVALUATOR(ImageEvaluationIdentifiers.LOGRangeAndThresholdEvaluatorID, ItkImageEvaluationFilterIds.LOGRangeAndThreshold);
			REGISTER_EVALUATOR(ImageEvaluationIdentifiers.SeedingHistogramEvaluatorID, ItkImageEvaluationFilterIds.NucleusSeeding);
			REGISTER_EVALUATOR(ImageEvaluationIdentifiers.GradientMagnitudeQuantileEvaluatorID, ItkImageEvaluationFilterIds.GradientMagnitudeQuantileEvaluator);

			REGISTER_BINARY_EVALUATOR(BinaryImageEvaluationIdentifiers.ChannelMathEvaluatorID, ItkBinaryImageEvaluationFilterIds.ChannelMathEvaluator);

			REGISTER_IMAGE_TO_DISTANCE(ImageToDistanceMapIdentifiers.SignedMaurerDistanceMapFilterID, ItkImageToDistanceMapFilterIds.SignedMaurerDistanceMap);

			REGISTER_IMAGE_TO_IMAGE(ImageToImageIdentifiers.MeanVarianceLocalThresholdFilterID, ItkImageToImageFilterIds.MeanVarianceLocalThresholdFilter);
			// ProcessingObjectDescriptor.NewImageLayers is one shared value that is passed to
			// every layered image-to-image filter here that does not define its own layers.
			REGISTER_IMAGE_TO_IMAGE_LAYERS(ImageToImageIdentifiers.MembraneEnhancementFilterId, ItkImageToImageFilterIds.MembraneEnhancementFilter, ProcessingObjectDescriptor.NewImageLayers);
			REGISTER_IMAGE_TO_IMAGE(ImageToImageIdentifiers.MorphologyFiltedId, ItkImageToImageFilterIds.Morphology);
			REGISTER_IMAGE_TO_IMAGE_LAYERS(ImageToImageIdentifiers.ObjectnessMeasureFilterId, ItkImageToImageFilterIds.ObjectnessMeasureFilter, ProcessingObjectDescriptor.NewImageLayers);
			REGISTER_IMAGE_TO_IMAGE_LAYERS(ImageToImageIdentifiers.Texture2DFilterId, ItkImageToImageFilterIds.Texture2DFilter, ProcessingObjectDescriptor.NewImageLayers);
			REGISTER_IMAGE_TO_IMAGE(ImageToImageIdentifiers.ThresholdFilterID, ItkImageToImageFilterIds.ThresholdFilter);
			// The layers for the restricted distance filter: a thresholded intensity layer and a
			// layer of type ConvertedDistance.
			IntermediateLayerDescription[] layers = new IntermediateLayerDescription[]
			{
				new IntermediateLayerDescription("Foreground", "Thresholded Image", "highlights areas that will - according to the set threshold - belong to objects.", IntermediateLayerType.Intensity),
				new IntermediateLayerDescription("DistanceMap", "Distance Map", "shows the results with a diverging colour gradient.", IntermediateLayerType.ConvertedDistance),
			};
			REGISTER_IMAGE_TO_IMAGE_LAYERS(ImageToImageIdentifiers.RestrictedDistanceFilterId, ItkImageToImageFilterIds.RestrictedDistanceFilter, layers);

			REGISTER_IMAGE_TO_IMAGE(ImageToImageIdentifiers.BilateralDenoisingFilterID, ItkImageToImageFilterIds.Bilateral);
			REGISTER_IMAGE_TO_IMAGE(ImageToImageIdentifiers.CurvatureAnisotropicDiffusionDenoisingFilterID, ItkImageToImageFilterIds.CurvatureAnisotropicDiffusion);
			REGISTER_IMAGE_TO_IMAGE(ImageToImageIdentifiers.CurvatureFlowDiffusionDenoisingFilterID, ItkImageToImageFilterIds.CurvatureFlow);
			REGISTER_IMAGE_TO_IMAGE(ImageToImageIdentifiers.DiscreteGaussianDenoisingFilterID, ItkImageToImageFilterIds.DiscreteGaussian);
			REGISTER_IMAGE_TO_IMAGE(ImageToImageIdentifiers.GradientAnisotropicDiffusionDenoisingFilterID, ItkImageToImageFilterIds.GradientAnisotropic);
			REGISTER_IMAGE_TO_IMAGE(ImageToImageIdentifiers.MeanDenoisingFilterID, ItkImageToImageFilterIds.Mean);
			REGISTER_IMAGE_TO_IMAGE(ImageToImageIdentifiers.MedianDenoisingFilterID, ItkImageToImageFilterIds.Median);
			REGISTER_IMAGE_TO_IMAGE(ImageToImageIdentifiers.ParticleEnhancementDenoisingFilterID, ItkImageToImageFilterIds.ParticleEnhancement);
			// All three edge detectors are registered with the shared NewImageLayers, whereas the
			// denoising filters above them are registered without layers.
			REGISTER_IMAGE_TO_IMAGE_LAYERS(ImageToImageIdentifiers.CannyEdgeDetectionID, ItkImageToImageFilterIds.Canny, ProcessingObjectDescriptor.NewImageLayers);
			REGISTER_IMAGE_TO_IMAGE_LAYERS(ImageToImageIdentifiers.GradientMagnitudeEdgeDetectionID, ItkImageToImageFilterIds.GradientMagnitude, ProcessingObjectDescriptor.NewImageLayers);
			REGISTER_IMAGE_TO_IMAGE_LAYERS(ImageToImageIdentifiers.SobelEdgeDetectionID, ItkImageToImageFilterIds.Sobel, ProcessingObjectDescriptor.NewImageLayers);
			REGISTER_IMAGE_TO_IMAGE(ImageToImageIdentifiers.AddScalarFilterID, ItkImageToImageFilterIds.AddScalar);
			REGISTER_IMAGE_TO_IMAGE(ImageToImageIdentifiers.ClampFilterID, ItkImageToImageFilterIds.ClampFilter);
			REGISTER_IMAGE_TO_IMAGE(ImageToImageIdentifiers.DivideScalarFilterID, ItkImageToImageFilterIds.DivideScalar);
			REGISTER_IMAGE_TO_IMAGE_LAYERS(ImageToImageIdentifiers.InvertFilterID, ItkImageToImageFilterIds.Invert, ProcessingObjectDescriptor.NewImageLayers);
			REGISTER_IMAGE_TO_IMAGE_LAYERS(ImageToImageIdentifiers.MultiplyScalarFilterID, ItkImageToImageFilterIds.MultiplyScalar, ProcessingObjectDescriptor.NewImageLayers);
			REGISTER_IMAGE_TO_IMAGE(ImageToImageIdentifiers.SigmoidFilterID, ItkImageToImageFilterIds.Sigmoid);
			REGISTER_IMAGE_TO_IMAGE(ImageToImageIdentifiers.SubtractScalarFilterID, ItkImageToImageFilterIds.SubtractScalar);
			REGISTER_IMAGE_TO_IMAGE_LAYERS(ImageToImageIdentifiers.AdaptiveHistogramNormalizationFilterID, ItkImageToImageFilterIds.AdaptiveHistogramNormalization, ProcessingObjectDescriptor.NewImageLayers);
			REGISTER_IMAGE_TO_IMAGE_LAYERS(ImageToImageIdentifiers.AdvancedNormalizationFilterID, ItkImageToImageFilterIds.AdvancedNormalization, ProcessingObjectDescriptor.NewImageLayers);
			REGISTER_IMAGE_TO_IMAGE_LAYERS(ImageToImageIdentifiers.NormalizationFilterID, ItkImageToImageFilterIds.Normalization, ProcessingObjectDescriptor.NewImageLayers);
			REGISTER_IMAGE_TO_IMAGE_LAYERS(ImageToImageIdentifiers.SimpleNormalizationFilterID, ItkImageToImageFilterIds.SimpleNormalization, ProcessingObjectDescriptor.NewImageLayers);

			// Both binary image-to-image filters take a distinct enum,
			// ItkBinaryImageToImageFilterIds, which selects the binary descriptor class.
			REGISTER_BINARY_IMAGE_TO_IMAGE(BinaryImageToImageIdentifiers.ChannelMathFilterID, ItkBinaryImageToImageFilterIds.ChannelMath);
			REGISTER_BINARY_IMAGE_TO_IMAGE(BinaryImageToImageIdentifiers.SubtractionFilterID, ItkBinaryImageToImageFilterIds.Subtraction);

			// Plain segmenters are registered without layers. The watershed, blob finder and
			// seeding segmenters that follow each receive their own layer array.
			REGISTER_SEGMENTER(ImageSegmentationIdentifiers.LabelImageSegmentationFilterID, ItkImageToLabelFilterIds.LabelImageSegmentation);
			REGISTER_SEGMENTER(ImageSegmentationIdentifiers.MeanVarianceLocalThresholdSegmentationFilterID, ItkImageToLabelFilterIds.MeanVarianceThresholdSegmentation);
			REGISTER_SEGMENTER(ImageSegmentationIdentifiers.ThresholdSegmentationFilterID, ItkImageToLabelFilterIds.ThresholdSegmentation);
			REGISTER_SEGMENTER(ImageSegmentationIdentifiers.MembraneWatershedSegmentationFilterID, ItkImageToLabelFilterIds.MembraneWatershedSegmentation);
			// Assigning a new array to layers only rebinds the local variable. The array already
			// passed for the restricted distance filter is not modified, so each registration
			// keeps the layer set it was given.
			layers = new IntermediateLayerDescription[]
			{
				new IntermediateLayerDescription("Foreground", "Thresholded Image",  "highlights areas that will - according to the set threshold - belong to objects.", IntermediateLayerType.Intensity),
				new IntermediateLayerDescription("Result",     "Result",             "shows the segments that are going to be created.", IntermediateLayerType.Label),
			};
			REGISTER_SEGMENTER_LAYERS(ImageSegmentationIdentifiers.SimpleWatershedSegmentationFilterID, ItkImageToLabelFilterIds.SimpleWatershedSegmentation, layers);
			layers = new IntermediateLayerDescription[]
			{
				new IntermediateLayerDescription("LOG",     "Probability map",  "highlights areas that will - according to the set threshold - belong to objects.", IntermediateLayerType.NewIntensity),
				new IntermediateLayerDescription("Result",     "Result",             "shows the segments that are going to be created.", IntermediateLayerType.Label),
			};
			// Here the first layer has type NewIntensity rather than Intensity, and its title is
			// "Probability map".
			REGISTER_SEGMENTER_LAYERS(ImageSegmentationIdentifiers.BlobFinderSegmentationFilterID, ItkImageToLabelFilterIds.BlobFinderSegmentation, layers);
			layers = new IntermediateLayerDescription[]
			{
				new IntermediateLayerDescription("Result",     "Result",             "shows the detected seeds on top of the image.", IntermediateLayerType.Label),
			};
			// The nucleus and membrane seeding segmenters get equal single-layer arrays, but each
			// is built as a separate instance.
			REGISTER_SEGMENTER_LAYERS(ImageSegmentationIdentifiers.NucleusSeedingSegmentationFilterID, ItkImageToLabelFilterIds.NucleusSeedingSegmentation, layers);
			layers = new IntermediateLayerDescription[]
			{
				new IntermediateLayerDescription("Result",     "Result",             "shows the detected seeds on top of the image.", IntermediateLayerType.Label),
			};
			REGISTER_SEGMENTER_LAYERS(ImageSegmentationIdentifiers.MembraneSeedingSegmentationFilterID, ItkImageToLabelFilterIds.MembraneSeedingSegmentation, layers);


			// This seeded threshold segmenter is registered through the plain, layer-less
			// segmenter helper and the ItkImageToLabelFilterIds enum, not through the seeded
			// helper.
			REGISTER_SEGMENTER(ImageSegmentationIdentifiers.SeededThresholdSegmentationFilterID, ItkImageToLabelFilterIds.SeededThresholdSegmentation);
			layers = new IntermediateLayerDescription[]
			{
				new IntermediateLayerDescription("Foreground", "Thresholded Image",  "highlights areas that will - according to the set threshold - belong to objects.", IntermediateLayerType.Binary),
				new IntermediateLayerDescription("Result",     "Result",             "shows the segments that are going to be created.", IntermediateLayerType.Label),
			};
			// The two seeded watershed variants differ only in the foreground layer type: Binary
			// here and Intensity for the membrane variant below.
			REGISTER_SEEDED_SEGMENTER_LAYERS(SeededImageSegmentationIdentifiers.SeededWatershedSegmentationFilterID, ItkSeededImageToLabelFilterIds.SeededWatershedSegmentation, layers);
			layers = new IntermediateLayerDescription[]
			{
				new IntermediateLayerDescription("Foreground", "Thresholded Image",  "highlights areas that will - according to the set threshold - belong to objects.", IntermediateLayerType.Intensity),
				new IntermediateLayerDescription("Result",     "Result",             "shows the segments that are going to be created.", IntermediateLayerType.Label),
			};
			REGISTER_SEEDED_SEGMENTER_LAYERS(SeededImageSegmentationIdentifiers.SeededMembraneWatershedSegmentationFilterID, ItkSeededImageToLabelFilterIds.SeededMembraneWatershedSegmentation, layers);

			// The RGB segmenter has its own enum and descriptor class and is registered without
			// layers.
			REGISTER_RGB_SEGMENTER(RGBImageSegmentationIdentifiers.RGBThresholdSegmentationFilterID, ItkRGBImageToLabelFilterIds.RGBThresholdSegmentation);

			// register ITK logger to tool logger

			var logger = s_logger = new NativeMethods.itk_logger_t(LogMessage);
			// Native initialisation receives the logging delegate. By this point s_logger already
			// holds the delegate, and because the delegate targets the instance method LogMessage,
			// it also keeps this provider instance reachable.
			NativeMethods.ITKInit(logger);
			// KeepAlive guarantees the delegate stays reachable at least until ITKInit has
			// returned; the static s_logger field keeps it reachable after that point. The
			// threading setup that follows runs only after registration and logger hookup are
			// done.
			GC.KeepAlive(logger);

			// Initialize ITK threading
			ItkMultiThreadingHandler.InitializeNumberOfThreads(-1);
		}

		// The native side keeps the logger and calls it whenever it logs, so the delegate must stay
		// reachable for as long as the library is loaded (else a later call lands in freed code).
		static NativeMethods.itk_logger_t s_logger;

		/// <summary>
		/// The callback receives only a message string, so every native message is logged at
		/// warning level, whatever its severity was on the native side.
		/// </summary>
		void LogMessage(string message)
		{
			// Any exception from fetching the registry or writing the log entry is caught and
			// dropped. This stops a logging failure from propagating out of a callback that native
			// code invoked.
			try
			{
				// The registry is looked up on every message rather than captured, so messages go
				// to whichever registry the static accessor returns when the message arrives.
				ProcessingRegistry.Registry().Logger.LogWarning(message);
			}
			catch {}
		}
	}
}

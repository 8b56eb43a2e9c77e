/*
 * Builds the intensity threshold segmentation pipeline from its settings and hands it to one
 * processor, together with a strategy that chooses plane-wise or 3D execution. The pipeline has an
 * optional local-threshold preprocessing filter, a thresholding region mask creator with an
 * optional range evaluator, a chain of mask modifiers, a chain of mask filters and a publisher.
 * Settings.Method, compared as a string, decides most choices: "Simple" and "Range" use fixed
 * thresholds, "MeanLocal" and "MeanVarianceLocal" binarize with a filter first, and any other
 * method evaluates its thresholds at run time. The helpers are static and keep no state, so each
 * call builds new objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.strategies;
using calnera.analysis.imageToImage;
using calnera.analysis.imageToImage.filters.threshold;
using calnera.analysis.segmentation.creators;
using calnera.analysis.segmentation.filters;
using calnera.analysis.segmentation.modifiers;
using calnera.analysis.segmentation.publishers;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;
using calnera.processing;
using calnera.processing.settings;
using ImageToImageFilter = calnera.analysis.imageToImage.ImageToImageFilter;

namespace calnera.analysis.segmentation.operations {
    internal class IntensityThresholdSegmentationProcessorFactory {

        public static int GetKernelSizeInZ(Extent extent, IntensityThresholdSegmentationSettings settings) {

            // Only the two local methods consult the registry, asking the local threshold filter's
            // descriptor to determine its properties for the derived settings, pixel size and
            // pixel type.
            if (settings.Method == "MeanLocal" || settings.Method == "MeanVarianceLocal") {
                var descriptor = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(ImageToImageIdentifiers.MeanVarianceLocalThresholdFilterID);
                descriptor?.DetermineProperties(GetSettings(settings), extent.PixelSize, extent.PixelType);
            }

            return 0;
        }

        public static IProcessingSettings GetSettings(IntensityThresholdSegmentationSettings settings) {
            switch (settings.Method) {
                case "MeanLocal":
                case "MeanVarianceLocal":
                    // Thinning maps linearly to the denoising factor as 2·Thinning − 1: 0 gives
                    // −1, the default 0.5 gives 0, and 1 gives 1. LocalThreshold becomes
                    // MinimumSignalStrength.
                    return new processing.settings.MeanVarianceLocalThresholdBinarizerSettings {
                        Binarize = true,
                        BrightObjects = settings.BrightObjects,
                        DenoisingFactor = 2.0d * settings.Thinning - 1,
                        MinimumSignalStrength = settings.LocalThreshold,
                        Diameter = settings.Diameter,
                    };
                default:
                    return ProcessingSettings.Empty;
            }
        }

        /// <summary>
        /// Quantile, QuantileRange and Auto evaluate their range before thresholding; when that
        /// range spans the whole image set they return false here and the strategy falls back to
        /// plane-wise. Every other combination returns true.
        /// </summary>
        public static bool CanPerformIn3D(IntensityThresholdSegmentationSettings settings) {
            switch (settings.Method) {
                case "QuantileRange":
                case "Quantile":
                case "Auto":
                    if (settings.PreparationRange == PreparationRange.ImageSet) {
                        return false;
                    }
                    break;
            }

            return true;
        }

        public static (IProcessor processor, Strategy strategy) CreateProcessorAndStrategy(
            IntensityThresholdSegmentationSettings settings,
            SegmentationInput input,
            InputPort parentsPort,
            OutputPort outputPort) {

            // Null for every method except the two local ones, and the processor then skips the
            // filter stage.
            ImageToImageFilter imageFilter = CreatePreprocessingImageToImageFilter(settings);

            var evaluation = CreateThresholdingRegionMaskCreator(settings, input);
            IntensityThresholdRangeEvaluator rangeEvaluator = evaluation.thresholdEvaluator;
            ThresholdingRegionMaskCreator regionMaskCreator = evaluation.creator;
            bool useHSI = evaluation.useHSI;
            
            ObjectModifier regionMaskModifier = CreateRegionMaskModifier(
                settings,
                input,
                parentsPort);
            ObjectFilter regionMaskFilter = CreateRegionMaskFilter(settings, input);
            
            ObjectPublisher segmentPublisher = CreateSegmentPublisher(
                settings,
                input,
                outputPort);
            
            var processor = new IntensityThresholdSegmentationProcessor(
                input,
                useHSI,
                imageFilter,
                rangeEvaluator,
                regionMaskCreator,
                regionMaskModifier,
                regionMaskFilter,
                segmentPublisher);

            // Plane-wise runs when requested or when CanPerformIn3D rules out 3D; for example,
            // Method "Auto" with PreparationRange.ImageSet forces it even if PerformPlaneWise is
            // false.
            var strategy = new Strategy {
                PerformPlaneWise = settings.PerformPlaneWise || !CanPerformIn3D(settings),
            };

            return (processor, strategy);
        }

        private static ImageToImageFilter CreatePreprocessingImageToImageFilter(IntensityThresholdSegmentationSettings settings) {
            switch (settings.Method) {
                // MeanLocal uses only polarity and diameter; LocalThreshold and Thinning go only
                // to the mean-variance filter.
                case "MeanLocal": {
                        return new MeanLocalThresholdFilter {
                            Binarize = true,
                            BrightObjects = settings.BrightObjects,
                            Diameter = settings.Diameter,
                        };
                }
                case "MeanVarianceLocal": {
                    return new MeanVarianceLocalThresholdFilter {
                        Binarize = true,
                        BrightObjects = settings.BrightObjects,
                        Diameter = settings.Diameter,
                        LocalThreshold = settings.LocalThreshold,
                        Thinning = settings.Thinning,
                    };
                }
                default:
                    return null;
            }
        }

        private static (IntensityThresholdRangeEvaluator thresholdEvaluator, ThresholdingRegionMaskCreator creator, bool useHSI) CreateThresholdingRegionMaskCreator(
            IntensityThresholdSegmentationSettings settings,
            SegmentationInput input) {

            IntensityThreshold lowerThreshold = null;
            IntensityThreshold upperThreshold = null;
            bool needsRangeEvaluation = false;
            bool useHSI = false;
            
            // Chooses the creator's bounds. "Simple" sets one side from BrightObjects: bright
            // objects get Threshold as the lower bound, dark objects get it as the upper bound.
            // "Range" sets both bounds. The local methods threshold the binarized filter output
            // with a lower bound of IntensityThreshold.One(). Any other method starts from that
            // same bound and needs a range evaluator. UseHSI is taken from the settings only for
            // Simple and Range and stays false otherwise.
            switch (settings.Method) {
                case "Simple": {
                    if (settings.BrightObjects) {
                        lowerThreshold = settings.Threshold;
                    } else {
                        upperThreshold = settings.Threshold;
                    }
                    useHSI = settings.UseHSI;
                } break;
                case "Range": {
                    lowerThreshold = settings.LowerThreshold;
                    upperThreshold = settings.UpperThreshold;
                    useHSI = settings.UseHSI;
                } break;
                case "MeanLocal":
                case "MeanVarianceLocal": {
                    lowerThreshold = IntensityThreshold.One();
                } break;
                default: {
                    needsRangeEvaluation = true;
                    lowerThreshold = IntensityThreshold.One();
                } break;
            }

            // Bounds left null by the switch are passed as null, so a Simple creator gets only the
            // one bound that was set.
            var creator = new ThresholdingRegionMaskCreator(
                input.InputVoxelStorage.GetPixelType(),
                new NullableExtrema(lowerThreshold, upperThreshold),
                settings.InvertedThresholds,
                useHSI);


            if (needsRangeEvaluation) {
                // The evaluator receives this same creator instance; fixed-threshold and local
                // methods get no evaluator, so the processor's evaluator calls are skipped.
                var rangeEvaluator = new IntensityThresholdRangeEvaluator(settings, input, creator);

                return (rangeEvaluator, creator, useHSI);
            } else {
                return (null, creator, useHSI);
            }
        }

        private static ObjectModifier CreateRegionMaskModifier(
            IntensityThresholdSegmentationSettings settings,
            SegmentationInput input,
            InputPort parentsPort) {

            var steps = new List<ObjectModifier>();

            // Parent objects count only when the port is non-null and connected and every
            // connected port's owner has executed; this chooses below between cropping to the
            // working extent and cutting to the parents.
            bool haveParentsInputObjects = parentsPort is { IsConnected: true } && parentsPort.GetConnectedPorts().All(port => port.Owner.Adapter.IsExecuted);
            
            // Connected components are added either first or last, depending on
            // CheckConnectivityLast; exactly one of the two blocks adds them.
            if (!settings.CheckConnectivityLast) {
                steps.Add(new ConnectedComponentModifier {
                    PerformIn2D = settings.Connectivity.IsPlaneOnly(),
                    UseFullConnectivityInXY = settings.Connectivity.IsFullInXY(),
                    UseFullConnectivityInZ = settings.Connectivity.IsFullInZ(),
                });
            }

            // Dilation can grow objects past the working extent, so without parent objects a crop
            // to its bounds follows; with parents, CutToParentModifier confines them later
            // instead.
            if (TryCreateMorphology(settings.PreMorphology, input, out ObjectModifier preMorphology) && preMorphology != null) {
                steps.Add(preMorphology);

                if (settings.PreMorphology.Type == ThresholdMorphologyType.Dilation && !haveParentsInputObjects) {
                    steps.Add(new CropToRegionModifier {
                        Region = input.WorkingExtent.CroppedBounds.ToGeometryBounds(),
                    });
                }
            }

            // Hole filling converts InclusionSize to voxels. With pixel size 0.5×0.5 the area is
            // 0.25, so InclusionSize 10 gives ceil(10/0.25) = 40 voxels. In 3D with a Z size of
            // 2.0 the volume is 0.5, giving 20 voxels. InclusionFillingMode.All passes null
            // instead of a limit.
            if (!settings.AllowHoles) {
                double voxelArea = input.WorkingExtent.PixelSize.X * input.WorkingExtent.PixelSize.Y;
                if (settings.InclusionIn3D) {
                    voxelArea *= input.WorkingExtent.PixelSize.Z;
                }

                steps.Add(new AdvancedObjectModificationModifier {
                    Settings = new AdvancedObjectModificationSettings {
                        PerformPlaneWise = !settings.InclusionIn3D,
                        Modification = AdvancedObjectModification.FillInclusions,
                        MaximumInclusionSize = settings.InclusionFilling == InclusionFillingMode.All
                            ? null
                            : (long)Math.Ceiling(settings.InclusionSize / voxelArea),
                    }
                });

                if (TryCreateMorphology(settings.PostMorphology, input, out ObjectModifier postMorphology) && postMorphology != null) {
                    steps.Add(postMorphology);

                    if (settings.PostMorphology.Type == ThresholdMorphologyType.Dilation && !haveParentsInputObjects) {
                        steps.Add(new CropToRegionModifier {
                            Region = input.WorkingExtent.CroppedBounds.ToGeometryBounds(),
                        });
                    }
                }
            }

            // Added after the morphology steps so that any growth from them is cut back to the
            // parents.
            if (haveParentsInputObjects) {
                steps.Add(new CutToParentModifier {
                    Parents = parentsPort,
                });
            }

            if (settings.CheckConnectivityLast) {
                steps.Add(new ConnectedComponentModifier {
                    PerformIn2D = settings.Connectivity.IsPlaneOnly(),
                    UseFullConnectivityInXY = settings.Connectivity.IsFullInXY(),
                    UseFullConnectivityInZ = settings.Connectivity.IsFullInZ(),
                });
            }

            // The steps are combined in the order they were added.
            return CompoundObjectModifier.FromModifiers(steps);
        }

        /// <summary>
        /// Returns false with a null modifier when morphology is inactive or of type None;
        /// otherwise returns true with a new modifier.
        /// </summary>
        private static bool TryCreateMorphology(MorphologySettings settings, SegmentationInput input, out ObjectModifier modifier) {
            if (!settings.Active || settings.Type == ThresholdMorphologyType.None) {
                modifier = null;
                return false;
            }

            int stepsX, stepsY, stepsZ;
            // Radius is either a voxel count used on every axis, or a physical length divided by
            // each axis' pixel size and then rounded with Math.Round's to-even rule. For example,
            // radius 1.0 with X size 0.4 gives round(2.5) = 2 steps, and with 0.3 gives
            // round(3.33) = 3 steps.
            if (settings.DefinedInVoxels) {
                int stepsXyz = (int)Math.Round(settings.Radius);
                stepsX = stepsXyz;
                stepsY = stepsXyz;
                stepsZ = stepsXyz;
            } else {
                stepsX = (int)Math.Round(settings.Radius / input.WorkingExtent.PixelSize.X);
                stepsY = (int)Math.Round(settings.Radius / input.WorkingExtent.PixelSize.Y);
                stepsZ = (int)Math.Round(settings.Radius / input.WorkingExtent.PixelSize.Z);
            }

            // PerformPlaneWise is the inverse of In3D, and ToAdvancedObjectModification throws for
            // a type without a mapping.
            modifier = new AdvancedObjectModificationModifier {
                Settings = new AdvancedObjectModificationSettings {
                    PerformPlaneWise = !settings.In3D,
                    Modification = settings.Type.ToAdvancedObjectModification(),
                    Shape = settings.Shape,
                    StepsX = stepsX,
                    StepsY = stepsY,
                    StepsZ = stepsZ,
                },
            };

            return true;
        }

        private static ObjectFilter CreateRegionMaskFilter(IntensityThresholdSegmentationSettings settings, SegmentationInput input) {
            var steps = new List<ObjectFilter>();

            // The size filter comes first and the core intensity filter second; with neither
            // active, the compound filter receives an empty list.
            if (settings.SizeFilterActive) {
                steps.Add( new ActiveSizeFilter {
                    Active = true,
                    Size = settings.SizeFilter,
                });
            }

            if (settings.CoreThresholdFilterActive) {
                // The core threshold filter applies only to the fixed-threshold methods on
                // non-compound pixel types; otherwise it is left out even when active.
                if (settings.Method == "Simple"
                    || settings.Method == "Range") {

                    if (!input.InputChannel.Channel.PixelType.Info().IsCompound) {
                        steps.Add(new IntensityThresholdFilter {
                            FilterActive = true,
                            Threshold = settings.CoreThreshold,
                        });
                    }
                }
            }

            return CompoundObjectFilter.FromFilters(steps);
        }

        private static ObjectPublisher CreateSegmentPublisher(IntensityThresholdSegmentationSettings settings, SegmentationInput input, OutputPort outputPort) {
            // Preview runs use a preview publisher named after the first object tag of the output
            // port's extent, which is null when any link of that chain is missing; other runs
            // write to object storage.
            if (input.CalculatePreview) {
                return new PreviewObjectPublisher(
                    AnalysisCore.Meshing,
                    input.OutputObjectStorage,
                    input.PreviewRequest.ObjectBounds,
                    input.PreviewResult,
                    outputPort.Extent?.ObjectTags?.FirstOrDefault()?.Name, "Result",
                    input.PreviewRequest.Provide3DPreview);
            } else {
                return new ObjectStoragePublisher();
            }
        }
    }
}

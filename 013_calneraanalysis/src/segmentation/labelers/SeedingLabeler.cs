/*
 * Configures a seeding segmentation filter for intensity-based labeling. The constructor fills
 * RGSeedingSettings with the brightness flag, a seed detection level converted from a sensitivity
 * of 0.5 on a scale of 100, and the connectivity from the analysis preferences. PrepareFrame runs
 * the extrema evaluator on the first channel, passing this same settings object, and then stores
 * the frame's minimum and maximum intensity back into it.
 */
using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.preferences;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.settings;
using System.Linq;

namespace calnera.analysis.segmentation.labelers
{
	public class SeedingLabeler : IntensityBasedLabeler
	{
		/// <summary>
		/// Reads and writes the seed detection in the shared settings object. Unlike the watershed
		/// labeler's setters, a change here does not clear the processing properties buffer.
		/// </summary>
		public double SeedDetection
		{
			get
			{
				return (m_settings as RGSeedingSettings).SeedDetection;
			}
			set
			{
				if (SeedDetection != value)
				{
					(m_settings as RGSeedingSettings).SeedDetection = value;
				}
			}
		}

		public SeedingLabeler(bool bright)
			: base(ImageSegmentationIdentifiers.MembraneSeedingSegmentationFilterID)
		{
			m_settings = new RGSeedingSettings
			{
				BrightObj = bright,
				SeedDetection = SplitSensitivityConverter.ToLevel(0.5, 100.0),
				Connectivity = (calnera.processing.settings.ConnectivityType)AnalysisPreferences.Get().Connectivity
			};
		}

		/// <summary>
		/// Only step 4 reports work, 5.0 units; every other step reports none.
		/// </summary>
		public override double RequiredWorkAmount(Extent extent, int step = 0)
		{
			if (step != 4)
			{
				return 0.0;
			}
			return 5.0;
		}

		public override OperationResult PrepareFrame(VoxelStorage storage, Extent extent, ChannelIdentifierWithComponent[] channels, int frame, ProcessingFlags processingFlags, IProgressMonitor monitor)
		{
			ChannelIdentifierWithComponent channelIdentifierWithComponent = channels?.FirstOrDefault();
			if (channelIdentifierWithComponent == null)
			{
				return OperationResult.Error("Missing channel");
			}
			EvaluationRequest request = new EvaluationRequest(storage, channelIdentifierWithComponent.Channel, frame)
			{
				EvaluatorId = ImageEvaluationIdentifiers.ExtremaEvaluatorID,
				Settings = new IProcessingSettings[1] { m_settings },
				Component = channelIdentifierWithComponent.Component
			};
			Extrema extrema = ImageEvaluatorUtil.Evaluate<Extrema>(request, monitor)?.FirstOrDefault();
			if (monitor.IsCanceled)
			{
				return OperationResult.Canceled();
			}
			if (extrema == null)
			{
				return OperationResult.Error("Could not prepare frame.");
			}
			(m_settings as RGSeedingSettings).MinIntensity = extrema.Minimum;
			(m_settings as RGSeedingSettings).MaxIntensity = extrema.Maximum;
			if (monitor.IsCanceled)
			{
				return OperationResult.Canceled();
			}
			return OperationResult.Ok();
		}
	}
}

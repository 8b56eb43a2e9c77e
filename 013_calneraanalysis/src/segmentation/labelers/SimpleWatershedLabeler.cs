/*
 * Configures the simple watershed segmentation filter through a
 * SimpleWatershedSegmentationSettings object held in m_settings. Each setter writes only when the
 * value differs and then calls CleanProcessingPropertiesBuffer, so assigning an unchanged value
 * keeps whatever is buffered. Diameter and SplitSensitivity are derived views: Diameter is twice
 * MaximumDistance, and SplitSensitivity is converted to and from Level on a scale of 25.
 * PrepareFrame skips intensity evaluation for object-based input; otherwise it stores the first
 * channel's minimum and maximum intensity in the settings.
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
	public class SimpleWatershedLabeler : IntensityBasedLabeler
	{
		public bool ObjectBased
		{
			get
			{
				return (m_settings as SimpleWatershedSegmentationSettings).ObjectBased;
			}
			set
			{
				if (ObjectBased != value)
				{
					(m_settings as SimpleWatershedSegmentationSettings).ObjectBased = value;
					CleanProcessingPropertiesBuffer();
				}
			}
		}

		public bool BrightObjects
		{
			get
			{
				return (m_settings as SimpleWatershedSegmentationSettings).Bright;
			}
			set
			{
				if (BrightObjects != value)
				{
					(m_settings as SimpleWatershedSegmentationSettings).Bright = value;
					CleanProcessingPropertiesBuffer();
				}
			}
		}

		public double Threshold
		{
			get
			{
				return (m_settings as SimpleWatershedSegmentationSettings).Threshold;
			}
			set
			{
				if (Threshold != value)
				{
					(m_settings as SimpleWatershedSegmentationSettings).Threshold = value;
					CleanProcessingPropertiesBuffer();
				}
			}
		}

		/// <summary>
		/// Shares one stored value with MaximumDistance: setting Diameter to 20 stores a
		/// MaximumDistance of 10, and reading gives 20 back. The comparison uses the halved value,
		/// so assigning the current diameter again clears nothing.
		/// </summary>
		public double Diameter
		{
			get
			{
				return 2.0 * (m_settings as SimpleWatershedSegmentationSettings).MaximumDistance;
			}
			set
			{
				if ((m_settings as SimpleWatershedSegmentationSettings).MaximumDistance != 0.5 * value)
				{
					(m_settings as SimpleWatershedSegmentationSettings).MaximumDistance = 0.5 * value;
					CleanProcessingPropertiesBuffer();
				}
			}
		}

		public double MaximumDistance
		{
			get
			{
				return (m_settings as SimpleWatershedSegmentationSettings).MaximumDistance;
			}
			set
			{
				if ((m_settings as SimpleWatershedSegmentationSettings).MaximumDistance != value)
				{
					(m_settings as SimpleWatershedSegmentationSettings).MaximumDistance = value;
					CleanProcessingPropertiesBuffer();
				}
			}
		}

		/// <summary>
		/// Sensitivity is not stored itself. The setter converts the value to Level on a scale of
		/// 25 and the getter converts Level back, so SplitSensitivity and Level always describe one
		/// setting.
		/// </summary>
		public double SplitSensitivity
		{
			get
			{
				return SplitSensitivityConverter.ToSplitSensitivity((m_settings as SimpleWatershedSegmentationSettings).Level, 25.0);
			}
			set
			{
				if (SplitSensitivity != value)
				{
					double level = SplitSensitivityConverter.ToLevel(value, 25.0);
					(m_settings as SimpleWatershedSegmentationSettings).Level = level;
					CleanProcessingPropertiesBuffer();
				}
			}
		}

		public double Level
		{
			get
			{
				return (m_settings as SimpleWatershedSegmentationSettings).Level;
			}
			set
			{
				if (Level != value)
				{
					(m_settings as SimpleWatershedSegmentationSettings).Level = value;
					CleanProcessingPropertiesBuffer();
				}
			}
		}

		/// <summary>
		/// The defaults are bright, non-object-based input, a maximum distance of 63 (diameter
		/// 126), a threshold of 128 and a level taken from sensitivity 0.5. LimitToMaxKernelRadius
		/// has no property here and stays true.
		/// </summary>
		public SimpleWatershedLabeler()
			: base(ImageSegmentationIdentifiers.SimpleWatershedSegmentationFilterID)
		{
			m_settings = new SimpleWatershedSegmentationSettings
			{
				ObjectBased = false,
				Bright = true,
				MaximumDistance = 63.0,
				LimitToMaxKernelRadius = true,
				Threshold = 128.0,
				Level = SplitSensitivityConverter.ToLevel(0.5, 25.0),
				Connectivity = (calnera.processing.settings.ConnectivityType)AnalysisPreferences.Get().Connectivity
			};
		}

		/// <summary>
		/// Step 4 reports 5.0 units of work, step 2 reports 0.1, and every other step reports none.
		/// </summary>
		public override double RequiredWorkAmount(Extent extent, int step = 0)
		{
			return step switch
			{
				4 => 5.0, 
				2 => 0.1, 
				_ => 0.0, 
			};
		}

		public override OperationResult PrepareFrame(VoxelStorage storage, Extent extent, ChannelIdentifierWithComponent[] channels, int frame, ProcessingFlags processingFlags, IProgressMonitor monitor)
		{
			SimpleWatershedSegmentationSettings simpleWatershedSegmentationSettings = m_settings as SimpleWatershedSegmentationSettings;
			// Object-based input needs no intensity range, so the monitor is marked done and the
			// frame succeeds without any evaluation.
			if (simpleWatershedSegmentationSettings.ObjectBased)
			{
				monitor.Done();
				return OperationResult.Ok();
			}
			ChannelIdentifierWithComponent channelIdentifierWithComponent = channels?.FirstOrDefault();
			if (channelIdentifierWithComponent == null)
			{
				return OperationResult.Error("Missing channel");
			}
			// Unlike the seeding labeler, this passes empty settings to the evaluator rather than
			// the filter's own.
			EvaluationRequest request = new EvaluationRequest(storage, channelIdentifierWithComponent.Channel, frame)
			{
				EvaluatorId = ImageEvaluationIdentifiers.ExtremaEvaluatorID,
				Settings = new IProcessingSettings[1] { ProcessingSettings.Empty },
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
			simpleWatershedSegmentationSettings.MinimumIntensity = extrema.Minimum;
			simpleWatershedSegmentationSettings.MaximumIntensity = extrema.Maximum;
			return OperationResult.Ok();
		}
	}
}

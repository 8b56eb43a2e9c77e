/*
 * Exposes the watershed segmentation as an operation whose scriptable properties read and write
 * the SimpleWatershedLabeler created in the constructor, raising change notifications when a value
 * changes. ImageType folds ObjectBased and BrightObjects into three names: Binary, Nucleus and
 * Membrane. Settings round-trip through SimpleWatershedOperationSettings. LoadJsonSettings passes
 * CreateDefault as the factory to the base loader, and SaveSettings writes the JSON as the
 * element's text. After the base checks, Configure requires a connected input and keeps the
 * diameter and split sensitivity within limits derived from the input's pixel size.
 */
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.preferences;
using calnera.analysis.segmentation.labelers;
using calnera.analysis.segmentation.strategies;
using calnera.analysis.utils;
using calnera.units;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Xml;

namespace calnera.analysis.segmentation.operations
{
	[Operation("calnera.analysis.segmentation.SimpleWatershed", Name = "Watershed", CategoryId = "operation.category.segmentation", HelpId = 1044)]
	public class SimpleWatershedSegmentationOperation : SegmentationOperation
	{
		public const int MaxDiameter = 511;

		public const string NucleusType = "Nucleus";

		public const string MembraneType = "Membrane";

		public const string BinaryType = "Binary";

		[Scriptable]
		public string ImageType
		{
			// ObjectBased is checked first, so an object-based labeler reports Binary whatever its
			// brightness.
			get
			{
				SimpleWatershedLabeler simpleWatershedLabeler = base.Labeler as SimpleWatershedLabeler;
				if (simpleWatershedLabeler.ObjectBased)
				{
					return "Binary";
				}
				if (simpleWatershedLabeler.BrightObjects)
				{
					return "Nucleus";
				}
				return "Membrane";
			}
			set
			{
				if (ImageType == value)
				{
					return;
				}
				// Binary also sets BrightObjects to true. An unknown name matches no case and
				// changes nothing, yet the ImageType notification is still raised.
				switch (value)
				{
				case "Binary":
					(base.Labeler as SimpleWatershedLabeler).ObjectBased = true;
					(base.Labeler as SimpleWatershedLabeler).BrightObjects = true;
					break;
				case "Membrane":
					(base.Labeler as SimpleWatershedLabeler).ObjectBased = false;
					(base.Labeler as SimpleWatershedLabeler).BrightObjects = false;
					break;
				case "Nucleus":
					(base.Labeler as SimpleWatershedLabeler).ObjectBased = false;
					(base.Labeler as SimpleWatershedLabeler).BrightObjects = true;
					break;
				}
				OnPropertyChanged("ImageType");
			}
		}

		public bool ObjectBased => (base.Labeler as SimpleWatershedLabeler).ObjectBased;

		[Scriptable]
		public bool BrightObjects
		{
			get
			{
				return (base.Labeler as SimpleWatershedLabeler).BrightObjects;
			}
			set
			{
				if (BrightObjects != value)
				{
					(base.Labeler as SimpleWatershedLabeler).BrightObjects = value;
					OnPropertyChanged("BrightObjects");
				}
			}
		}

		/// <summary>
		/// The getter wraps the stored diameter as a length in micrometers.
		/// </summary>
		[Scriptable(Name = "Diameter")]
		public UnitValue DiameterUnitValue
		{
			get
			{
				return Length.Micrometers(Diameter).AsUnitValue();
			}
			set
			{
				Diameter = value.AsUnitSetting().Value;
			}
		}

		/// <summary>
		/// Changes go through the labeler's Diameter, which stores half the value as
		/// MaximumDistance.
		/// </summary>
		public double Diameter
		{
			get
			{
				return (base.Labeler as SimpleWatershedLabeler).Diameter;
			}
			set
			{
				if (Diameter != value)
				{
					(base.Labeler as SimpleWatershedLabeler).Diameter = value;
					OnPropertyChanged("Diameter");
				}
			}
		}

		[Scriptable]
		public double Threshold
		{
			get
			{
				return (base.Labeler as SimpleWatershedLabeler).Threshold;
			}
			set
			{
				if (Threshold != value)
				{
					(base.Labeler as SimpleWatershedLabeler).Threshold = value;
					OnPropertyChanged("Threshold");
				}
			}
		}

		[Scriptable]
		public double SplitSensitivity
		{
			get
			{
				return (base.Labeler as SimpleWatershedLabeler).SplitSensitivity;
			}
			set
			{
				if (SplitSensitivity != value)
				{
					(base.Labeler as SimpleWatershedLabeler).SplitSensitivity = value;
					OnPropertyChanged("SplitSensitivity");
				}
			}
		}

		/// <summary>
		/// A 2D preview needs neighboring planes unless the segmentation runs plane by plane.
		/// </summary>
		public override bool RequiresAdditionalPlanesFor2DPreview => !PerformPlaneWise;

		public SimpleWatershedSegmentationOperation(OperationDescriptor descriptor)
			: base(descriptor)
		{
			// Each operation gets its own labeler and multi-threaded strategy. Every cast in this
			// class relies on Labeler staying a SimpleWatershedLabeler.
			base.Labeler = new SimpleWatershedLabeler();
			base.Strategy = new MultiThreadedStrategy();
		}

		public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
		{
			SimpleWatershedOperationSettings simpleWatershedOperationSettings = LoadJsonSettings<SimpleWatershedOperationSettings>(json, errorHandler, SimpleWatershedOperationSettings.CreateDefault);
			ObjectNamePattern = simpleWatershedOperationSettings.ObjectNamePattern;
			base.Labeler.Connectivity = simpleWatershedOperationSettings.Connectivity;
			base.Strategy.PerformPlaneWise = simpleWatershedOperationSettings.PerformPlaneWise;
			base.ObjectCreator.AllowHoles = simpleWatershedOperationSettings.AllowHoles;
			// The labeler's own setters apply these values, so each real change clears its
			// processing buffer, but the operation raises no change notifications. MaximumDistance
			// and Level are restored directly rather than through Diameter and SplitSensitivity,
			// so no conversion touches them.
			SimpleWatershedLabeler simpleWatershedLabeler = base.Labeler as SimpleWatershedLabeler;
			simpleWatershedLabeler.ObjectBased = simpleWatershedOperationSettings.ObjectBased;
			simpleWatershedLabeler.BrightObjects = simpleWatershedOperationSettings.BrightObjects;
			simpleWatershedLabeler.MaximumDistance = simpleWatershedOperationSettings.MaximumDistance;
			simpleWatershedLabeler.Threshold = simpleWatershedOperationSettings.Threshold;
			simpleWatershedLabeler.Level = simpleWatershedOperationSettings.Level;
		}

		public override void SaveSettings(XmlElement element, SerializationContext context)
		{
			// CreateDefault reads the analysis preferences, but every field is then overwritten
			// from the current state.
			SimpleWatershedOperationSettings simpleWatershedOperationSettings = SimpleWatershedOperationSettings.CreateDefault();
			simpleWatershedOperationSettings.ObjectNamePattern = ObjectNamePattern;
			simpleWatershedOperationSettings.Connectivity = base.Labeler.Connectivity;
			simpleWatershedOperationSettings.PerformPlaneWise = base.Strategy.PerformPlaneWise;
			simpleWatershedOperationSettings.AllowHoles = base.ObjectCreator.AllowHoles;
			SimpleWatershedLabeler simpleWatershedLabeler = base.Labeler as SimpleWatershedLabeler;
			simpleWatershedOperationSettings.ObjectBased = simpleWatershedLabeler.ObjectBased;
			simpleWatershedOperationSettings.BrightObjects = simpleWatershedLabeler.BrightObjects;
			simpleWatershedOperationSettings.MaximumDistance = simpleWatershedLabeler.MaximumDistance;
			simpleWatershedOperationSettings.Threshold = simpleWatershedLabeler.Threshold;
			simpleWatershedOperationSettings.Level = simpleWatershedLabeler.Level;
			element.InnerText = JsonConvert.SerializeObject(simpleWatershedOperationSettings);
		}

		public override OperationResult Configure()
		{
			OperationResult operationResult = base.Configure();
			if (operationResult.IsError)
			{
				return operationResult;
			}
			InputPort inputPort = base.InputPorts[0];
			if (!inputPort.IsConnected)
			{
				return OperationResult.Error("no input data");
			}
			Extent extent = inputPort.Extent;
			if (extent == null)
			{
				return OperationResult.Error("no input data");
			}
			// The smallest pixel size bounds the diameter to between one and 511 pixels, with Z
			// counted only when the operation runs in 3D. For example, pixel sizes of 0.2 and 0.5
			// micrometers in 2D give val 0.2, so diameters from 0.2 to 102.2 pass.
			double val = Math.Min(extent.PixelSize.X, extent.PixelSize.Y);
			if (base.ExecutesIn3D(extent))
			{
				val = Math.Min(val, extent.PixelSize.Z);
			}
			double num = 511.0 * val;
			SimpleWatershedLabeler simpleWatershedLabeler = base.Labeler as SimpleWatershedLabeler;
			if (simpleWatershedLabeler.Diameter > num)
			{
				return OperationResult.Error("Diameter has to be equal to or less than " + Length.Micrometers(num).AsUnitValue().StringValue);
			}
			if (simpleWatershedLabeler.Diameter < val)
			{
				return OperationResult.Error("Diameter has to be at least " + Length.Micrometers(val).AsUnitValue().StringValue);
			}
			// Checks sensitivity on the 0 to 1 scale that the labeler converts from Level, while
			// the message states the limit as a percentage.
			if (simpleWatershedLabeler.SplitSensitivity < 0.0 || simpleWatershedLabeler.SplitSensitivity > 1.0)
			{
				return OperationResult.Error("Split sensitivity has to be between 0 and 100 %.");
			}
			return operationResult;
		}
	}
}

using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Metadata;

/// <summary>Class representing the mean ROI measurement settings.</summary>
public class MeanRoiMeasurementSettings : MetadataStore
{
	/// <summary>Gets a value indicating whether 'CorrectionMode' is set.</summary>
	public bool HasCorrectionMode => HasValue(nameof(CorrectionMode));

	/// <summary>Gets a value indicating whether 'BackgroundImageName' is set.</summary>
	public bool HasBackgroundImage => HasValue(nameof(BackgroundImageName));

	/// <summary>Gets a value indicating whether 'ConstantBackgroundValue' is set.</summary>
	public bool HasConstantBackgroundValue => HasValue(nameof(ConstantBackgroundValue));

	/// <summary>Gets a value indicating whether 'IsBackgroundImageUsed' is set.</summary>
	public bool HasIsBackgroundImageUsed => HasValue(nameof(IsBackgroundImageUsed));

	/// <summary>Gets a value indicating whether 'BackgroundRoiUniqueName' is set.</summary>
	public bool HasBackgroundRoiUniqueName => HasValue(nameof(BackgroundRoiUniqueName));

	/// <summary>Gets a value indicating whether element 'MeasureRois' exists.</summary>
	public bool HasMeasureRois => Storage.HasElement(nameof(MeasureRois));

	/// <summary>Gets or sets the correction mode.</summary>
	public string CorrectionMode
	{
		get { return GetValue(nameof(CorrectionMode), string.Empty); }
		set { SetValue(nameof(CorrectionMode), value); }
	}

	/// <summary>Gets or sets the constant background value.</summary>
	public int ConstantBackgroundValue
	{
		// An unset constant background reads as 0, so check HasConstantBackgroundValue to tell it
		// from an explicit zero.
		get { return GetValue(nameof(ConstantBackgroundValue), 0); }
		set { SetValue(nameof(ConstantBackgroundValue), value); }
	}

	/// <summary>Gets or sets the background ROI unique name.</summary>
	public string BackgroundRoiUniqueName
	{
		get { return GetValue(nameof(BackgroundRoiUniqueName), string.Empty); }
		set { SetValue(nameof(BackgroundRoiUniqueName), value); }
	}

	/// <summary>Gets or sets the background image name.</summary>
	public string BackgroundImageName
	{
		get { return GetValue(nameof(BackgroundImageName), string.Empty); }
		set { SetValue(nameof(BackgroundImageName), value); }
	}

	/// <summary>Gets or sets the value whether the background image is used.</summary>
	public bool IsBackgroundImageUsed
	{
		get { return GetValue(nameof(IsBackgroundImageUsed), false); }
		set { SetValue(nameof(IsBackgroundImageUsed), value); }
	}

	/// <summary>Gets or sets the measure ROIs.</summary>
	public GraphicElementCollection MeasureRois
	{
		get
		{
			// Each read builds a new collection from the XML, so changing the returned collection
			// does not change the stored ROIs; assign it back to keep changes.
			GraphicElementCollection rc = new();

			if (Storage.GetElement(nameof(MeasureRois)) is { } storage)
			{
				rc.LoadFromXml(storage);
			}

			return rc;
		}

		set
		{
			// The old element is always removed first, so assigning null clears the stored ROIs
			// and HasMeasureRois becomes false.
			Storage.RemoveElement(nameof(MeasureRois));

			if (value != null)
			{
				IXStorage storage = Storage.AddElement(nameof(MeasureRois));
				value.SaveToXml(storage);
			}
		}
	}

	/// <summary>Clones this instance and returns an independent copy.</summary>
	/// <returns>An independent copy of this instance.</returns>
	public MeanRoiMeasurementSettings Clone()
	{
		// Filled through AddClonedItems, so the stored ROI XML is copied with the other values.
		MeanRoiMeasurementSettings clone = new();

		// Don't use initialization object to initialize the clone so that AddClonedItems is called completely.
		AddClonedItems(clone);

		return clone;
	}
}

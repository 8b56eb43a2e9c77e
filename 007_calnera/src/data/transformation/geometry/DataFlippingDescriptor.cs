using System.Windows.Forms;
using calnera.browser;
using calnera.data.transformation.control.interaction;

namespace calnera.data.transformation.geometry
{
	/// <summary>
	/// Flipping of the image stack: four flags in the order <see cref="DataFlippingUI"/> reads
	/// them (x, y, planes, time points).
	/// </summary>
	class DataFlippingDescriptor : DataTransformationDescriptor
	{
		public const int FLIPX = 0;
		public const int FLIPY = 1;
		public const int FLIPPLANES = 2;
		public const int FLIPFRAMES = 3;

		public DataFlippingDescriptor()
		{
			this.Id = "calnera.data.transformation.geometry.DataFlipping";
			this.Name = "Flipping";
			this.Description = "Mirrors the image stack along its axes.";
			Category = DataTransformationDescriptor.CATEGORY_GEOMETRY;
		}

		public override string GetSuffix()
		{
			return "flipped";
		}

		public override Property[] createProperties(DataTransformationRange range, DataTransformationRange oldRange, Property[] oldProperties, PropertyDependencySet changedDependencies)
		{
			if (oldProperties != null)
			{
				return oldProperties;
			}
			return new Property[]
			{
				new BoolProperty(FLIPX, "flip x-axis", false) { Category = "Flipping" },
				new BoolProperty(FLIPY, "flip y-axis", false) { Category = "Flipping" },
				new BoolProperty(FLIPPLANES, "flip planes", false) { Category = "Flipping" },
				new BoolProperty(FLIPFRAMES, "flip time points", false) { Category = "Flipping" },
			};
		}

		public override void resetProperties(DataTransformationRange range, Property[] properties)
		{
			foreach (Property property in properties)
			{
				((BoolProperty)property).BoolValue = false;
			}
		}

		public override bool hasCustomUI()
		{
			return true;
		}

		public override Control createConfigurationControl(DataTransformationConfigurationProperties properties)
		{
			return new DataFlippingUI(properties);
		}

		public override DataTransformation createTransformation()
		{
			return new DataFlipping();
		}

		public override DataTransformation createTransformation(Property[] properties)
		{
			return new DataFlipping
			{
				FlipX = ((BoolProperty)properties[FLIPX]).BoolValue,
				FlipY = ((BoolProperty)properties[FLIPY]).BoolValue,
				FlipPlanes = ((BoolProperty)properties[FLIPPLANES]).BoolValue,
				FlipFrames = ((BoolProperty)properties[FLIPFRAMES]).BoolValue,
			};
		}
	}
}

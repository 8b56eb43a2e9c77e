/*
 * Describes the shearing transformation to the framework: its id, name, category and help entry, a
 * ten-entry property set, and how those properties become a FreeDataShearing. The integer
 * constants are indices into that property array. They are used both when the properties are
 * created and when createTransformation reads them back, so their values must match the array
 * layout. Properties start at zero shear, nearest-neighbour interpolation and a scale of 1 per
 * axis, and resetProperties restores the same defaults. Configuration goes through a
 * FreeDataShearingUI built over the caller's properties.
 */
using calnera.browser;
using calnera.data.transformation.control.interaction;
using System.Linq;
using System.Windows.Forms;

namespace calnera.data.transformation.geometry
{
	class FreeDataShearingDescriptor : DataTransformationDescriptor
	{
		/// <summary>
		/// Indices 0 to 5 are the six shear factors, 6 is the interpolation mode and 7 to 9 are the
		/// per-axis scale factors. The PLANES constants correspond to the z dimension in the
		/// property labels.
		/// </summary>
		public const int XBYY = 0;
		public const int XBYPLANES = 1;
		public const int YBYX = 2;
		public const int YBYPLANES = 3;
		public const int PLANESBYX = 4;
		public const int PLANESBYY = 5;
		public const int INTERPOLATION = 6;
		public const int SCALEXAXIS = 7;
		public const int SCALEYAXIS = 8;
		public const int SCALEZAXIS = 9;

		#region Constructors
		public FreeDataShearingDescriptor()
		{
			this.Id = "calnera.data.transformation.geometry.FreeDataShearing";
			this.Name = "Shearing";
			this.Description = "Allows a shearing of the image stack away from its center.";
			Category = DataTransformationDescriptor.CATEGORY_ADVANCED_GEOMETRY;
			HelpId = 3009;
		}
		#endregion

		/// <summary>
		/// Returns a fixed word that does not depend on any property value.
		/// </summary>
		public override string GetSuffix()
		{
			return "sheared";
		}

		#region Properties

		/// <summary>
		/// Reports a dependence only on data set bounds, resolution and plane number. Every other
		/// dependency returns false.
		/// </summary>
		public override bool arePropertiesDependingOn(PropertyDependency dependency)
		{
			switch (dependency)
			{
				case PropertyDependency.DataSetBounds:
				case PropertyDependency.DataSetResolution:
				case PropertyDependency.DataSetPlaneNumber:
					return true;
			}
			return false;
		}

		public override calnera.browser.Property[] createProperties(DataTransformationRange range, DataTransformationRange oldRange, calnera.browser.Property[] oldProperties, PropertyDependencySet changedDependencies)
		{
			// Existing properties are reused as the same array instance, but resetProperties sets
			// every value back to its default, so user settings are not kept. The range, oldRange
			// and changedDependencies arguments are never read.
			if (oldProperties != null)
			{
				resetProperties(range, oldProperties);
				return oldProperties;
			}

			// Each property's id is the constant equal to its array index. For example,
			// properties[4] gets PLANESBYX, which is 4.
			Property[] properties = new Property[10];
			properties[0] = new DoubleProperty(FreeDataShearingDescriptor.XBYY, "shear x by y", 0);
			properties[0].Category = "X Shearing";
			properties[0].Description = "Define the shearing of the x dimension by the y dimension.";

			properties[1] = new DoubleProperty(FreeDataShearingDescriptor.XBYPLANES, "shear x by z", 0);
			properties[1].Category = "X Shearing";
			properties[1].Description = "Define the shearing of the x dimension by the z dimension.";

			properties[2] = new DoubleProperty(FreeDataShearingDescriptor.YBYX, "shear y by x", 0);
			properties[2].Category = "Y Shearing";
			properties[2].Description = "Define the shearing of the y dimension by the x dimension.";

			properties[3] = new DoubleProperty(FreeDataShearingDescriptor.YBYPLANES, "shear y by z", 0);
			properties[3].Category = "Y Shearing";
			properties[3].Description = "Define the shearing of the y dimension by the z dimension.";

			properties[4] = new DoubleProperty(FreeDataShearingDescriptor.PLANESBYX, "shear z by x", 0);
			properties[4].Category = "Z Shearing";
			properties[4].Description = "Define the shearing of the z dimension by the x dimension.";

			properties[5] = new DoubleProperty(FreeDataShearingDescriptor.PLANESBYY, "shear z by y", 0);
			properties[5].Category = "Z Shearing";
			properties[5].Description = "Define the shearing of the z dimension by the y dimension.";

			properties[6] = new EnumProperty<calnera.geometry.transformation.InterpolationMode>(FreeDataShearingDescriptor.INTERPOLATION, "interpolation", calnera.geometry.transformation.InterpolationMode.NearestNeighbour);
			properties[6].Category = "Resampling";
			properties[6].Description = "Define the interpolation mode for the resampling.";

			// The scale factors start at 1, and createTransformation packs all three into
			// Percentage.
			properties[7] = new DoubleProperty(FreeDataShearingDescriptor.SCALEXAXIS, "x-axis", 1);
			properties[7].Category = "Scale";
			properties[7].Description = "Define a factor for scaling the image stack along the novel x-axis.";

			properties[8] = new DoubleProperty(FreeDataShearingDescriptor.SCALEYAXIS, "y-axis", 1);
			properties[8].Category = "Scale";
			properties[8].Description = "Define a factor for scaling the image stack along the novel y-axis.";

			properties[9] = new DoubleProperty(FreeDataShearingDescriptor.SCALEZAXIS, "z-axis", 1);
			properties[9].Category = "Scale";
			properties[9].Description = "Define a factor for scaling the image stack along the novel z-axis.";


			return properties;
		}

		/// <summary>
		/// The casts assume the layout built by createProperties, and the range argument is not
		/// used. The values written match the creation defaults.
		/// </summary>
		public override void resetProperties(DataTransformationRange range, Property[] properties)
		{
			((DoubleProperty)properties[0]).DoubleValue = 0;
			((DoubleProperty)properties[1]).DoubleValue = 0;
			((DoubleProperty)properties[2]).DoubleValue = 0;
			((DoubleProperty)properties[3]).DoubleValue = 0;
			((DoubleProperty)properties[4]).DoubleValue = 0;
			((DoubleProperty)properties[5]).DoubleValue = 0;


			((EnumProperty<calnera.geometry.transformation.InterpolationMode>)properties[6]).EnumValue = calnera.geometry.transformation.InterpolationMode.NearestNeighbour;

			((DoubleProperty)properties[7]).DoubleValue = 1.0;
			((DoubleProperty)properties[8]).DoubleValue = 1.0;
			((DoubleProperty)properties[9]).DoubleValue = 1.0;
		}

		#endregion


		#region Functions
		public override bool hasCustomUI()
		{
			return true;
		}

		/// <summary>
		/// Returns a new control on each call, and hasCustomUI returning true goes together with
		/// this override.
		/// </summary>
		public override Control createConfigurationControl(DataTransformationConfigurationProperties properties)
		{
			return new FreeDataShearingUI(properties);
		}
        #region transformation

        /// <summary>
        /// Creates a transformation which does nothing.
        /// </summary>
        public override DataTransformation createTransformation()
		{
			// All six shear factors remain at the double default of 0.
			return new FreeDataShearing();
		}

		/// <summary>
		/// Creates a transformation based on the given properties
		/// </summary>
		public override DataTransformation createTransformation(Property[] properties)
		{
			// Each value is read by its index constant. The scale factors go to Percentage as an
			// (x, y, z) triplet; for example, scale properties 2, 1 and 0.5 give TripletDouble(2,
			// 1, 0.5).
			FreeDataShearing shear = new FreeDataShearing();
			shear.ShearXY = ((DoubleProperty)properties[FreeDataShearingDescriptor.XBYY]).DoubleValue;
			shear.ShearXZ = ((DoubleProperty)properties[FreeDataShearingDescriptor.XBYPLANES]).DoubleValue;
			shear.ShearYX = ((DoubleProperty)properties[FreeDataShearingDescriptor.YBYX]).DoubleValue;
			shear.ShearYZ = ((DoubleProperty)properties[FreeDataShearingDescriptor.YBYPLANES]).DoubleValue;
			shear.ShearZX = ((DoubleProperty)properties[FreeDataShearingDescriptor.PLANESBYX]).DoubleValue;
			shear.ShearZY = ((DoubleProperty)properties[FreeDataShearingDescriptor.PLANESBYY]).DoubleValue;
			double xPercentage = ((DoubleProperty)properties[FreeDataShearingDescriptor.SCALEXAXIS]).DoubleValue;
			double yPercentage = ((DoubleProperty)properties[FreeDataShearingDescriptor.SCALEYAXIS]).DoubleValue;
			double zPercentage = ((DoubleProperty)properties[FreeDataShearingDescriptor.SCALEZAXIS]).DoubleValue;

			shear.Interpolation = ((EnumProperty<calnera.geometry.transformation.InterpolationMode>)properties[FreeDataShearingDescriptor.INTERPOLATION]).EnumValue;
			shear.Percentage = new TripletDouble(
				xPercentage,
				yPercentage,
				zPercentage);
			return shear;
		}

        #endregion
        #endregion
	}
}

using System;
using calnera.browser;
using calnera.objectstore.math;

namespace calnera.data.transformation.geometry
{
	/// <summary>
	/// Free rotation of the image stack about its centre: angles in degrees about X, Y and Z and
	/// the interpolation of the resampling (see <see cref="FreeDataRotation"/>).
	/// </summary>
	class FreeDataRotationDescriptor : DataTransformationDescriptor
	{
		public const int ROTATIONX = 0;
		public const int ROTATIONY = 1;
		public const int ROTATIONZ = 2;
		public const int INTERPOLATION = 3;

		public FreeDataRotationDescriptor()
		{
			this.Id = "calnera.data.transformation.geometry.FreeDataRotation";
			this.Name = "Free Rotation";
			this.Description = "Rotates the image stack about its center.";
			Category = DataTransformationDescriptor.CATEGORY_GEOMETRY;
		}

		/// <summary>The plane the gallery was opened for; the rotation starts at zero all the same.</summary>
		[Obsolete("The rotation does not follow the plane.")]
		public Plane3D? ProjectionPlane { get; set; }

		public override string GetSuffix()
		{
			return "rotated";
		}

		public override Property[] createProperties(DataTransformationRange range, DataTransformationRange oldRange, Property[] oldProperties, PropertyDependencySet changedDependencies)
		{
			if (oldProperties != null)
			{
				return oldProperties;
			}
			Property[] properties = new Property[4];
			properties[ROTATIONX] = new DoubleProperty(ROTATIONX, "x-axis", 0) { Category = "Rotation", Description = "Define the rotation about the x-axis in degrees." };
			properties[ROTATIONY] = new DoubleProperty(ROTATIONY, "y-axis", 0) { Category = "Rotation", Description = "Define the rotation about the y-axis in degrees." };
			properties[ROTATIONZ] = new DoubleProperty(ROTATIONZ, "z-axis", 0) { Category = "Rotation", Description = "Define the rotation about the z-axis in degrees." };
			properties[INTERPOLATION] = new EnumProperty<calnera.geometry.transformation.InterpolationMode>(INTERPOLATION, "interpolation", calnera.geometry.transformation.InterpolationMode.NearestNeighbour) { Category = "Resampling", Description = "Define the interpolation mode for the resampling." };
			return properties;
		}

		public override void resetProperties(DataTransformationRange range, Property[] properties)
		{
			((DoubleProperty)properties[ROTATIONX]).DoubleValue = 0;
			((DoubleProperty)properties[ROTATIONY]).DoubleValue = 0;
			((DoubleProperty)properties[ROTATIONZ]).DoubleValue = 0;
			((EnumProperty<calnera.geometry.transformation.InterpolationMode>)properties[INTERPOLATION]).EnumValue = calnera.geometry.transformation.InterpolationMode.NearestNeighbour;
		}

		public override DataTransformation createTransformation()
		{
			return new FreeDataRotation();
		}

		public override DataTransformation createTransformation(Property[] properties)
		{
			return new FreeDataRotation
			{
				Rotations = new TripletDouble(((DoubleProperty)properties[ROTATIONX]).DoubleValue, ((DoubleProperty)properties[ROTATIONY]).DoubleValue, ((DoubleProperty)properties[ROTATIONZ]).DoubleValue),
				Interpolation = ((EnumProperty<calnera.geometry.transformation.InterpolationMode>)properties[INTERPOLATION]).EnumValue,
			};
		}
	}
}

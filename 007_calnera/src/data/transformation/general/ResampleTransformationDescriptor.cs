/*
 * Describes one resampling step for an image stack: it sets the step's id, name and help entry,
 * builds four user properties (interpolation mode and a value each for x, y and planes) and turns
 * them into a ResampleTransformation. The constants below are both property ids and array indexes,
 * so createProperties, resetProperties and createTransformation all depend on the same order.
 */
using System.Windows.Forms;
using calnera.browser;
using calnera.data.transformation.control.interaction;
using calnera.geometry.transformation;

namespace calnera.data.transformation.general
{
    class ResampleTransformationDescriptor : DataTransformationDescriptor
    {
        /// <summary>
        /// Each constant must match the element's position in the array built by createProperties,
        /// or the casts in resetProperties and createTransformation fail or read the wrong
        /// property.
        /// </summary>
        public const int INTERPOLATION = 0;
        public const int XAXIS = 1;
        public const int YAXIS = 2;
        public const int PLANES = 3;

        public ResampleTransformationDescriptor()
            : base()
        {
            Id = "calnera.data.transformation.general.ResampleDataTransformation";
            Name = "Resampling";
            Description = "Allows a resampling of the image stack.";
            Category = CATEGORY_GENERAL;
            HelpId = 3005;
        }

        public override string GetSuffix()
        {
            return "resampled";
        }

        /// <summary>
        /// Returns true only for RANGE and the three z-range dependencies; any other change yields
        /// false.
        /// </summary>
        public override bool arePropertiesDependingOn(PropertyDependency dependency) // for which dependency should we create new properties
        {
            switch (dependency)
            {
                case PropertyDependency.RANGE:
                case PropertyDependency.ZRANGE:
                case PropertyDependency.ZRANGEPOS:
                case PropertyDependency.ZRANGENEG:
                    return true;
            }
                return false;
        }

        public override Property[] createProperties(DataTransformationRange range, DataTransformationRange oldRange, Property[] oldProperties, PropertyDependencySet changedDependencies)
        {
            // Existing properties are handed back unchanged, so values already set survive a range
            // change; fresh defaults are built only when none exist.
            if (oldProperties != null)
                return oldProperties;

            Property[] properties =
            {
                new EnumProperty<InterpolationMode>(INTERPOLATION, "interpolation", InterpolationMode.NEAREST_NEIGHBOUR) { Category = "Resampling", Description = "Define the interpolation mode for the resampling." },
                new DoubleProperty(XAXIS, "x-axis", 1) { Category = "Resampling", Description = "Define the percentage of the resolution along the x-axis." },
                new DoubleProperty(YAXIS, "y-axis", 1) { Category = "Resampling", Description = "Define the percentage of the resolution along the y-axis." },
                new DoubleProperty(PLANES, "planes", 1) { Category = "Resampling", Description = "Define the percentage of the resolution along the planes."}
            };

            return properties;
        }

        /// <summary>
        /// Restores the same defaults createProperties uses; keep the two in step when changing
        /// either.
        /// </summary>
        public override void resetProperties(DataTransformationRange range, Property[] properties)
        {
            ((EnumProperty<InterpolationMode>)properties[INTERPOLATION]).EnumValue = InterpolationMode.NEAREST_NEIGHBOUR;
            ((DoubleProperty)properties[XAXIS]).DoubleValue = 1;
            ((DoubleProperty)properties[YAXIS]).DoubleValue = 1;
            ((DoubleProperty)properties[PLANES]).DoubleValue = 1;
        }

        public override bool hasCustomUI()
        {
            return true;
        }

        public override Control createConfigurationControl(DataTransformationConfigurationProperties properties)
        {
            return new ResampleTransformationUI(properties);
        }

        /// <summary>
        /// Reads no properties, so the result keeps whatever defaults ResampleTransformation itself
        /// sets.
        /// </summary>
        public override DataTransformation createTransformation()
        {
            return new ResampleTransformation();
        }

        public override DataTransformation createTransformation(Property[] properties)
        {
            ResampleTransformation rt = new ResampleTransformation();
            rt.Interpolation = ((EnumProperty<InterpolationMode>)properties[INTERPOLATION]).EnumValue;

            double x = ((DoubleProperty)properties[XAXIS]).DoubleValue;
            double y = ((DoubleProperty)properties[YAXIS]).DoubleValue;
            double p = ((DoubleProperty)properties[PLANES]).DoubleValue;

            // Values are packed in x, y, planes order; for example x=0.5, y=2, planes=1 gives
            // TripletDouble(0.5, 2, 1).
            rt.Percentage = new geometry.TripletDouble(x, y, p);

            return rt;
        }
    }
}

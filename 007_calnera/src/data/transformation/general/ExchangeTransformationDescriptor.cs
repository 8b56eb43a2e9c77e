/*
 * Registers the swap transformation under its id and category and keeps its single setting, the
 * exchange mode, in a one-entry property array. The descriptor builds the configuration control
 * and turns the property values into a configured ExchangeTransformation.
 */
using calnera.browser;
using calnera.data.transformation.control.interaction;

namespace calnera.data.transformation.general
{
    internal class ExchangeTransformationDescriptor : DataTransformationDescriptor
    {
        /// <summary>
        /// Index of the mode property in the property array.
        /// </summary>
        public const int PROPERTY_EXCHANGE_MODE = 0;

        public ExchangeTransformationDescriptor()
        {
            Id = "calnera.data.transformation.general.ExchangeTransformation";
            Name = "Swap";
            Description = "Allows a swap of data dimensions.";
            Category = CATEGORY_GENERAL;
            HelpId = 3004;
        }

        public override string GetSuffix()
        {
            return "swapped";
        }

        public override Property[] createProperties(DataTransformationRange range, DataTransformationRange oldRange, Property[] oldProperties, PropertyDependencySet changedDependencies)
        {
            // Existing properties are reused but reset, so the mode goes back to CHANNELSFRAMES
            // each time they are passed in.
            if (oldProperties != null)
            {
                resetProperties(range, oldProperties);
                return oldProperties;
            }

            var properties = new Property[]
            {
                new EnumProperty<ExchangeMode>(PROPERTY_EXCHANGE_MODE, "Swap", ExchangeMode.CHANNELSFRAMES)
            };
            properties[PROPERTY_EXCHANGE_MODE].Category = CATEGORY_GENERAL;
            properties[PROPERTY_EXCHANGE_MODE].Description = "Defines which dimensions of the image to swap.";

            return properties;
        }

        /// <inheritdoc />
        public override void resetProperties(DataTransformationRange range, Property[] properties)
        {
            ((EnumProperty<ExchangeMode>)properties[PROPERTY_EXCHANGE_MODE]).EnumValue = ExchangeMode.CHANNELSFRAMES;
        }

        /// <inheritdoc />
        public override bool hasCustomUI()
        {
            return true;
        }

        public override System.Windows.Forms.Control createConfigurationControl(DataTransformationConfigurationProperties properties)
        {
            return new ExchangeTransformationUI(properties);
        }

        public override DataTransformation createTransformation()
        {
            return new ExchangeTransformation();
        }

        /// <summary>
        /// The mode property is cast to its enum type and copied into the new transformation; the
        /// parameterless overload keeps the constructor default of FRAMESPLANES.
        /// </summary>
        public override DataTransformation createTransformation(Property[] properties)
        {
            return new ExchangeTransformation()
            {
                ExchangeMode = ((EnumProperty<ExchangeMode>)properties[PROPERTY_EXCHANGE_MODE]).EnumValue
            };
        }
    }
}

using System.Collections.Generic;
using System.Globalization;

using calnera.ImageAbstraction;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Model to keep the layout information for a single property.
    /// </summary>
    public class LayoutInformation : Dictionary<string, string>
    {
        /// <summary>
        /// Parsed with the invariant culture and NumberStyles.Any, matching SetAsDouble, so stored
        /// layout reads the same on any machine culture.
        /// </summary>
        public bool GetAsDouble(string key, out double value)
        {
            if (!TryGetValue(key, out var serializedValue))
            {
                // A missing key returns NaN instead of 0, so callers can tell the default apart
                // from a stored zero.
                value = double.NaN;
                return false;
            }

            return double.TryParse(serializedValue, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
        }

        public bool GetAsInteger(string key, out int value)
        {
            if (!TryGetValue(key, out var serializedValue))
            {
                value = 0;
                return false;
            }

            // Unlike the double accessors, integers are parsed and written with the current
            // culture.
            return int.TryParse(serializedValue, out value);
        }

        public bool GetAsBoolean(string key, out bool value)
        {
            if (!TryGetValue(key, out var serializedValue))
            {
                value = false;
                return false;
            }

            return bool.TryParse(serializedValue, out value);
        }

        public bool GetAsPixelType(string key, out PixelType value)
        {
            if (!TryGetValue(key, out var serializedValue))
            {
                value = default;
                return false;
            }

            // Accepts enum member names as well as numeric strings, since Enum.TryParse allows
            // both.
            return System.Enum.TryParse(serializedValue, out value);
        }

        public void SetAsDouble(string key, double value)
        {
            // Invariant formatting, so 0.5 is stored as "0.5" even under a comma-decimal culture.
            this[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        public void SetAsInteger(string key, int value)
        {
            this[key] = value.ToString();
        }

        public void SetAsBoolean(string key, bool value)
        {
            // Stored as "True" or "False", which bool.TryParse reads back.
            this[key] = value.ToString();
        }

        public void SetAsPixelType(string key, PixelType value)
        {
            this[key] = value.ToString();
        }
    }

    /// <summary>
    /// Container holding the layout information of all properties.
    /// </summary>
    public class PropertyViewLayoutContainer : IPropertyViewLayoutContainer
    {
        /// <summary>
        /// Raised when the layout information of a property has been set.
        /// </summary>
        public event System.EventHandler ContainerChanged;

        /// <summary>
        /// Gets or sets the layout information by property id.
        /// </summary>
        public Dictionary<string, LayoutInformation> PropertyViewLayoutInformation { get; set; }

        /// <summary>
        /// Gets the layout information of a property.
        /// </summary>
        /// <param name="propertyId">The id of the property.</param>
        /// <returns>The layout information, or null if there is none.</returns>
        public LayoutInformation GetLayoutInformation(string propertyId)
        {
            // The dictionary is null until the owning view model loads layout, for example when
            // the operation has no pipeline.
            if (PropertyViewLayoutInformation == null)
            {
                return null;
            }

            if (!PropertyViewLayoutInformation.TryGetValue(propertyId, out var information))
            {
                return null;
            }

            return information;
        }

        /// <summary>
        /// Sets the layout information of a property.
        /// </summary>
        /// <param name="propertyId">The id of the property.</param>
        /// <param name="information">The layout information.</param>
        public void SetLayoutInformation(string propertyId, LayoutInformation information)
        {
            // Writes before the dictionary is set are dropped and raise no ContainerChanged event.
            if (PropertyViewLayoutInformation == null)
            {
                return;
            }

            PropertyViewLayoutInformation[propertyId] = information;
            // Raised after every set, even if the same information is stored again; the view model
            // saves the whole dictionary in response.
            ContainerChanged?.Invoke(this, System.EventArgs.Empty);
        }
    }
}

using System;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Contains information about the environment.
    /// </summary>
    public class InformationEnvironmentMetadata : MetadataStore
    {
        /// <summary>
        /// Gets or sets the Temperature [deg C].
        /// </summary>
        public double Temperature
        {
            get
            {
                // An unset value reads as NaN, so callers must test with double.IsNaN rather than
                // compare with zero.
                return this.GetValue("Temperature", double.NaN);
            }

            set
            {
                // Values are kept in the base store under these keys, so renaming a key changes
                // the stored XML.
                this.SetValue("Temperature", value);
            }
        }

        /// <summary>
        /// Gets or sets the Air pressure [kPa].
        /// </summary>
        public double AirPressure
        {
           get
            {
                return this.GetValue("AirPressure", double.NaN);
            }

            set
            {
                this.SetValue("AirPressure", value);
            }
        }

        /// <summary>
        /// Gets or sets the Humidity [%].
        /// </summary>
        public double Humidity
        {
            get
            {
                return this.GetValue("Humidity", double.NaN);
            }

            set
            {
                this.SetValue("Humidity", value);
            }
        }

        /// <summary>
        /// Gets or sets the CO₂ [%].
        /// </summary>
        public double CO2Percent
        {
            get
            {
                return this.GetValue("CO2Percent", double.NaN);
            }

            set
            {
                this.SetValue("CO2Percent", value);
            }
        }

        /// <summary>
        /// Creates a deep copy of this instance with the same content.
        /// </summary>
        /// <returns>A deep copy of the current <see cref="InformationEnvironmentMetadata"/> instance.</returns>
        public InformationEnvironmentMetadata Clone()
        {
            InformationEnvironmentMetadata copy = new InformationEnvironmentMetadata();
            // All values sit in the base store, so the base copy covers every property of this
            // type.
            this.AddClonedItems(copy);
            return copy;
        }

        /// <summary>
        /// Gets the schema path i.e. the node path to this instance.
        /// </summary>
        /// <returns>An array of node names.</returns>
        protected override string[] GetSchemaPath()
        {
            // Names the node under which this store is placed in the schema.
            return new string[] { "Environment" };
        }
    }
}

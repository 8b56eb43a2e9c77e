namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    ///     This specialized <see cref="MetadataStore" /> holds metadata about the fitting parameters and calibration file (when used by clients).
    /// </summary>
    public class DynamicsProfilerCalibrationMetadata : DynamicsProfilerMetadata
    {
        /// <summary>
        ///     Gets or sets the calibration file.
        /// </summary>
        /// <value>The calibration file.</value>
        public string CalibrationFile
        {
            // Returns null when the value is absent rather than an empty string, so callers can
            // tell "not set" from "set to empty".
            get => GetStringValueOrNull("CalibrationFile");
            set => SetValue("CalibrationFile", value);
        }

        /// <summary>
        ///     Gets the string value with the specified name.
        /// </summary>
        /// <param name="name">The name of the XML element or XML attribute.</param>
        /// <returns>System.String.</returns>
        private string GetStringValueOrNull(string name)
        {
            // Checks presence first so that a missing value yields null rather than whatever
            // GetValue would return for it.
            if (!HasValue(name))
            {
                return null;
            }
            return GetValue(name, (string)null);
        }
    }
}

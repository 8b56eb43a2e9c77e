namespace calnera.analysis.preview
{
    /// <summary>
    /// Layer description fields are public and mutable; AdditionalInformation carries an
    /// operation-specific object such as ThresholdInformation.
    /// </summary>
    public class PreviewLayerDescription
    {
        public string Id;

        public string Name;

        public string Description;

        public PreviewLayerType Type;

        public object AdditionalInformation;

        public PreviewLayerDescription()
        {
        }

        public PreviewLayerDescription(string id, string name, string description, PreviewLayerType type)
        {
            Id = id;
            Name = name;
            Description = description;
            Type = type;
        }

        /// <summary>
        /// Modifies an array of layer descriptions by changing the type of the last layer to Segmentation.
        /// This is commonly needed when preview operations produce labeled object segments,
        /// where the final layer should be treated as a segmentation.
        /// </summary>
        /// <param name="descriptions">The array of preview layer descriptions to modify</param>
        /// <returns>The array with the last layer type changed to Segmentation</returns>
        public static PreviewLayerDescription[] ChangeLastLayerToSegmentation(PreviewLayerDescription[] descriptions)
        {
            // Last throws InvalidOperationException on an empty array, and a null array fails as
            // well.
            var lastLayerDescr = descriptions.Last();
            // The input array is copied, and the last entry is replaced by a new object, so
            // neither the caller's array nor its descriptions are changed.
            var picNumLayerArray = descriptions.ToArray();
            picNumLayerArray[picNumLayerArray.Length - 1] = new PreviewLayerDescription(
                lastLayerDescr.Id,
                lastLayerDescr.Name,
                lastLayerDescr.Description,
                PreviewLayerType.Segments) { AdditionalInformation = lastLayerDescr.AdditionalInformation };
            return picNumLayerArray;
        }
    }
}

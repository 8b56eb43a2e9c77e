namespace DeepLearningTrainer.scripting
{
    /// <summary>
    /// This struct encapsulates DL training information.
    /// </summary>
    public struct PyTrainingInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PyTrainingInfo"/> struct.
        /// </summary>
        /// <param name="name">The training name.</param>
        /// <param name="metadataId">The unique metadata id of the training.</param>
        public PyTrainingInfo(string name, long metadataId)
        {
            // Both values are passed back unchanged to LoadDLTraining, so MetadataId must stay as
            // loaded.
            this.Name = name;
            this.MetadataId = metadataId;
        }

        /// <summary>
        /// Gets or sets the unique metadata id.
        /// </summary>
        public long MetadataId { get; set; }

        /// <summary>
        /// Gets or sets the training name.
        /// </summary>
        public string Name { get; set; }
    }
}

using System;

namespace ContainerApps.AiModels.Execution.InstanceSegmentation.API.V100
{
    /// <summary>
    /// Payload for executing instance segmentation on the instance segmentation container service.
    /// </summary>
    public class InstanceSegmentationPayload
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstanceSegmentationPayload"/> class.
        /// </summary>
        /// <param name="inputs">Inpuit files.</param>
        /// <param name="outputs">Output files.</param>
        public InstanceSegmentationPayload(string[] inputs, string[] outputs)
        {
            // Both arrays are required; the runner fills them with container-mapped paths, one per
            // input or output.
            Inputs = inputs ?? throw new ArgumentNullException(nameof(inputs));
            // Inputs and outputs are not checked for equal length.
            Outputs = outputs ?? throw new ArgumentNullException(nameof(outputs));
        }

        /// <summary>
        /// Gets or sets the input image file.
        /// </summary>
        public string[] Inputs { get; set; }

        /// <summary>
        /// Gets or sets the output prediction data.
        /// </summary>
        public string[] Outputs { get; set; }
    }
}

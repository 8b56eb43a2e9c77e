using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ContainerApps.AiModels.Execution.InstanceSegmentation.API.V110
{
    /// <summary>
    /// Payload for executing instance segmentation on the instance segmentation container service.
    /// </summary>
    public class InstanceSegmentationPayload
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstanceSegmentationPayload"/> class.
        /// </summary>
        /// <param name="inputPath">Inpuit path.</param>
        /// <param name="outputPath">Output path.</param>
        /// <param name="roi">Region of interest defined by 4 variables left, top, width and height.</param>
        /// <param name="plane">Plane dictionary containing plane definition for each dimension found in the document. Plane definition is list of pair [start, end].</param>
        /// <param name="scene">Scene index.</param>
        public InstanceSegmentationPayload(string inputPath, string outputPath, List<int> roi, IDictionary<string, List<int>> plane, int? scene)
        {
            InputPath = inputPath ?? throw new ArgumentNullException(nameof(inputPath));
            OutputPath = outputPath ?? throw new ArgumentNullException(nameof(outputPath));
            // Expected as four values in the order left, top, width, height; the count is not
            // checked here.
            ROI = roi;
            // Each key is a dimension name and each list is a [start, end] pair, for example "Z"
            // -> [0, 4].
            Plane = plane;
            // Null means no scene is chosen; the value is serialized under "scene".
            Scene = scene;
        }
        /// <summary>
        /// Gets or sets the input image path.
        /// </summary>
        [JsonPropertyName("imagePath")]
        public string InputPath { get; set; }

        /// <summary>
        /// Gets or sets the output prediction path.
        /// </summary>
        [JsonPropertyName("predictionPath")]
        public string OutputPath { get; set; }

        /// <summary>
        /// Gets or sets the plane dictionary containing plane definition
        /// for each dimension found in the document.
        /// Plane definition is list of pair [start, end].
        /// </summary>
        [JsonPropertyName("plane")]
        public IDictionary<string, List<int>> Plane { get; set; }

        /// <summary>
        /// Gets or sets the region of interest defined by 4 variables
        /// left, top, width and height.
        /// </summary>
        [JsonPropertyName("roi")]
        public List<int> ROI { get; set; }

        /// <summary>
        /// Gets or sets the scene index.
        /// </summary>
        [JsonPropertyName("scene")]
        public int? Scene { get; set; }
    }
}

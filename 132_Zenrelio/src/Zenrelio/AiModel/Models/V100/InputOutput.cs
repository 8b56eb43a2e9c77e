using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Zenrelio.AiModel.Models.V100
{
    /// <summary>
    /// Describes a single input or output of an ApiInfo.
    /// </summary>
    public class InputOutput
    {
        /// <summary>
        ///     Mutable. An identifier for this input/output, used to map to files.
        /// </summary>
        [Required]
        [DisplayName("Input/Output Label. Mutable")]
        [Description("An identifier for this input/output, used to map to files.")]
        public string Label { get; set; }

        /// <summary>
        ///     Mutable. A property bag with more specific information about the input/output, e.g. file format, pixel type,
        ///     channel structure.
        /// </summary>
        [Required]
        [DisplayName("Input/Output Specification")]
        [Description(
            "A property bag with more specific information about the input/output, e.g. file format, pixel type, channel structure. Mutable")]
        public IDictionary<string, string> Specification { get; set; }
    }
}

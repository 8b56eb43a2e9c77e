/*
 * Reads and writes the colors of an operation's objects through the tags of its output ports. The
 * primary color is that of the first tag on the first port. When there is no port or no tag,
 * GetPrimaryColor returns black and SetPrimaryColor does nothing.
 */
using System.Drawing;
using System.Linq;

namespace calnera.analysis.core
{
    public static class ObjectSourceOperationExtensions
    {
        public static Color GetPrimaryColor(this Operation operation) 
        {
            if (operation?.OutputPorts == null || operation.OutputPorts.Count == 0)
            {
                return Color.Black;
            }
            if (operation.OutputPorts[0].ObjectTags == null || operation.OutputPorts[0].ObjectTags.Length == 0)
            {             
                return Color.Black;
            }
            return operation.OutputPorts[0].ObjectTags[0].CustomColor;     
        }

        public static void SetPrimaryColor(this Operation operation, ColorMode colorMode, Color color)
        {
            if (operation?.OutputPorts == null || operation.OutputPorts.Count == 0)
            {
                return;
            }
            if (operation.OutputPorts[0].ObjectTags == null || operation.OutputPorts[0].ObjectTags.Length == 0)
            {
                return;
            }
            var objectTag = operation.OutputPorts[0].ObjectTags[0];
            objectTag.ColorMode = colorMode;
            objectTag.CustomColor = color;            
        }

        public static ColorSettings[] GetColorSettings(this Operation operation)
        {
            if (operation?.OutputPorts == null || operation.OutputPorts.Count == 0)
            {
                // Without ports a single ORIGINAL/black entry is returned, so such callers still
                // get one element.
                return new[] { new ColorSettings {
                        ColorMode = ColorMode.ORIGINAL,
                            Color = Color.Black } };
            }

            // One entry per object output of every port, in port order; ports with no object
            // outputs add nothing.
            return operation.OutputPorts.SelectMany(port => port.GetObjectOutputs(true)).Select(output => new ColorSettings
            {
                ColorMode = output.ColorMode,
                Color = output.CustomColor
            })
            .ToArray();
        }
    }
}

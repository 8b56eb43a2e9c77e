/*
 * One mapping from an input region to an output location, with its operators, a channel-settings
 * mode and an optional transform.
 */
using System.Collections.Generic;

namespace calnera.browser.importexport
{
    public class PixelMapping : DefinitionElement
    {
        /// <summary>
        /// Transform is compared with these values element by element to decide whether it changes
        /// anything.
        /// </summary>
        private static readonly double[] IdentityTransform = { 1, 0, 0, 1, 0, 0 };

        public PixelMapping(ImportExportDefinition definition) :
            base(definition)
        {
            Input = new InputPixelRegion(definition);
            Output = new OutputPixelLocation(definition);
            Operators = new List<IOperator>();
            ApplyChannelSettings = ApplyChannelSettingsMode.None;
        }

        public InputPixelRegion Input { get; set; }
        public OutputPixelLocation Output { get; set; }

        public PixelMappingGroup Parent { get; set; }
        public List<IOperator> Operators { get; set; }
        public ApplyChannelSettingsMode ApplyChannelSettings { get; set; }
        public double[] Transform { get; set; }

        public bool TransformRequired
        {
            get
            {
                // Null, or any length other than six, counts as no transform. The comparison is
                // exact: {1,0,0,1,5,0} differs at index 4 and returns true, while a copy of these
                // identity values returns false.
                if (Transform == null || Transform.Length != 6)
                    return false;

                for (int i = 0; i < 6; i++)
                {
                    if (Transform[i] != IdentityTransform[i])
                        return true;
                }

                return false;
            }
        }
    }
}

/*
 * Holds a group's pixel mappings and operators and orders the mappings for processing. SortByInput
 * orders by source resource, image identifier, T and Z; SortByOutputLocation orders by target
 * scope, T and Z with a stable sort. AutoDetectBlending reuses that output order to look for
 * overlapping target rectangles within one scope/T/Z plane, and puts the caller's order back only
 * when none overlap.
 */
using System.Collections.Generic;
using System.Drawing;

namespace calnera.browser.importexport
{
    public class PixelMappingGroup : DefinitionElement
    {
        public PixelMappingGroup(ImportExportDefinition definition)
            : base(definition)
        {
            Mappings = new List<PixelMapping>();
            Operators = new List<IOperator>();
        }

        public List<PixelMapping> Mappings { get; set; }
        public List<IOperator> Operators { get; set; }

        public void SortByInput()
        {
            // List.Sort is not stable, so mappings equal on all four keys may end up in any order.
            Mappings.Sort(CompareMappingByInput);
        }

        public void SortByOutputLocation()
        {
            // Uses the insertion sort below so mappings with equal keys keep their current
            // relative order.
            StableSort(Mappings, CompareMappingByOutputLocation);
        }

        /// <summary>
        /// Sorts the mappings by output location to determine if there exist mappings that intersect. The original order is restored if none do.
        /// </summary>
        /// <returns>'true' if at least one pair of output regions intersects, 'false' if it is guaranteed that all output regions are mutually disjunct.</returns>
        public bool AutoDetectBlending()
        {
            // Copy of the caller's order; only the false path assigns it back, so a true return
            // leaves Mappings in output-location order.
            List<PixelMapping> inputMappings = new List<PixelMapping>(Mappings);
            SortByOutputLocation();

            // Starting at 0 sends a first mapping in scope 0, T 0, Z 0 to the else branch, where
            // the empty list finds no overlap and the rectangle is added.
            int lastScope = 0, lastT = 0, lastZ = 0;
            var rectangleList = new List<Rectangle>();
            foreach (PixelMapping pixelMapping in Mappings)
            {
                // A mapping that needs a transform counts as blending without any rectangle check.
                if (pixelMapping.TransformRequired)
                {
                    return true;
                }

                // The target rectangle takes its size from the input region: a 100×100 input at
                // output (50, 0) covers x 50 through 149.
                Rectangle outputRectangle = new Rectangle(pixelMapping.Output.X, pixelMapping.Output.Y, pixelMapping.Input.Width, pixelMapping.Input.Height);

                // Sorting makes each scope/T/Z plane a contiguous run, so clearing the list on a
                // key change limits comparisons to one plane.
                if (pixelMapping.Output.Scope != lastScope || pixelMapping.Output.T != lastT || pixelMapping.Output.Z != lastZ)
                {
                    rectangleList.Clear();
                    rectangleList.Add(outputRectangle);
                    lastScope = pixelMapping.Output.Scope;
                    lastT = pixelMapping.Output.T;
                    lastZ = pixelMapping.Output.Z;
                }
                else
                {
                    foreach (Rectangle rectangle in rectangleList)
                    {
                        // IntersectsWith needs a shared area: two 100-wide rectangles at x 0 and x
                        // 100 only touch and do not count.
                        if (outputRectangle.IntersectsWith(rectangle))
                            return true;
                    }
                    rectangleList.Add(outputRectangle);
                }
            }

            Mappings = inputMappings;
            return false;
        }

        private static int CompareMappingByInput(PixelMapping a, PixelMapping b)
        {
            var order = string.Compare(a.Input.ImageLocator.ResourcePath, b.Input.ImageLocator.ResourcePath);
            if (order == 0)
            {
                order = string.Compare(a.Input.ImageLocator.Identifier, b.Input.ImageLocator.Identifier);
            }
            if (order == 0)
            {
                order = a.Input.T.CompareTo(b.Input.T);
            }
            if (order == 0)
            {
                order = a.Input.Z.CompareTo(b.Input.Z);
            }
            return order;
        }

        private static int CompareMappingByOutputLocation(PixelMapping a, PixelMapping b)
        {
            var order = a.Output.Scope.CompareTo(b.Output.Scope);
            if (order == 0)
            {
                order = a.Output.T.CompareTo(b.Output.T);
            }
            if (order == 0)
            {
                order = a.Output.Z.CompareTo(b.Output.Z);
            }
            if (order == 0)
            {
                order = string.Compare(a.Input.ImageLocator.ResourcePath, b.Input.ImageLocator.ResourcePath);
            }
            if (order == 0)
            {
                order = string.Compare(a.Input.ImageLocator.Identifier, b.Input.ImageLocator.Identifier);
            }
            return order;
        }

        private static void StableSort(List<PixelMapping> mappings, System.Comparison<PixelMapping> comparison)
        {
            int count = mappings.Count;
            for (int j = 1; j < count; j++)
            {
                PixelMapping key = mappings[j];

                int i = j - 1;
                // Strict > stops at equal keys, which keeps the sort stable; cost grows
                // quadratically with the mapping count.
                for (; i >= 0 && comparison(mappings[i], key) > 0; i--)
                {
                    mappings[i + 1] = mappings[i];
                }
                mappings[i + 1] = key;
            }
        }
    }
}

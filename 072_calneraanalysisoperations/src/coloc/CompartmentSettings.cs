/*
 * Holds per-node compartment settings, and converts a compartment node tree to and from a flat
 * form made of parallel level and settings arrays. ExtractSettings walks the tree depth-first and
 * records each node's level, starting at 1, with its settings. ExtractCompartmentHierarchy
 * rebuilds a tree from the input port's object tags in the same order, reading the stored levels
 * and settings by index. A Count extension gives the number of enabled mode flags.
 */
using System;
using System.Collections.Generic;

using calnera.analysis.core;
using calnera.objectstore.featureprovider.coloc;

namespace calnera.analysisoperations.coloc
{
    public static class CompartmentModeExtensions
    {
        /// <summary>
        /// Counts the enabled flags among Inside, Intersecting and Close; for example, Inside |
        /// Close gives 2.
        /// </summary>
        public static int Count(this CompartmentMode mode)
        {
            int count = 0;

            if (mode.HasFlag(CompartmentMode.Inside))
                count++;

            if (mode.HasFlag(CompartmentMode.Intersecting))
                count++;

            if (mode.HasFlag(CompartmentMode.Close))
                count++;

            return count;
        }
    }

    public class CompartmentNodeSettings
    {
        public CompartmentNodeSettings()
        {
            // New settings enable Inside and Intersecting but not Close.
            Modes = CompartmentMode.Inside | CompartmentMode.Intersecting;
        }

        public CompartmentMode Modes { get; set; }
        public double Overlap { get; set; }
        public double MaximumDistance { get; set; }
        public bool ProvideAsOutput { get; set; }
        public bool ProvideAsFilteredOutputForParent = false;
        public string OutputName { get; set; }
        public string FilteredOutputForParentName = null;
        public bool ProvideOverlapAsFeature { get; set; }
        public bool ProvideDistanceAsFeature { get; set; }
        public bool ProvideModeTags { get; set; }
    }

    [System.Reflection.Obfuscation]
    class CompartmentSettings
    {
        public CompartmentSettings()
        {
            NodeLevels = new int[] { };
            NodeSettings = new CompartmentNodeSettings[] { };
        }

        public int[] NodeLevels { get; set; }
        public CompartmentNodeSettings[] NodeSettings { get; set; }

        /// <summary>
        /// Records levels in depth-first pre-order, so index i in both arrays belongs to the same
        /// node; a null root gives two empty arrays.
        /// </summary>
        internal static CompartmentSettings ExtractSettings(CompartmentNode rootNode)
        {
            var levels = new List<int>();
            var settings = new List<CompartmentNodeSettings>();

            void RecursiveExtractLevels(CompartmentNode node, int level)
            {
                levels.Add(level);
                settings.Add(node.Settings);

                if (node.Children != null)
                {
                    foreach (var child in node.Children)
                    {
                        RecursiveExtractLevels(child, level + 1);
                    }
                }
            }

            if (rootNode != null)
                RecursiveExtractLevels(rootNode, 1);

            return new CompartmentSettings
            {
                NodeLevels = levels.ToArray(),
                NodeSettings = settings.ToArray()
            };
        }

        /// <summary>
        /// Rebuilds the tree from the port's object tags, using the stored levels. For example,
        /// levels [1,2,3,2] make A the root, B a child of A and C a child of B; for D the walk
        /// climbs from C to B and then to A, so D becomes a second child of A. Without valid
        /// levels, the first tag becomes the root and all other tags become its children.
        /// </summary>
        internal CompartmentNode ExtractCompartmentHierarchy(InputPort inputPort)
        {
            CompartmentNode root = null;

            if (inputPort.ObjectTags == null || inputPort.ObjectTags.Length == 0)
                return root;

            var levels = ValidityCheck(NodeLevels) ? NodeLevels : new int[] { };
            var settings = NodeSettings ?? new CompartmentNodeSettings[] { };

            CompartmentNode parent = null;
            int parentLevel = 0;

            for (int index = 0; index < inputPort.ObjectTags.Length; index++)
            {
                var node = new CompartmentNode() { Input = inputPort.ObjectTags[index] };
                int childLevel = levels != null && index < levels.Length ? levels[index] : index == 0 ? 1 : 2;

                // go from the current parent up to the wanted parent
                while (childLevel <= parentLevel && parent != null)
                {
                    parent = parent.Parent;
                    parentLevel--;
                }

                if (parent == null)
                {
                    // A second node at root level would leave two roots, so it is rejected.
                    if (root != null)
                        throw new Exception("Invalid compartment hierarchy detected");

                    root = node;
                }
                else
                {
                    parent.Add(node);
                }

                if (index < settings.Length)
                {
                    // The stored settings instance is assigned directly, so the node and this
                    // object share it; nodes beyond the stored array get settings built from the
                    // input port.
                    node.Settings = settings[index];
                }
                else
                {
                    node.InitializeSettings(inputPort);
                }

                parent = node;
                parentLevel = childLevel;
            }

            return root;
        }

        /// <summary>
        /// Accepts levels that start at 1, contain no negative value and never rise more than 2
        /// above the previous level; null or empty arrays fail the check.
        /// </summary>
        private static bool ValidityCheck(int[] nodeLevels)
        {
            if (nodeLevels == null || nodeLevels.Length == 0 || nodeLevels[0] != 1)
                return false;

            int prev = 1;
            foreach (var level in nodeLevels)
            {
                if (level < 0)
                    return false;

                if (level > prev + 2)
                    return false;

                prev = level;
            }

            return true;
        }
    }

}

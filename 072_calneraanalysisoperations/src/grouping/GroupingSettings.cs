/*
 * Holds the four grouping switches: split groups per input, per time point and per Z, and keep
 * groups that have no members.
 */
using System.Reflection;

namespace calnera.analysisoperations.grouping
{
    [Obfuscation(Exclude = true)]
    public class GroupingSettings
    {
        public bool CreateAGroupPerInput { get; set; }
        public bool CreateEmptyGroups { get; set; }
        public bool CreateAGroupPerTimePoint { get; set; }
        public bool CreateAGroupPerZ { get; set; }

        /// <summary>
        /// Returns settings with every switch off.
        /// </summary>
        public static GroupingSettings CreateDefault()
        {
            return new GroupingSettings()
            {
                CreateAGroupPerInput = false,
                CreateEmptyGroups = false,
                CreateAGroupPerTimePoint = false,
                CreateAGroupPerZ = false
            };
        }
    }
}

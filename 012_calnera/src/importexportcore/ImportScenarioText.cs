/*
 * Builds scenario display text. GetImageNameEx picks a noun from the problem's onePlane and
 * oneFrame flags. AdjustScenarioEx inserts that noun into a title format and, lowercased, into a
 * description format on the given scenario. The non-Ex methods pass plural true.
 */
using System;
using importexportcore.util;

namespace importexportcore
{
    public static class ImportScenarioText
    {
        public static string GetImageName(ImportProblem problem)
        {
            return GetImageNameEx(problem, true);
        }

        /// <summary>Helper. Returns the name of a single image or a collection of 2D, 3D or 4D images.</summary>
        public static string GetImageNameEx(ImportProblem problem, bool plural)
        {
            // One plane and one frame gives Image(s), several planes give Z-stack(s), several
            // frames give Time-series in both forms, and several of both give Image(s) (4D).
            if (problem.onePlane && problem.oneFrame)
            {
                if (!plural) return string.Format("Image");
                return string.Format("Images");
            }
            if (!problem.onePlane && problem.oneFrame)
            {
                if (!plural) return string.Format("Z-stack");
                return string.Format("Z-stacks");
            }
            if (problem.onePlane && !problem.oneFrame)
            {
                if (!plural) return string.Format("Time-series");
                return string.Format("Time-series");
            }
            if (!problem.onePlane && !problem.oneFrame)
            {
                if (!plural) return string.Format("Image (4D)");
                return string.Format("Images (4D)");
            }
            if (!plural) return string.Format("Image");
            return string.Format("Images");
        }

        public static void AdjustScenario(ImportScenario scenario,
            ImportProblem problem, string titleFormat, string messageFormat)
        {
            AdjustScenarioEx(scenario, problem, titleFormat, messageFormat, true);
        }

        public static void AdjustScenarioEx(ImportScenario scenario,
            ImportProblem problem, string titleFormat, string messageFormat,
            bool plural)
        {
            // Example: several planes, one frame, plural, and "{0} as planes" give the title
            // "Z-stacks as planes" and a description starting "All z-stacks". A format without {0}
            // passes through unchanged.
            string imageName = GetImageNameEx(problem, plural);
            scenario.Name = string.Format(titleFormat, imageName);
            scenario.Description = string.Format(messageFormat, imageName.ToLower());
        }
    }
}

/*
 * Builds names that no existing name uses by appending a counter, and builds copy names that reuse
 * a single " copy" suffix with that counter.
 */
using System.Collections.Generic;
using calnera.analysis.classifier;
using static calnera.BrowserUI;
using calnera.browser.MachineLearningPalette.model.saveInMetaData;
using calnera.objectstore;
using calnera.objectstore.customData;
using calnera.objectstore.features;
using Units;
// using ObjectFeature = calnera.objectstore.features.Feature; // an alias nothing uses; no such type

namespace calnera.browser.MachineLearningPalette.model
{
    static class TrainingNaming
    {
        private const string DefaultName = "Voxel Training";
        public static string CreateUniqueName(ICollection<string> existingNames)
        {
            return CreateUniqueName(DefaultName, x => existingNames.Contains(x));
        }
        public static string CreateUniqueName(string name, System.Func<string, bool> exists)
        {
            if (string.IsNullOrEmpty(name))
                name = DefaultName;

            string formattedName = name;
            int index = 1;
            while (exists(formattedName))
            {
                // The counter starts at 2, so if "Voxel Training" and "Voxel Training 2" are in
                // use the result is "Voxel Training 3"; a free name is returned unchanged.
                formattedName = string.Format("{0} {1}", name, ++index);
            }
            return formattedName;
        }
        public static string CreateUniqueCopy(string name, ICollection<string> existingNames)
        {
            return CreateUniqueCopy(name, x => existingNames.Contains(x));
        }
        public static string CreateUniqueCopy(string name, System.Func<string, bool> exists)
        {
            // Strips a trailing " copy" or " copy N", so "Seg copy 2" becomes "Seg" and then "Seg
            // copy", or "Seg copy 2" if that is taken.
            var match = System.Text.RegularExpressions.Regex.Match(name, @"(.*) copy(?: \d+)?$");

            if (match.Success)
                name = match.Groups[1].Value;

            return CreateUniqueName(name + " copy", exists);
        }
    }
}

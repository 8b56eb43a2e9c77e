/*
 * Builds names that do not collide with existing ones for trainings, training classes and copies.
 * It appends or increments a numeric suffix until the existence check fails. Training names are
 * checked against those stored with the document, and class and copy names against a given
 * collection or predicate.
 */
using calnera.browser;
// using calnera.commands.api;
// using calnera.commands.implementations.Segmentation;
// using calnera.objectstore.DL;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DeepLearningTrainer
{
    internal static class TrainingNaming
    {
        private const string DefaultTrainingName = "DL Training";
        private const string BaseClassName = "Class";
        private const string FirstClassName = "Class 1";

        public static string CreateUniqueTrainingName(Document document, string originalName = null)
        {
            if (string.IsNullOrEmpty(originalName))
            {
                originalName = DefaultTrainingName;
            }
            try
            {
                // Loads the names of trainings already stored in the document.
                var names = DLTrainerMetadata.LoadTrainingNames(document).Select(x => x.Name).ToList();
                return CreateUniqueName(originalName, names, false);
            }
            catch (Exception e)
            {
                // Any failure while loading stored names is logged, and the default name is
                // returned without a uniqueness check.
                LogManager.GetLogger(typeof(TrainingNaming)).ErrorFormat("CreateTrainingUniqueName failed", e);
                return DefaultTrainingName;
            }
        }

        public static string CreateUniqueClassName(ICollection<string> existingNames, string originalName = null)
        {
            if (string.IsNullOrEmpty(originalName))
            {
                // Without a given name, class names are always numbered, starting at "Class 1".
                return CreateUniqueName(BaseClassName, existingNames, true);
            }
            return CreateUniqueName(originalName, existingNames, false);
        }

        public static string CreateUniqueName(string name, ICollection<string> existingNames, bool forceSuffix)
        {
            return CreateUniqueName(name, x => existingNames.Contains(x), forceSuffix);
        }

        public static string CreateUniqueName(string baseName, Func<string, bool> exists, bool forceSuffix)
        {
            if (string.IsNullOrEmpty(baseName))
            {
                baseName = "New item";
            }
            var i = 1;

            // With forceSuffix the first candidate is "name 1", otherwise the bare name; on
            // collision 2, 3 and so on are tried. With only "Class 1" taken, the forced form gives
            // "Class 2" and the unforced form gives "Class".
            var result = (forceSuffix ? $"{baseName} {i}" : baseName);
            while (exists(result))
            {
                result = $"{baseName} {++i}";
            }
            return result;
        }

        public static string CreateUniqueCopy(string name, ICollection<string> existingNames)
        {
            return CreateUniqueCopy(name, x => existingNames.Contains(x));
        }

        public static string CreateUniqueCopy(string name, Func<string, bool> exists)
        {
            // Strips a trailing " copy" or " copy N" so copies of copies do not stack: for "Run
            // copy 2" the base becomes "Run", then "Run copy", "Run copy 2" and so on are tried.
            var match = Regex.Match(name, @"(.*) copy(?: \d+)?$");
            if (match.Success)
            {
                name = match.Groups[1].Value;
            }
            return CreateUniqueName(name + " copy", exists, false);
        }
    }
}

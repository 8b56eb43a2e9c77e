using System.Text;

namespace AITrainings
{
    /// <summary>
    /// Ensures that provided names only contain valid characters.
    /// </summary>
    internal class NameValidation
    {
        /// <summary>
        /// Ensures that the provided file name only contains valid characters.
        /// </summary>
        /// <param name="fileName">The original file name</param>
        /// <returns>A valid file name based on the original name</returns>
        public static string CreateValidFileName(string fileName)
        {
            // Besides ASCII letters and digits, only these characters are kept; any run of other
            // characters becomes one "_".
            var validChars = new[] { '(', ')' };
            var replacement = '_';
            var fallback = "file";
            return CreateValidName(fileName, validChars, replacement, fallback);
        }

        /// <summary>
        /// Ensures that the provided class name only contains valid characters.
        /// </summary>
        /// <param name="className">The original class name</param>
        /// <returns>A valid class name based on the original name</returns>
        public static string CreateValidClassName(string className)
        {
            var validChars = new[] { '(', ')', '[', ']', '%' };
            var replacement = '-';
            var fallback = "class";
            return CreateValidName(className, validChars, replacement, fallback);
        }

        /// <summary>
        /// Replaces all classnames/tags in case they contain invalid characters and make sure they are unique.
        /// </summary>
        /// <param name="classes">Original list of classes/tags</param>
        /// <returns>True if any class name/tag was changed</returns>
        public static bool EnsureValidUniqueClassName((string key, string value)[] classes)
        {
            var usedClassNames = new HashSet<string>();
            var hasChanges = false;
            for (var i = 0; i < classes.Length; i++)
            {
                var originalValue = classes[i].value;
                // "background" keeps its name and does not reserve a name, so a renamed class may
                // still end up as "background".
                if (originalValue == "background") continue;

                // Names are made valid first and unique second: two classes both becoming "a-b"
                // end up as "a-b" and "a-b-2".
                var newValue = GetUniqueClassName(CreateValidClassName(originalValue), usedClassNames);
                usedClassNames.Add(newValue);
                if (newValue != originalValue)
                {
                    hasChanges = true;
                    classes[i] = new(classes[i].key, newValue);
                }
            }

            return hasChanges;
        }

        private static string GetUniqueClassName(string className, HashSet<string> usedClassNames)
        {
            var classNameSuffix = 1;
            var originalClassName = className;
            // Suffixes start at 2, so the first duplicate of "x" becomes "x-2".
            while (usedClassNames.Contains(className))
            {
                classNameSuffix++;
                className = $"{originalClassName}-{classNameSuffix}";
            }

            return className;
        }

        private static string CreateValidName(string name, char[] validChars, char replacement, string fallback)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return fallback;
            }

            var sb = new StringBuilder(name.Length);
            var replacedLast = false;
            foreach (var c in name)
            {
                if (char.IsAsciiLetterOrDigit(c) || validChars.Contains(c))
                {
                    sb.Append(c);
                    replacedLast = false;
                }
                else if (!replacedLast)
                {
                    sb.Append(replacement);
                    replacedLast = true;
                }
            }
            // Leading and trailing replacement characters are trimmed, so " cell 1!" becomes
            // "cell-1".
            string validName = sb.ToString().Trim(replacement);

            // Names made only of invalid characters fall back to the given default name.
            if (string.IsNullOrWhiteSpace(validName))
            {
                validName = fallback;
            }

            return validName;
        }
    }
}

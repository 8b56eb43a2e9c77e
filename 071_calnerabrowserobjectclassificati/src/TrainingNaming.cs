/*
 * Builds names that are not already taken by appending a rising number to a base name; copies get
 * " copy" appended after any existing copy suffix is stripped.
 */
using calnera.browser.objectclassification.model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace calnera.browser.objectclassification
{
    static class TrainingNaming
    {
        const string DefaultName = "Object Training";

        public static string CreateUniqueName(ICollection<string> existingNames)
        {
            return CreateUniqueName(DefaultName, x => existingNames.Contains(x));
        }

        public static string CreateUniqueName(string name, Func<string, bool> exists)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = DefaultName;
            }

            string newName = name;
            int num = 1;
            // Numbering starts at 2: if "Object Training" is taken, "Object Training 2" is tried
            // next, then "Object Training 3".
            while (exists(newName))
            {
                newName = string.Format("{0} {1}", name, ++num);
            }

            return newName;
        }

        public static string CreateUniqueCopy(string name, ICollection<string> existingNames)
        {
            return CreateUniqueCopy(name, x => existingNames.Contains(x));
        }

        public static string CreateUniqueCopy(string name, Func<string, bool> exists)
        {
            // Strips a trailing " copy" or " copy N", so "A copy 2" becomes "A" and yields "A
            // copy", or "A copy 2" if that name is taken.
            Match m = Regex.Match(name, @"(.*) copy(?: \d+)?$");
            if (m.Success)
            {
                name = m.Groups[1].Value;
            }

            return CreateUniqueName(name + " copy", exists);
        }


    }
}

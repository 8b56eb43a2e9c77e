/*
 * Builds pipeline names that avoid existing ones by appending a counter, and names for copies with
 * a " copy" suffix.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace calnera.analysisui.documents
{
	internal static class PipelineNaming
	{
		private const string DefaultName = "Pipeline";

		public static string CreateUniqueName(string name, ICollection<string> existingNames)
		{
			return CreateUniqueName(name, x => existingNames.Contains(x));
		}

		public static string CreateUniqueName(string name, Func<string, bool> exists)
		{
			if (string.IsNullOrEmpty(name))
				name = DefaultName;

			string newName = name;
			int i = 1;
			// The counter starts at 2: with "Pipeline" taken the result is "Pipeline 2", then
			// "Pipeline 3".
			while (exists(newName))
				newName = string.Format("{0} {1}", name, ++i);

			return newName;
		}

		public static string CreateUniqueCopy(string name, ICollection<string> existingNames)
		{
			return CreateUniqueCopy(name, x => existingNames.Contains(x));
		}

		public static string CreateUniqueCopy(string name, Func<string, bool> exists)
		{
			// Drops an existing " copy" or " copy N" ending first, so copying "A copy 2" gives "A
			// copy", or "A copy 2" if that is taken.
			Match match = Regex.Match(name, "(.*) copy(?: \\d+)?$");
			if (match.Success)
				name = match.Groups[1].Value;

			return CreateUniqueName(name + " copy", exists);
		}
	}
}

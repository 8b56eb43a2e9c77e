using System;
using System.Linq;

namespace calnera.scripting.ipc.codegenerator
{
	public static class PythonCodeHelper
	{
		/// <summary>
		/// Re-indents a code block so its first non-blank line starts with baseIndentationToApply.
		/// Leading blank lines are dropped, and code that is only whitespace throws.
		/// </summary>
		public static string NormalizeIndentation(string baseIndentationToApply, string pythonCodeWithAlreadySomeIdentation)
		{
			var lines = SplitIntoLines(pythonCodeWithAlreadySomeIdentation);

			// remove empty lines in beginning
			var emptyLinesInTheBeginning = lines.TakeWhile(line => string.IsNullOrWhiteSpace(line)).Count();
			if (0 < emptyLinesInTheBeginning)
			{
				lines = lines.Skip(emptyLinesInTheBeginning).ToArray();
			}

			if (0 == lines.Length)
				throw new ArgumentException("just whitespace is not allowed");

			// remove all baseIndentation from start of first line
			var baseIndentationToRemove = lines[0].TakeWhile(Char.IsWhiteSpace).Count();
			var startingWhiteSpace = lines[0].Substring(0, baseIndentationToRemove);

			// Lines that do not start with the reference whitespace, such as shallower or blank
			// lines, are kept unchanged.
			return string.Join(Environment.NewLine, lines.Select(line => line.StartsWith(startingWhiteSpace) ? baseIndentationToApply + line.Substring(baseIndentationToRemove)
																											 : line));
		}

		public static string[] SplitIntoLines(string pythonCodeWithAlreadySomeIdentation)
		{
			// "\r\n" is listed before "\n" so that CRLF endings split once and do not leave empty
			// lines.
			return pythonCodeWithAlreadySomeIdentation.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
		}

		/// <summary>
		/// Appends moduleCode2 after moduleCode1, then moves the __future__ import to the top,
		/// because Python only accepts it as the first statement.
		/// </summary>
		public static string MergeModuleCode(string moduleCode1, string moduleCode2)
		{
			// combine
			var mergedModuleCode = moduleCode1 + Environment.NewLine + moduleCode2;

			// patch on "from __future__ import annotations" which has to be the first line...

			// find "from __future__" and put to front is existing there on second module
			if (moduleCode2.Contains("from __future__ import annotations") || // this security is needed here coz we are parsing whole module...
				moduleCode2.Contains("\nfrom __future__ import annotations")) // ...while above fct looks into indivial includes
			{
				// put on import from future first and remove from second location
				var mergedModuleCodeLines = SplitIntoLines(mergedModuleCode).OrderBy(line => line.StartsWith("from __future__ import annotations") ? 0 : 1)
																	 .ToArray();

				// When both parts carry the import, the second copy at index 1 is dropped so it
				// appears once.
				if (mergedModuleCodeLines.Length > 1 && mergedModuleCodeLines[1].StartsWith("from __future__ import annotations"))
				{
					// if there are 2 lines of that line at start then remove it later on (2 usually bcause doc of pythonscripting is attached to this import)
					mergedModuleCodeLines = mergedModuleCodeLines.Take(1).Concat(mergedModuleCodeLines.Skip(2))
																	.ToArray();
				}

				mergedModuleCode = String.Join(Environment.NewLine, mergedModuleCodeLines);
			}

			return mergedModuleCode;
		}
	}
}

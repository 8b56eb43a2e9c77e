using System;
using System.Collections.Generic;
using System.Linq;

using calnera.analysis;
using calnera.analysis.core;

namespace calnera.analysisoperations.coloc
{
	static class CustomConnectionOperation
	{
		/// <summary>
		/// Gathers the distinct non-null output ports that the selector returns; a null source
		/// gives an empty set.
		/// </summary>
		public static ISet<OutputPort> GetConnectedPorts<T>(this IEnumerable<T> source, Func<T, OutputPort> selector)
		{
            if (source == null)
                return new SortedSet<OutputPort>();

			return new HashSet<OutputPort>(source.Select(selector).Where(outputPort => outputPort is not null));
		}

		/// <summary>
		/// Same as GetConnectedPorts, but returns the ports' identifiers in sorted order.
		/// </summary>
		public static ISet<string> GetConnectedPortIds<T>(this IEnumerable<T> source, Func<T, OutputPort> selector)
		{
			if (source == null)
                return new SortedSet<string>();

			return new SortedSet<string>(source.Select(selector).Where(port => port is not null).Select(port => port.Identifier));
		}
	}
}

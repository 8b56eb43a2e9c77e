/*
 * Chooses depth-first (0) or breadth-first (1) order for traversal.
 */
using System.Text.Json.Serialization;

using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing;

[LocalizedEnum]
public enum TraversalStrategy
{
	DepthFirst,
	BreadthFirst,
}

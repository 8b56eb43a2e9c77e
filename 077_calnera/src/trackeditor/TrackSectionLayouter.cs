using System.Drawing.Drawing2D;
using System.Drawing.Printing;

using calnera.objectstore.styles;
using calnera.trackeditor.layouts;

namespace calnera.trackeditor;

public class TrackSectionLayouter
{
   public const string FreeSpotLayout = "FreeSpot";

	private static TrackSectionLayouter Instance = new TrackSectionLayouter();

   /// <summary>
   /// Performs a layout of the specified <paramref name="track"/>.
   /// </summary>
   /// <param name="track">The track to run a layout on.</param>
   /// <param name="sections">Which sections are aligned, if <c>null</c> <see cref="Track.Sections"/> is taken.</param>
   public static void PerformLayout(Track track, Section[] sections = null)
   {
      if (track == null)
         return;

      if (sections == null)
         sections = track.Sections;

      PerformLayout(sections, track.LayoutData);

      // The track's own array is set again, so it recomputes its rows and frames from the new
      // layout (the free layout sorts that array in place); a subset passed in does not replace it.
      track.Sections = track.Sections;
   }

   /// <summary>
   /// Performs a layout of the specified <paramref name="sections"/>.
   /// </summary>
   /// <param name="sections">The sections to align</param>
   /// <param name="layoutData">Additional data for the layout process</param>
   public static void PerformLayout(Section[] sections, object layoutData = null)
   {
      if (sections == null)
         return;

      // Only the exact string "FreeSpot" as layout data selects the free layout; any other value,
      // including null, gets the standard layout.
      if (FreeSpotLayout.Equals(layoutData))
         Instance.PerformFreeLayout(sections);
      else
         Instance.PerformStandardLayout(sections);
	}

   /// <summary>
   /// Performs a free spot layout where each spot is placed on its own, if there are multiple spots in the same frame
   /// they are place on top of each other.
   /// </summary>
   /// <param name="sections"></param>
   public void PerformFreeLayout(Section[] sections)
	{
	      if (sections == null || sections.Length == 0)
            return;

		// Sorting puts sections that start in the same frame next to each other, which the row
		// stacking below relies on.
		Array.Sort(sections, FreeSpotComparer.Instance);

		var last = sections[0];
		last.Row = 0;

		foreach (var section in sections.Skip(1))
		{
			// Sections starting in the same frame stack into rows 0, 1, 2 and so on; a new start
			// frame resets to row 0. Example: first frames 3, 3, 3, 5 give rows 0, 1, 2, 0.
			section.Row = last.FirstFrame == section.FirstFrame ? last.Row + 1 : 0;
			last = section;
		}
	}

	/// <summary>
	/// Performs a standard layout where the sections are arranged according to their division/fusion structure.
	/// </summary>
	/// <param name="sections"></param>
	public void PerformStandardLayout(Section[] sections)
	{
		if (sections == null || sections.Length == 0)
			return;

		GraphType type = DetermineGraphType(sections);

		switch (type)
		{
			// Hierarchy and InverseHierarchy have no case here and fall to the layered layout.
			case GraphType.Line:
				// If there is no branching we just line up the sections
				foreach (var section in sections)
					section.Row = 0;
				return;
			case GraphType.General:
			default:
				LayeredGraphLayout.Layout(sections);
				return;
		}
	}

   /// <summary>
   /// Tries to determine the <see cref="GraphType"/> of the track.
   /// </summary>
   /// <param name="sections"></param>
   /// <returns></returns>
   private GraphType DetermineGraphType(Section[] sections)
	{
		if (sections.Length == 1)
			return GraphType.Line;

		int branchCount = 0, mergeCount = 0;

		foreach (var section in sections)
		{
			// Only more than one branch or merge counts; a single successor or predecessor is a
			// plain continuation.
			if (section.Branches != null && section.Branches.Length > 1)
				branchCount++;

			if (section.Merges != null && section.Merges.Length > 1)
				mergeCount++;
		}

		if (branchCount == 0)
		{
			if (mergeCount == 0)
				return GraphType.Line;

			return GraphType.InverseHierarchy;
		}

		if (mergeCount == 0)
			return GraphType.Hierarchy;

		return GraphType.General;
	}
}

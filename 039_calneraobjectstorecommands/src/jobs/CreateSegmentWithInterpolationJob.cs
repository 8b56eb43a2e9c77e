using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.styles;
using calnera.objectstore.features;
using calnera.objectstore.commands.intern;
using calnera.objectstore.commands.convert;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.commands.trace;
using calnera.objectstore.sqlite;
using calnera.browser.commands;

namespace calnera.objectstore.commands.jobs;

/// <summary>
/// Class for creating new segment(s).
/// </summary>
public class CreateSegmentWithInterpolationJob : DocumentJob
{
	#region members

	private long[] m_createdObjectIds;
	private ICollection<Geometry> m_geometries;
	private bool m_fillInclusions;
	private int m_frame;
	private IImage5D m_image;
	private string[] m_tagsToAdd;
	protected string m_nameSuffix;
	private string m_segmentTypeDescription;

	#endregion

	#region constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="CreateSegmentWithInterpolationJob" /> class.
	/// </summary>
	/// <param name="document">The document.</param>
	/// <param name="geometries">The geometries.</param>
	public CreateSegmentWithInterpolationJob(Document document, ICollection<Geometry> geometries, bool fillInclusions, IImage5D image, int frame)
	  : base(document)
	{
		m_geometries = geometries;
		m_fillInclusions = fillInclusions;
		m_image = image;
		m_frame = frame;
		m_nameSuffix = string.Empty;
		UseAnalysisStore = false;
		SegmentColor = 0;
		SegmentTypeDescription = "segment";
	}

	#endregion

	#region properties

	/// <summary>
	/// Sets filter tag for created segment.
	/// </summary>
	/// <value>
	/// The filter tag.
	/// </value>
	public string FilterTag
	{
		set { m_tagsToAdd = new string[] { value }; }
	}

	/// <summary>
	/// Sets filter tags for created segment.
	/// </summary>
	/// <value>
	/// The filter tags.
	/// </value>
	public String[] FilterTags
	{
		get { return m_tagsToAdd; }
		set { m_tagsToAdd = value; }
	}

	/// <summary>
	/// Gets or sets the name of the segment.
	/// </summary>
	/// <value>
	/// The name of the segment.
	/// </value>
	public string SegmentName { get; set; }

	/// <summary>
	/// Gets or sets the description of the segment type.
	/// </summary>
	/// <value>
	/// The description of the segment type.
	/// </value>
	public string SegmentTypeDescription
	{
		get { return m_segmentTypeDescription; }
		set
		{
			if (string.IsNullOrEmpty(value)) { return; }

			m_segmentTypeDescription = value;

			// change job name accordingly
			Name = "Creating " + m_segmentTypeDescription;
		}
	}

	/// <summary>
	/// Gets or sets the color of the segment.
	/// </summary>
	/// <value>
	/// The color of the segment.
	/// </value>
	public int SegmentColor { get; set; }

	/// <summary>
	/// Gets or sets the style rule command.
	/// </summary>
	/// <value>
	/// The style rule command.
	/// </value>
	public UndoableCommand StyleRuleCmd { get; set; }

	/// <summary>
	/// Gets or sets a value indicating whether [use analysis store].
	/// </summary>
	/// <value>
	/// <c>true</c> if [use analysis store]; otherwise, <c>false</c>.
	/// </value>
	public bool UseAnalysisStore { get; set; }

	/// <summary>
	/// Gets the created object ids (only set after the job was run).
	/// </summary>
	public long[] CreatedObjectIds
	{
		get { return m_createdObjectIds ?? new long[0]; }
	}

	#endregion

	#region methods

	/// <summary>
	/// Runs the given process monitor.
	/// </summary>
	/// <param name="monitor">The monitor.</param>
	/// <returns></returns>
	public override JobResult run(IProgressMonitor monitor)
	{
		// The wrapper command goes onto the command stack before any segment is created, so the
		// whole batch undoes as one step; the inner CreateSegmentCommands run directly and are
		// never pushed.
		var cmd = new CreateSegmentWithInterpolationCommand(Document) { Description = "New " + SegmentTypeDescription, UseAnalysisStore = UseAnalysisStore };
		Browser.ExecuteCommand(cmd);
		try
		{
			// Outlines are grouped by their first Z slice, which is the key the interpolator
			// expects; two outlines on one slice share a list.
			var geometries = new Dictionary<int, ICollection<Geometry>>();

			foreach (var geometry in m_geometries)
			{
				ICollection<Geometry> geom;
				var frame = geometry.Bounds.Z1;

				if (!geometries.TryGetValue(frame, out geom))
				{
					geom = new List<Geometry>();
					geometries.Add(frame, geom);
				}
				geom.Add(geometry);
			}

			var intpolator = new GeometriesInterpolator(geometries, m_fillInclusions);
			intpolator.RunInterpolation(monitor);

			ScopeID? scopeID = null;
			using (var access = Document.GetObjectStoreFactory(UseAnalysisStore).CreateCommands())
			{
				scopeID = access.GetScopeID(m_image);
			}

			// Without a scope for the image nothing can be stored; the finally block still closes
			// the empty wrapper command.
			if (!scopeID.HasValue) return JobResult.Failed;
			
            var newIds = new List<long>();
            if (intpolator.MergedGeometries.Any())
            {
                foreach (var geometry in intpolator.MergedGeometries)
                {
                    var geom = new List<Geometry>();

                    foreach (var item in geometry.RegionMasks)
                    {
                        geom.Add(new RegionMaskGeometry(item.Value, item.Key));
                    }

                    // Name falls back to the type description with its first letter capitalised,
                    // e.g. "segment" gives "Segment"; this needs a non-empty description, which
                    // the setter guarantees.
                    var command = new CreateSegmentCommand(Document, geom, m_frame)
                    {
                        FilterTags = FilterTags,
                        Name = SegmentName != null ? SegmentName : char.ToUpper(SegmentTypeDescription[0]) + SegmentTypeDescription.Substring(1),
                        Color = SegmentColor,
                        UseAnalysisStore = UseAnalysisStore,
                        RaiseEvents = false,
                        Description = "New " + SegmentTypeDescription
                    };
                    command.SetScope(scopeID.Value);

                    // A segment that cannot be created is skipped silently, so fewer ids than
                    // merged geometries can result.
                    if (command.canExecute() && command.execute())
                    {
                        newIds.Add(command.CreatedObjectId);
                    }
                }
            }


			// The style rule runs after all segments exist, and the wrapper keeps it so undo can
			// revert it first.
			if ((StyleRuleCmd != null) && StyleRuleCmd.canExecute())
			{
				StyleRuleCmd.execute();
			}
			m_createdObjectIds = newIds.ToArray();
			cmd.SetObjectIds(m_createdObjectIds);
			cmd.StyleRuleCommand = StyleRuleCmd;

			if (m_createdObjectIds.Length > 0)
			{
				Document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.Created, m_createdObjectIds, UseAnalysisStore));
			}
			// Tag change is raised even when nothing was created, since filter tags may already
			// have been added.
			Document.RaiseObjectTagChanged(new ObjectTagArgs(UseAnalysisStore));
		}
		finally
		{
			Document.getCommandStack().commandFinished(cmd);
		}

		// Zero created segments counts as failure even though the empty command was still finished
		// on the stack.
		return m_createdObjectIds.Length == 0 ? JobResult.Failed : JobResult.Success;
	}

	#endregion
}

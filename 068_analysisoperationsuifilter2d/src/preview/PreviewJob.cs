/*
 * Background job that computes the tiles of a Preview's visible region. Preview passes in the
 * shared state array, grid size, region, frame and plane, and SetPreviewOutput supplies the target
 * document and image and locks that document. run calls Start, collects tiles overlapping the
 * region that are not Updated, has the subclass compute each one through UpdateRegion, marks it
 * Updated and asks the preview to repaint, and then calls End. Jobs belong to the family of their
 * Preview, so cancelling that family stops them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;

namespace analysis.operations.ui.filter2d.preview;

public abstract class PreviewJob : DocumentJob
{
	private IImage5D m_sourceScope;
	private Document m_previewDocument;
	private IImage5D m_previewScope;

	private Rectangle m_updateRegion;
	private int m_frame, m_plane;

	private int m_subRegionCountX, m_subRegionCountY;
	private Size m_subRegionSize;
	private SubRegionState[] m_subRegionState;
	private Preview m_preview;

	protected abstract void UpdateRegion(Rectangle region, int frame, int plane, bool isBlank, IProgressMonitor monitor);

	/// <summary>
	/// Uses preview.Document for both the base job and the scheduling rule, and takes a snapshot of
	/// the preview's scope at construction.
	/// </summary>
	public PreviewJob(Preview preview)
		: base(preview.Document)
	{
		m_preview = preview;
		Name = "Preview";
		Rule = new DocumentSchedulingRule(preview.Document);

		m_sourceScope = preview.Scope;
	}

	public override JobResult run(IProgressMonitor monitor)
	{
		// Without preview output there is nothing to write into, so the job fails before Start or
		// End.
		if (m_previewDocument == null || m_previewScope == null)
			return JobResult.FAILED;

		bool failed = false;
		bool canceled = false;

		// Progress is split into 1 unit for Start and 9 for tile updates, out of the 10 begun
		// below.
		SubProgressMonitor startMonitor = new SubProgressMonitor(monitor, 1);
		try
		{
			monitor.BeginTask("Updating preview region", 10);
			Start(startMonitor);
			canceled = monitor.IsCanceled;
		}
		catch (Exception exception)
		{
			LogManager.GetLogger(GetType()).Error("Creating preview failed", exception);
			failed = true;
		}
		startMonitor.Done();

		// Tiles are updated only if Start succeeded and was not cancelled; an exception in this
		// stage is logged but does not mark the job failed.
		if (!failed && !canceled)
		{
			try
			{
				RunUpdateJobCore(new SubProgressMonitor(monitor, 9));
				canceled = monitor.IsCanceled;
			}
			catch (Exception exception)
			{
				LogManager.GetLogger(GetType()).Error("Creating preview failed", exception);
			}
		}

		// End runs on every path past the first check, even after Start failed.
		try
		{
			End();
		}
		catch (Exception exception)
		{
			LogManager.GetLogger(GetType()).Error("Creating preview failed", exception);
		}

		if (!failed)
		{
			if (canceled)
				return JobResult.CANCEL;
			else
				return JobResult.DONE;
		}

		return JobResult.FAILED;
	}

	/// <summary>
	/// Matches the object passed to JobManager.cancelFamily, which Preview passes as itself.
	/// </summary>
	public override bool belongsTo(Object family)
	{
		return family == m_preview;
	}

	public void SetPreviewOutput(calnera.browser.Document document, calnera.ImageAbstraction.IImage5D image)
	{
		m_previewDocument = document;
		m_previewScope = image;
		AcquireDocumentLock(m_previewDocument, false);
	}

	internal void SetSubRegions(SubRegionState[] subRegionState, int numX, int numY, Size size)
	{
		m_subRegionState = subRegionState;
		m_subRegionCountX = numX;
		m_subRegionCountY = numY;
		m_subRegionSize = size;
	}

	internal void SetUpdateRegions(Rectangle updateRegion, int frame, int plane)
	{
		m_updateRegion = updateRegion;
		m_frame = frame;
		m_plane = plane;
	}

	protected virtual void Start(IProgressMonitor monitor)
	{
	}

	protected virtual void End()
	{
	}

	protected IImage5D SourceScope
	{
		get { return m_sourceScope; }
	}

	protected IImage5D PreviewScope
	{
		get { return m_previewScope; }
	}

	protected Document PreviewDocument
	{
		get { return m_previewDocument; }
	}

	private void RunUpdateJobCore(IProgressMonitor monitor)
	{
		if (monitor.IsCanceled)
			return;

		var dirtySubRegions = new List<int>();

		Rectangle scopeBounds = m_previewScope.Bounds.Bounds2D;
		// Converts the update region into tile column and row ranges relative to the scope origin
		// and clamps them to the grid; e.g. scope at 0, tile 512, region x 600 to 1400 gives
		// columns 600/512 = 1 to 1400/512 = 2.
		int dirtyLeft = Math.Max(0, (m_updateRegion.Left - scopeBounds.Left) / m_subRegionSize.Width);
		int dirtyTop = Math.Max(0, (m_updateRegion.Top - scopeBounds.Top) / m_subRegionSize.Height);
		int dirtyRight = Math.Min(m_subRegionCountX - 1, (m_updateRegion.Right - scopeBounds.Left) / m_subRegionSize.Width);
		int dirtyBottom = Math.Min(m_subRegionCountY - 1, (m_updateRegion.Bottom - scopeBounds.Top) / m_subRegionSize.Height);

		for (int y = dirtyTop; y <= dirtyBottom; ++y)
		{
			for (int x = dirtyLeft; x <= dirtyRight; ++x)
			{
				int i = x + y * m_subRegionCountX;
				// Blank and Dirty tiles are both queued; Updated tiles are skipped.
				if (m_subRegionState[i] != SubRegionState.Updated)
					dirtySubRegions.Add(i);
			}
		}

		if (dirtySubRegions.Count > 0)
		{
			monitor.BeginTask("Updating preview regions", dirtySubRegions.Count);

			foreach (int regionIndex in dirtySubRegions)
			{
				UpdateSubregion(regionIndex, new SubProgressMonitor(monitor, 1));
				// A tile cancelled during its update is not marked Updated, so the next job
				// recomputes it.
				if (monitor.IsCanceled)
					break;

				m_subRegionState[regionIndex] = SubRegionState.Updated;
				m_preview.SubregionUpdated();
			}
		}
		else
		{
			// Even with nothing to compute, one repaint refreshes the figure for the new view.
			m_preview.SubregionUpdated();
		}

		monitor.Done();
	}

	private void UpdateSubregion(int regionIndex, IProgressMonitor monitor)
	{
		if (monitor.IsCanceled)
			return;

		Rectangle scopeBounds = m_previewScope.Bounds.Bounds2D;
		// Recovers the column and row from the row-major index, e.g. index 4 in a 3-column grid is
		// x = 1, y = 1, then clips the tile to the scope so edge tiles come out smaller.
		int x = regionIndex % m_subRegionCountX;
		int y = regionIndex / m_subRegionCountX;

		Rectangle regionBounds = new Rectangle(
			x * m_subRegionSize.Width + scopeBounds.Left,
			y * m_subRegionSize.Height + scopeBounds.Top,
			m_subRegionSize.Width,
			m_subRegionSize.Height);

		regionBounds = Rectangle.Intersect(regionBounds, scopeBounds);

		// Tells the subclass whether the tile is Blank, from a full invalidation or a new cache,
		// rather than Dirty from a partial one.
		bool isBlank = m_subRegionState[regionIndex] == SubRegionState.Blank;
		UpdateRegion(regionBounds, m_frame, m_plane, isBlank, monitor);

		monitor.Done();
	}

}

/*
 * Runs a filter in place over a frame and plane range of a document scope. The range is first
 * clamped to the scope; then each valid plane's region is cut to that plane's rectangle, filtered
 * with one progress unit, and reported to the document as modified.
 */
using System.Drawing;
using System.Text;

using calnera.browser.image;
using calnera.ImageAbstraction;

namespace calnera.browser.filter
{
	class FilterRangeJob : FilterJob
	{
		private FilterRange m_filterRange = null;

		public FilterRangeJob(Filter filter, FilterRange filterRange) : base(filter, filterRange.Document)
		{
			m_filterRange = filterRange;
		}

		protected override void runFilter(IProgressMonitor monitor)
		{
			FilterRange filterRange = m_filterRange;

			// One progress unit per frame-plane pair, counted from the range as given, before the
			// clamping below.
			int totalPlaneCount = m_filterRange.FrameCount * filterRange.PlaneCount;
			monitor.BeginTask(string.Empty, totalPlaneCount);

			StringBuilder strout = new StringBuilder();
			ScopeBasePtr scopebase = m_filterRange.Scope.TryGetScope();

			// Clamp the range to the scope: with 5 frames in the scope, a LastFrame of 9 becomes
			// 4, and a LastFrame below FirstFrame is raised to FirstFrame.
			if (m_filterRange.FirstFrame < 0)
			{
				m_filterRange.FirstFrame = 0;
			}

			if (m_filterRange.LastFrame < m_filterRange.FirstFrame)
			{
				m_filterRange.LastFrame = m_filterRange.FirstFrame;
			}

			if (m_filterRange.LastFrame >= scopebase.FrameCount)
			{
				int frame = (int)scopebase.FrameCount - 1;
				m_filterRange.LastFrame = frame;
			}

			if (m_filterRange.FirstChannel < 0)
			{
				m_filterRange.FirstChannel = 0;
			}

			if (m_filterRange.LastChannel >= scopebase.ChannelCount)
			{
				int channel = (int)scopebase.ChannelCount - 1;
				m_filterRange.LastChannel = channel;
			}

			// Runs after the LastChannel clamp, so an inverted channel range collapses onto the
			// last valid channel.
			if (m_filterRange.LastChannel < m_filterRange.FirstChannel)
			{
				m_filterRange.FirstChannel = m_filterRange.LastChannel;
			}

			for (int frame = m_filterRange.FirstFrame; frame <= m_filterRange.LastFrame; ++frame)
			{
				int lastValidPlaneForFrame = (int)(scopebase.GetPlaneCount(frame) - 1);

				for (int plane = m_filterRange.FirstPlane; plane <= m_filterRange.LastPlane; ++plane)
				{
					// On cancel the method returns at once, before monitor.Done.
					if (monitor.IsCanceled)
						return;

					monitor.Task = string.Format("Processing plane {0} time point {1}", plane + 1, frame + 1);

					// Plane counts can differ per frame, so planes past this frame's last one are
					// skipped but still count one progress unit.
					if (plane >= 0 && plane <= lastValidPlaneForFrame)
					{
						FilterRegion filterRegion = m_filterRange.CreateFilterRegion(plane, frame);
						Rectangle bounds = scopebase.GetPlaneRectangle(frame, plane);
						Rectangle region_bounds = filterRegion.Bounds;
						bounds.Intersect(region_bounds);

						filterRegion.Bounds = bounds;
						m_filter.setSource(filterRegion);
						m_filter.setOutput(filterRegion);
						// Cleared so validateArguments sees only this plane's messages; a plane
						// that fails validation is skipped with its unit counted.
						strout.Remove(0, strout.Length);

						if (!m_filter.validateArguments(strout))
						{
							monitor.Worked();
							continue;
						}

						SubProgressMonitor subMonitor = new SubProgressMonitor(monitor, 1.0);
						m_filter.run(subMonitor);
						subMonitor.Done();

						Rectangle fireBounds = filterRegion.Bounds;
						FilterRange filterRangeCopy = m_filterRange;
						m_filterRange.Document.fireRegionModified(filterRangeCopy.Scope, frame, plane, fireBounds);
					}
					else
					{
						monitor.Worked();
					}
				}
			}

			monitor.Done();
		}
	}
}

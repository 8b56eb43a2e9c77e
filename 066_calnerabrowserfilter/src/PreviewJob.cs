/*
 * Runs a filter preview: before the base filter job runs, the output scope is reset to a single
 * plane shaped like the output region and given the input's pixel size and channel settings.
 * Failures return JobResult.Error, and an exception's message is kept for ErrorMessage.
 */
using System;
using System.Drawing;
using calnera.browser;
using calnera.browser.image;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;

namespace calnera.browser.filter
{	
	internal class PreviewJob : FilterJob
	{
		private FilterRegion m_inputRegion;
		private FilterRegion m_outputRegion;
		private string m_errorMessage;

		public PreviewJob(Filter filter, FilterRegion inputRegion, FilterRegion outputRegion) :
			base(filter, GetDocument(inputRegion))
		{
			m_inputRegion = inputRegion;
			m_outputRegion = outputRegion;
			Name = "Filter Preview";
			Rule = new FilterGallerySchedulingRule(GetDocument(inputRegion));
			base.CreateRevision = false;
			m_errorMessage = string.Empty;
		}

		public string ErrorMessage
		{
			get { return m_errorMessage; }
		}

		public override JobResult run(IProgressMonitor monitor)
		{
			Document doc = GetDocument(m_outputRegion);
			IImage5D out_scope = GetScope(m_outputRegion);
			IImage5D image = GetScope(m_inputRegion);
			ScopeBasePtr scopebase_out = out_scope.TryGetScope();
			var scopebase_in = image.TryGetScope();

			// An input with no channels or no frames ends in Error without touching the output
			// scope.
			if (scopebase_in.ChannelCount != 0 && scopebase_in.FrameCount != 0)
			{
				// Listeners hear of the removal before the old plane goes, and of the insertion
				// after the new plane, sized to the output region, exists.
				doc.firePlanesRemoved(out_scope, 0, 0, 1);
				scopebase_out.RemovePlanes(0, 0, 1);
				Rectangle bounds = m_outputRegion.Bounds;
				scopebase_out.InsertPlanes(0, 0, 1, bounds);
				doc.firePlanesInserted(out_scope, 0, 0, 1);
				scopebase_out.SetPixelSize(scopebase_in.PixelX, scopebase_in.PixelY, 1.0);
				doc.firePixelSizeChanged(out_scope);

				// copy channel settings from image to subset
				for (int c = 0; c < scopebase_out.ChannelCount; ++c)
					scopebase_out.CopyChannelSettings(c, scopebase_in, c);
				try
				{
					return base.run(monitor);
				}
				catch (Exception ex)
				{
					ILogger log = LogManager.GetLogger(typeof(FilterJob));
					Log4NetCompatibility.Error(log, "runFilter error", ex);
					m_errorMessage = ex.Message;
					return JobResult.Error;
				}
			}
			return JobResult.Error;
		}

		public override bool belongsTo(object family)
		{
			return family == FilterGalleryJobFamily.Family;
		}

		private static Document GetDocument(FilterRegion filterRegion)
		{
			// The region's source must be a ScopeFilterRegionSource; any other source makes the
			// as-cast yield null.
			return (filterRegion.Source as ScopeFilterRegionSource).Document;
		}

		private static IImage5D GetScope(FilterRegion filterRegion)
		{
			return (filterRegion.Source as ScopeFilterRegionSource).Scope;
		}
	}
}

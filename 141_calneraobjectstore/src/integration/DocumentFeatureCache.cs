/*
 * Feature cache that, while it is attached to a document handler, gives each opened document two
 * feature-cache parts. One part serves the non-analysis store and is backed by a cache file beside
 * the document; the other serves the analysis store and is given no file name. Stop detaches the
 * cache from the handler, after which no new parts are added.
 */
using calnera.objectstore.features;
using calnera.objectstore.sqlite.features;
using calnera.browser;
using calnera.browser.image;
using Microsoft.Extensions.Logging;
using System.IO;

namespace calnera.objectstore.integration
{
	public class DocumentFeatureCache : DefaultFeatureCache
	{
		public DocumentFeatureCache(IDocumentHandler documentHandler)
			: base(cacheValues: true)
		{
			if (documentHandler != null)
				documentHandler.DocumentOpened += HandleDocumentOpened;
			m_documentHandler = documentHandler;
			// Without a handler no document ever gets parts, so the cache reports itself disabled.
			Enabled = documentHandler != null;
		}

		public override void Stop()
		{
			if (m_documentHandler == null)
				return;
			m_documentHandler.DocumentOpened -= HandleDocumentOpened;
			m_documentHandler = null;
		}

		#region Privates

		// saving result in field
		private IDocumentHandler m_documentHandler;

		// create required feature cache
		private void HandleDocumentOpened(object sender, global::calnera.browser.DocumentEventArgs e)
		{
			string fileName = e.Document.ImageFormat.GetAuxiliaryFileName(e.Document.getFilePath(), ".cache");
			calnera.browser.ImageStackPtr stack = e.Document.TryGetImageStack();
			// When the image stack is deleted on close, an existing cache file is removed so that
			// the new part does not open the old values.
			if( stack.NotNull && stack.IsDeletedOnClose && File.Exists(fileName) )
			{
				try
				{
					File.Delete(fileName);
				}
				catch
				{
					Microsoft.Extensions.Logging.LogManager.GetLogger( typeof(DocumentFeatureCache)).Warn($"Cannot delete existing feature cache file for {e.Document.getFilePath()}. Using temporary cache instead.");
					// With a null file name the part gets no cache file; the log text says a
					// temporary cache is used instead.
					fileName = null;
				}
			}
			e.Document.AddDocumentPart( new FeatureCacheDocumentPart(this, e.Document, fileName, false));
			e.Document.AddDocumentPart( new FeatureCacheDocumentPart(this, e.Document, null, true));
		}

		#endregion
	}
}

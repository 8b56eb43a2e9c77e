/*
 * Document part that owns one external feature store, for either the analysis or the non-analysis
 * objects of a document, and keeps its cached values in step with edits. Document events drop the
 * affected values and mark the cache as changed since the last save. OnSave clears that mark and
 * saves the store, while OnClose detaches the handlers, closes the store and may delete its file.
 * The constructor subscribes to four document events and OnClose unsubscribes from the same four,
 * so both lists must change together.
 */
using System;
using calnera.objectstore.features;
using calnera.objectstore.sqlite.features;
using calnera.ImageAbstraction;
using calnera.browser;
using Microsoft.Extensions.Logging;
using System.IO;
using calnera.browser.image;

namespace calnera.objectstore.integration
{
	internal class FeatureCacheDocumentPart : IDocumentPart
	{
		public FeatureCacheDocumentPart( IFeatureCache featureCache, Document document, string fileName, bool useAnalysis)
		{
			m_document = document;
			m_fileName = fileName;
			m_db = new ExternalFeatureStoreFactory(featureCache, m_fileName);
			UseAnalysis = useAnalysis;

			document.RegionModified += HandleDocumentModified;
			document.StructureChanged += HandleDocumentModified;
			document.ObjectChanged += HandleObjectChanged;
			document.PixelSizeChanged += HandlePixelSizeChanged;
		}

		#region IDocumentPart

		public bool IsDirty { get; }

		public event EventHandler IsDirtyChanged;

		public void OnClose( calnera.browser.Document document, bool deleteOnClose, IProgress<string> progress)
		{
			document.RegionModified -= HandleDocumentModified;
			document.StructureChanged -= HandleDocumentModified;
			document.ObjectChanged  -= HandleObjectChanged;
			document.PixelSizeChanged  -= HandlePixelSizeChanged;

			if (m_db == null)
				return;

			if (progress != null)
				progress.Report("Closing feature cache.");

			// Only a file-backed store that is unchanged since the last save and is being kept
			// gets committed. For example, saving, then modifying a region, then closing gives
			// Close(false), so the changes made after the save are not committed.
			bool commit = !m_db.IsTemporary && !m_modificationsAfterLastSave && !deleteOnClose;

			Factory.Close(commit);

			// The file is deleted only after the store has been closed above.
			if (deleteOnClose && !m_db.IsTemporary && File.Exists(m_fileName))
			{
				try
				{
					File.Delete(m_fileName);
				}
				catch
				{
					ILogger logg = LogManager.GetLogger(typeof(FeatureCacheDocumentPart));
					logg.Warn($"Cannot delete existing feature cache file for document {document.getFilePath()}.");
				}
			}
		}

		public void OnRestorePointRestore(calnera.browser.Document document, long restorePointId)
		{
			// A restore rewinds the document, so every cached value is dropped; as in the other
			// handlers, a failed drop is only logged and the store still counts as changed.
			m_modificationsAfterLastSave = true;
			try
			{
				Factory.FeatureStore.DropAll();
			}
			catch (Exception ex)
			{
				ILogger logger = LogManager.GetLogger(typeof(FeatureCacheDocumentPart));
				logger.Error(ex.Message, ex);
			}
		}

		public void OnSave(calnera.browser.Document document)
		{
			// The mark is cleared even when there is no store to save.
			m_modificationsAfterLastSave = false;
			if (m_db == null)
				return;

			m_db.Save();
		}

		public void OnRestorePointCreate(calnera.browser.Document document, long restorePointId)
		{
		}

		public void OnRestorePointDelete(calnera.browser.Document document, long restorePointId)
		{
		}

		#endregion

		#region Privates

		// private data
		private readonly Document m_document;
		private readonly string m_fileName;
		private ExternalFeatureStoreFactory m_db;
		private bool m_modificationsAfterLastSave;

		// get/set
		public ExternalFeatureStoreFactory Factory => m_db;

		public bool UseAnalysis { get; }

		// object updates
		private void HandleObjectChanged(object sender, ObjectEventArgs e)
		{
			// The document raises object changes for both stores, and each part reacts only to its
			// own.
			if (e.UseAnalysis != UseAnalysis)
				return;

			if (e.Change == ObjectChangeType.Merged)
				return;

			// A colour-coding change discards every cached value. Edits and property changes below
			// drop values only for the listed object ids, and other change kinds leave the cache
			// untouched.
			if (e.Change == ObjectChangeType.ObjectColorCoding)
			{
				try
				{
					Factory.FeatureStore.DropAll();
				}
				catch (Exception ex)
				{
					ILogger logger = LogManager.GetLogger(typeof(FeatureCacheDocumentPart));
					logger.Error(ex.Message, ex);
				}
				m_modificationsAfterLastSave = true;
				return;
			}

			if (e.Change == ObjectChangeType.Edited || e.Change == ObjectChangeType.PropertyChange)
			{
				try
				{
					Factory.FeatureStore.DropValuesForObjects(e.ObjectIds);
				}
				catch (Exception ex)
				{
					ILogger logger = LogManager.GetLogger(typeof(FeatureCacheDocumentPart));
					logger.Error(ex.Message, ex);
				}
				m_modificationsAfterLastSave = true;
			}
		}

		/// <summary>
		/// Region and structure changes drop only the intensity-based values, just as pixel size
		/// changes below drop only the pixel-size-based ones.
		/// </summary>
		private void HandleDocumentModified(object sender, EventArgs e)
		{
			m_modificationsAfterLastSave = true;

			try
			{
				Factory.FeatureStore.DropIntensityBasedValues();
			}
			catch (Exception ex)
			{
				ILogger logger = LogManager.GetLogger(typeof(FeatureCacheDocumentPart));
				logger.Error(ex.Message, ex);
			}
		}

		private void HandlePixelSizeChanged(object sender, ScopeEventArgs e)
		{
			m_modificationsAfterLastSave = true;

			try
			{
				Factory.FeatureStore.DropPixelSizeBasedValues();
			}
			catch (Exception ex)
			{
				ILogger logger = LogManager.GetLogger(typeof(FeatureCacheDocumentPart));
				logger.Error(ex.Message, ex);
			}
		}
		#endregion
	}
}

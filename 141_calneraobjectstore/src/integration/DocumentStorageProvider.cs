/*
 * Resolves feature-store and object-store factories for a document, but only for the browser's
 * concrete Document type; any other IDocument yields null.
 */
using System.Linq;
using calnera.objectstore.features;
using calnera.objectstore.sqlite.features;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.browser.image;

namespace calnera.objectstore.integration
{
	public class DocumentStorageProvider : IStoreFactoryProvider
	{
		public IFeatureStoreFactory GetFeatureStoreFactory(IDocument document, bool useAnalysis)
		{
			var pixelStore = document as global::calnera.browser.Document;

			if (pixelStore != null)
				return pixelStore.GetDocumentParts().OfType<FeatureCacheDocumentPart>().FirstOrDefault(p => p.UseAnalysis == useAnalysis)?.Factory;

			return null;
		}

		public calnera.objectstore.IObjectStoreFactory GetObjectStoreFactory(global::calnera.ImageAbstraction.IDocument document, bool useAnalysis)
		{
			var pixelStore = document as global::calnera.browser.Document;

			if (pixelStore != null)
				return pixelStore.GetObjectStoreFactory(useAnalysis ? DocumentStorageType.AnalysisStore : DocumentStorageType.ObjectStore);

			return null;
		}
	}
}

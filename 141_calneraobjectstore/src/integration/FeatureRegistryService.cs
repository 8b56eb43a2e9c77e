using System;
using System.Threading.Tasks;
using static calnera.Browser;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.integration.style;
using calnera.objectstore.styles;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace calnera.objectstore.integration
{
	/// <summary>
	/// Service starting the Feature registry
	/// </summary>
	internal class FeatureRegistryService : IStartupService
	{
		#region Constructors

		public FeatureRegistryService(IProduct product, ILoggerFactory loggerFactory)
		{
			m_product = product;
			m_loggerFactory = loggerFactory;
		}

		#endregion

		/// <summary>
		/// Start the registry service.
		/// </summary>
		Task IStartupService.StartAsync(IProgressMonitor monitor)
		{
			var featureCache = m_featureCache = CreateFeatureCache();
			FeatureRegistry.UseConfiguration(builder =>
			{
				// Every extension registered under ExtensionPointID is added as a feature
				// provider.
				ExtensionHelper.InitExtensions<IFeatureProvider, FeatureRegistry>(ExtensionPointID, provider => builder.AddFeatureProvider(provider));

				// Server products keep no user-defined features in preferences.
				if (!m_product.IsServer)
					builder.UseCustomFeatureStorage(new PreferencesCustomFeatureStorage());
				// The cache is null when disabled in preferences.
				builder.UseFeatureCache(featureCache);
				builder.UseStorageProvider(new DocumentStorageProvider());
				builder.UseGradientProvider(new FeatureGradientProvider());
				builder.UseLoggerFactory(m_loggerFactory);
			});

			DocumentHandler.DocumentOpened += OnDocumentHandler_DocumentOpened;
			ObjectStyleEngineFactory.SetFactory(new DocumentObjectStyleEngineFactory());
			return Task.CompletedTask;
		}

		/// <summary>
		/// Stop the registry service.
		/// </summary>
		Task IStartupService.StopAsync()
		{
			DocumentHandler.DocumentOpened -= OnDocumentHandler_DocumentOpened;
			// The cache made at start stops here too: a registry never asked for does not stop it (a second stop does nothing).
			m_featureCache?.Stop();
			FeatureRegistry.Stop();
			return Task.CompletedTask;
		}

		/// <summary>
		/// calnera specific extension point ID.
		/// </summary>
		public const string ExtensionPointID = "objectstore.features";

		#region Privates
		// saved by constructor
		private readonly IProduct m_product;
		private readonly ILoggerFactory m_loggerFactory;
		private IFeatureCache m_featureCache;

		// create required feature cache
		private static IFeatureCache CreateFeatureCache()
		{
			var pref = PreferencesService.getPreferences("calnera.vision4d.plugin.FeatureProvider").getPreferencesNode("FeatureCache");
			bool disabled = pref.getBoolean("disabled", false);
			// Writing the value back stores the default in preferences, so the switch exists there
			// for editing.
			pref.setBoolean("disabled", disabled);

			if (!disabled)
				return new DocumentFeatureCache(DocumentHandler);
			else
				return null;
		}

		// import features after loading a document.
		private void OnDocumentHandler_DocumentOpened(object sender, global::calnera.browser.DocumentEventArgs e)
		{
			try
			{
				var store = e.Document.GetObjectStoreFactory(useAnalysis: false);
				// On servers name conflicts are ignored; elsewhere a null resolver is passed.
				IConflictResolver resolver = m_product.IsServer ? new IgnoreNameConflictResolver() : null;
				FeatureImportExport.ImportStoredFeatures(store, resolver);
			}
			catch (Exception ex)
			{
				// A failed import is logged, so opening the document continues.
				var logger = LogManager.GetLogger<FeatureRegistryService>();
				logger.Error("Import stored features failed.", ex);
			}
		}
		#endregion
	}
}

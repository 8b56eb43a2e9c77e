/*
 * Stores the features selected in its settings persistently on the objects of its single input.
 * The work is delegated to a PersistentFeatureCreator, built from a feature registry and a factory
 * that turns object-store commands into persistent-feature commands. The internal constructor lets
 * other registries and factories be supplied. Run turns any exception into an error result
 * carrying its message. The feature id methods let callers list the referenced features and remap
 * their ids.
 */
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace calnera.analysisoperations.store {

	[Operation(Id,
		Name = OperationName,
		IsExperimentalOperation = true,
		CategoryId = "operation.category.export",
		HelpId = 1051,
		Description = "Stores features persistently in the ObjectStore.")]
	public class PersistentFeaturesOperation : Operation, IFeatureMemberReferenceOperation, IFeatureOperation {

		public const string Id = "calnera.analysis.store.PersistentFeatures";

		private const string OperationName = "Store Persistent Features";

		public PersistentFeaturesOperation(OperationDescriptor descriptor)
			: this(descriptor,
				  FeatureRegistry.Instance,
				  commands => new DefaultPersistentFeatureCommands(commands))
		{ }

		private readonly PersistentFeatureCreator creator;

		public PersistentFeaturesSettings Settings { get; set; } = new PersistentFeaturesSettings();

		internal PersistentFeaturesOperation(
			OperationDescriptor descriptor,
			IFeatureRegistry featureRegistry,
			Func<IObjectStoreCommands, IPersistentFeatureCommands> persistentFeatureOperationsFactory)
			: base(descriptor)
		{

			creator = new PersistentFeatureCreator(featureRegistry, persistentFeatureOperationsFactory);
			CreateInputPort("Objects", StorageType.Object);
		}

		/// <summary>
		/// A missing storage or a port with no tag identifiers throws inside the try block and so
		/// comes back as an error result.
		/// </summary>
		public override OperationResult Run(IProgressMonitor monitor) {
			try {
				creator.CreatePersistentFeatures(
					GetInputStorageOrThrow(),
					Settings.Features,
					GetObjectTagName(),
					monitor);
			}
			catch (Exception e) {
				return OperationResult.Error(e.Message);
			}
			return OperationResult.Ok();
		}

		protected virtual string GetObjectTagName() {
			// Only the first tag identifier of the primary input port is used.
			return GetPrimaryInputPort().GetObjectTagIdentifiers().First().Name;
		}

		protected virtual ObjectStorage GetInputStorageOrThrow() {
			var storage = GetInputStorage<ObjectStorage>(0);
			if (storage == null) {
				throw new InvalidOperationException("Missing input storage.");
			}

			return storage;
		}

		public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler) {
			Settings = LoadJsonSettings(
				json,
				errorHandler,
				() => new PersistentFeaturesSettings());
		}

		public override void SaveSettings(XmlElement element, SerializationContext context) {
			element.InnerText = JsonConvert.SerializeObject(Settings);
		}

		public IEnumerable<string> GetFeatureIds() {
			return Settings.Features?.Select(f => f.FeatureDescriptorId) ?? Enumerable.Empty<string>();
		}

		public IEnumerable<FeatureMemberReference> GetFeatureMemberReferences() {
			return Settings.Features ?? Enumerable.Empty<FeatureMemberReference>();
		}

		/// <summary>
		/// Ids found in the mapping are replaced on copies of the references, and the others are
		/// kept. With mapping {"a": "b"}, a feature with id "a" becomes a copy with id "b". The
		/// whole settings record is replaced, with only Features set.
		/// </summary>
		void IFeatureOperation.UpdateFeatures(Dictionary<string, string> featureMapping) {
			if (Settings.Features == null) {
				return;
			}

			Settings = new PersistentFeaturesSettings {
				Features = Settings.Features.Select(feature =>
					featureMapping.TryGetValue(feature.FeatureDescriptorId, out var featureId)
						? feature with { FeatureDescriptorId = featureId }
						: feature).ToArray(),
			};
		}

		public override OperationResult Configure() {
			var result = base.Configure();
			if (result.IsError) {
				return result;
			}

			// Null and an empty list are both rejected.
			if (Settings.Features is not { } features || !features.Any()) {
				return OperationResult.Error("No features are selected in PersistentFeaturesOperation.");
			}

			return OperationResult.Ok();
		}

	}

}

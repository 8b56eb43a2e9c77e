/*
 * Declares the contracts through which analysis code reaches its host application. A builder
 * gathers the site, extension providers, logger factory, meshing and preferences, and Build
 * produces a core that exposes them together. The site interface covers document access and
 * locking, object stores, commands and their undo, and raising change notifications. Extension
 * providers register operation descriptors or operation types into a registry that lists them by
 * id and by category. Usage log entries record an operation run's outcome and attached data, and
 * can return it as JSON.
 */
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Threading;

namespace calnera.analysis
{
	public enum AnalysisJobResult { None, Canceled, Failed, Successful }

	/// <summary>
	/// The underlying type is int and Default is the first member, so an uninitialised value is
	/// Default (0) and the others run from VeryLow (1) to VeryHigh (5).
	/// </summary>
	public enum AnalysisMeshQuality : int { Default, VeryLow, Low, Medium, High, VeryHigh };

	/// <summary>
	/// Each Use method returns the builder so the calls can be chained before a single Build.
	/// </summary>
	public interface IAnalysisBuilder
	{
		IAnalysisBuilder UseAnalysisHost(IAnalysisSite site);

		IAnalysisBuilder UseOperationProviders(IEnumerable<AnalysisExtensionProvider> providers);

		IAnalysisBuilder UseLoggerFactory(ILoggerFactory loggerFactory);

		IAnalysisBuilder UseMeshing(IAnalysisMeshing meshing);

		IAnalysisBuilder UsePreferences(IAnalysisPreferences preferences);

		IAnalysisCore Build();
	}

	public interface IAnalysisCore
	{
		IAnalysisSite Site { get; }

		AnalysisExtensionRegistry ExtensionRegistry { get; }

		IAnalysisMeshing Meshing { get; }

		ILoggerFactory LoggerFactory { get; }

		IAnalysisPreferences Preferences { get; }
	}

	public interface IAnalysisMeshing
	{
		int MaxParallelMeshCount { get; }

		/// <summary>
		/// The cancellation token lets a caller stop building a single segment's mesh.
		/// </summary>
		Mesh CreateMesh(SegmentObject segment, Scaling3D scaling, Translation3D translation, AnalysisMeshOptions options, CancellationToken cancellation);

		void Publish(IDocument document, bool useAnalysis, IEnumerable<long> objectIds, AnalysisMeshQuality quality, IProgressMonitor monitor);

		/// <summary>
		/// The bool result reports whether the export succeeded, and splitByTimePoint asks for the
		/// output to be separated per time point.
		/// </summary>
		bool Export(string filename, IDocument document, IImage5D image, bool useAnalysis, IEnumerable<long> objectIds, AnalysisMeshOptions options, bool splitByTimePoint, IProgressMonitor monitor);
	}

	public interface IAnalysisPreferences
	{
		/// <summary>
		/// T must be a reference type with a parameterless constructor, so an instance of it can
		/// always be created.
		/// </summary>
		T GetPreferences<T>() where T : class, new();
	}

	public interface IAnalysisSite
	{
		IErrorHandler ErrorHandler { get; }

		/// <summary>
		/// The lock is returned as an IDisposable, so callers end it by disposing the handle,
		/// typically in a using block.
		/// </summary>
		IDisposable AcquireDocumentLock(IDocument document, string label);

		void AddStoredFeature(IDocument document, StoredFeatureDescriptor featureDescriptor, bool useAnalysis);

		void AddStoredFeature(IDocument document, IObjectStoreFactory objectStore, StoredFeatureDescriptor featureDescriptor, bool useAnalysis);

		/// <summary>
		/// MaybeNull marks that no document may be found for the path, so callers must check the
		/// result for null.
		/// </summary>
		[return: MaybeNull]
		IDocument GetDocumentForFile(string filePath, bool readOnly);

		string GetNewDocumentDirectory(IDocument sourceDocument);

		IDocument CreateTemporaryDocument(StackDescription stackDescr);

		IDocument CreateDocument(string filename, StackDescription stackDescr);

		IUsageLogEntry CreateUsageLogEntry(OperationDescriptor operation);

		void ReleaseTemporaryDocument(IDocument document);

		void ResetBehaviors(IDictionary<string, string> behaviors);

		IReadOnlyList<BehaviorInfo> GetBehaviors();

		IObjectStoreFactory GetObjectStoreFactory(IDocument document, bool useAnalysis);

		/// <summary>
		/// Besides the new scope image, the out command is what a caller can later hand to
		/// RevertCommand to undo the addition.
		/// </summary>
		IImage5D AddScope(IDocument document, string name, PixelBounds bounds, PixelType pixelType, out IAnalysisCommand command);

		IAnalysisCommand InsertChannels(IDocument document, IImage5D image, int channelOffset, int insertCount);

		/// <summary>
		/// One overload reverts through the operation adapter and the other through the document;
		/// allowCancel decides whether the user may abort the revert.
		/// </summary>
		bool RevertCommand(IErrorHandler errorHandler, OperationAdapter operationAdapter, IAnalysisCommand command, bool allowCancel);

		bool RevertCommand(IErrorHandler errorHandler, IDocument document, IAnalysisCommand undoCommand, bool allowCancel);

		IAnalysisCommand CreateAndExecuteCommand(OperationAdapter operationAdapter);

		IAnalysisCommand CreateVoxelResult(VoxelStorage inputStorage, VoxelStorage outputStorage, bool outputIsNewFile, IProgressMonitor monitor);

		/// <summary>
		/// Listeners are added and removed per document; the same delegate instance has to be
		/// passed to RemoveScopeRemovingListener to unregister it.
		/// </summary>
		void AddScopeRemovingListener(IDocument document, Action<IImage5D> listener);

		void RemoveScopeRemovingListener(IDocument document, Action<IImage5D> listener);

		void RaiseRegionModified(IDocument document, IImage5D image, int t, int z, Rectangle region);


		void RaiseChannelSettingsChanged(IDocument document, IImage5D image, int sourceChannelIndex);

		void RaiseObjectsAdded(IDocument document, long[] objectIds, bool useAnalysis);

		void RaiseObjectsAdded(IDocument document, long[] objectIds, bool useAnalysis, int t);

		void RaiseObjectsChanged(IDocument document, long[] objectIds, bool useAnalysis);

		/// <summary>
		/// BeginObjectUpdate and EndObjectUpdate form a pair that brackets a batch of object
		/// changes for the same document and useAnalysis flag.
		/// </summary>
		void BeginObjectUpdate(IDocument document, bool useAnalysis);

		void EndObjectUpdate(IDocument document, bool useAnalysis);

		void RaiseObjectsDeleted(IDocument document, long[] objectIds, bool useAnalysis);

		void RaiseObjectStyleRuleChanged(IDocument document, bool useAnalysis);

		void RaiseObjectsReset(IDocument document, bool useAnalysis);

		void SaveDocument(IDocument document);

		void RaiseObjectsTagsChanged(IDocument document, long[] objectIds, bool useAnalysis);

		void RaiseAggregationStoreChanged(IDocument document, long runId, long regionId);

		IAnalysisCommand StoreObjects(IDocument document, long[] addedObjectIds, StyleRule[] addedStyleRules);

		bool IsDocumentOpen(string filename);

		// returns null or the document open in read only mode
		IDocument? TryOpenDocument(string path, bool openDocumentReadOnly);

		string GetProductName();

		long GetAvailableMemory();
	}

	public interface ISyncedPreferences
	{
		event EventHandler? SyncRequested;

		void RequestSync();
	}

	/// <summary>
	/// Disposable, so an entry is closed by disposing it after one of SetCanceled, SetFailed or
	/// SetFinished has marked the outcome.
	/// </summary>
	public interface IUsageLogEntry : IDisposable
	{
		void AddData(object data);

		void SetCanceled();

		void SetFailed();

		void SetFinished();

		JObject GetEventDataAsJson();
	}

	#region AnalysisExtensionProvider/ AnalysisExtensionRegistry

	/// <summary>
	/// A provider receives the registry and adds its operations to it through RegisterOperation.
	/// </summary>
	public interface AnalysisExtensionProvider
	{
		void RegisterAnalysisExtensions(AnalysisExtensionRegistry analysisRegistry);
	}

	public interface AnalysisExtensionRegistry
	{
		void RegisterOperation(OperationDescriptor descriptor);
		/// <summary>
		/// Operations can be registered either by a ready descriptor or by their Type.
		/// </summary>
		void RegisterOperation(Type operationType);

		OperationDescriptor GetOperationDescriptor(string id);

		OperationDescriptor[] Operations { get; }

		OperationDescriptor[] GetOperations(OperationCategory category);

		ICollection<OperationCategory> Categories { get; }
	}

	#endregion
}

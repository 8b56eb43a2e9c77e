using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.units;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Design;
using System.Threading;

namespace calnera.analysis.core
{
	/// <summary>
	/// unknown is 0 and so the default of an unset field.
	/// </summary>
	public enum AnalysisExceptionType { unknown, filePathTooLong }

	public enum BorderHandlingMode { None, Zero, Nearest, ZERO = Zero /* the tracing settings' jobs (100) */ }

	/// <summary>
	/// ORIGINAL is 0 and so the default value.
	/// </summary>
	public enum ColorMode { ORIGINAL, RANDOM, CUSTOM, MULTICLASS, NONE, TRACK, BYCOMPONENT, PerTag = CUSTOM /* the spine tracer (092): one colour for its output tag */, ColorInColor = ORIGINAL, Indexed = BYCOMPONENT /* the tracing settings (100): segments in their traces' colours; spines by trace component */ }

	public interface IBatchAnalysisItem
	{
		void AdaptPipeline(Pipeline pipeline);

		IDocument GetCurrentDocument();

		string ItemDescription { get; }
	}

	public interface IPlaneWiseOperation
	{
		event EventHandler? PlaneWiseSettingsChanged;

		bool CanPerformIn2D { get; }
		bool CanPerformIn3D { get; }

		bool PerformPlaneWise { get; set; }

		bool ExecutesIn3D(Extent extent);
	}

	public interface IDeprecatedOperation
	{
		bool IsDeprecated { get; }

		bool IsUnsupported { get; }
	}

	public interface ILockable
	{
		bool Lock();

		void Unlock();

		bool IsLocked { get; }
	}

	public interface IRenameChannelsOperation
	{
		string ChannelNamePattern { get; }
		bool CreateNewChannels { get; set; }
		bool CanOverrideOriginalChannels { get; }
	}

	public interface IFeatureFilterOperation
	{
		void SetFeature(int featureIndex, IFeatureDescriptor<IFeature> featureDescriptor, int valueIndex);
		void SetFeatureValue(int featureIndex, UnitValue unitValue);
		/// <summary>
		/// Both are ref parameters, so callers must assign them before the call; an implementation
		/// may leave them unchanged.
		/// </summary>
		void GetFeature(int featureIndex, ref IFeatureDescriptor<IFeature>? featureDescriptor, ref int valueIndex);
		string GetFeatureTagValue(int featureIndex);
		int GetFeatureCount();
		void Initialize(IFeatureDescriptor<IFeature> featureDescriptor, int valueIndex, object value);
	}

	/// <summary>
	/// Obsolete: any use raises a compiler warning. Both interfaces derive from IFeatureOperation,
	/// so code that uses only its members works with either.
	/// </summary>
	[Obsolete("Switch to IFeatureMemberReferenceOperation instead")]
	public interface IFeatureValueReferenceOperation : IFeatureOperation
    {
        IEnumerable<FeatureValueReference> GetFeatureReferences();
    }

	public interface IFeatureMemberReferenceOperation : IFeatureOperation
	{
		IEnumerable<FeatureMemberReference> GetFeatureMemberReferences();
	}

	public interface IFeatureOperation
	{
		IEnumerable<string> GetFeatureIds();
		void UpdateFeatures(Dictionary<string, string> featureMapping);
	}

	public interface IObjectTransform
    {
        void Apply(StorageObject storageObject, ObjectTagIdentifier tag);
    }

	#region Operation.ScriptingSupport

	/// <summary>
	/// Optional Operation.ScriptingSupport additional Operation settings support for scripting.
	/// Provides support for using Operation settings via pipelin script settings calls.
	/// </summary>
	public interface IOperationScriptingSupport
	{
		/// <summary>
		/// Fills the caller's collection instead of returning a new one.
		/// </summary>
		void EnumerateProperties(Operation operation, System.Collections.Generic.ICollection<string> names);

		bool HasProperty(Operation operation, string name);

		bool CanReadProperty(Operation operation, string name);
		bool CanWritePropeprty(Operation operation, string name);

		System.Type GetPropertyType(Operation operation, string name);

		object GetPropertyValue(Operation operation, string name);
		void SetPropertyValue(Operation operation, string name, object value);
	}

	#endregion

	#region Operation.ObjectStoreOperation

	public interface IObjectStoreOperation
	{
		bool StoresObjects { get; }

		string GetStoreTag();

		#region temporary storage

		string ObjectFilePath { get; set; }

		long? ObjectScopeId { get; set; }

		string[] TagsToAdd { get; set; }

		#endregion
	}

	#endregion

	public interface IReadOnlyExtent
	{
		Bounds4D CompleteBounds { get; } // P: 3D volume, T: Time series, C: all acquired channels, Z:

		Bounds4D CroppedBounds { get; } // P: 2D plane or 3D volume, T: one time point or time range O, C: a subset of channels, default all channels, Z:

		calnera.ImageAbstraction.PixelSize PixelSize { get; }

		ChannelIdentifier[] Channels { get; }

		ObjectTagIdentifier[] ObjectTags { get; }
	}
}

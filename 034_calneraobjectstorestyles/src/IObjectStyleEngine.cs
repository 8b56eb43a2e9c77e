using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using calnera.ImageAbstraction;

namespace calnera.objectstore.styles
{
	public interface IEngineRule
	{
		bool Apply(RuleContext context, StorageObject obj,
			ObjectStyle style,
			CancellationToken token);

		RuleRefreshFlags RefreshFlags { get; }
	}

	/// <summary>
	/// A rule that can also be offered as a preview, with a name, action id and icon.
	/// </summary>
	public interface IPreviewEngineRule : IEngineRule
	{
		string Name { get; }

		string ActionId { get; }

		Image Icon { get; }
	}

	[Flags]
	public enum RuleRefreshFlags
	{
		/// <summary>
		/// Because this is 0, Enum.HasFlag(None) is true for every value and cannot detect an empty
		/// set.
		/// </summary>
		None = 0,
		PixelSize = 1 << 0,
		ImageData = 1 << 1,
		/// <summary>
		/// Combines both triggers (value 3), so a rule with this flag matches either check.
		/// </summary>
		OtherObjects = PixelSize | ImageData,
		Scale = PixelSize,
		Content = ImageData,
		FlagsNone = None, ChannelValueData = ImageData, WorldChain = PixelSize, // the names the object classification rules (071) use; the world chain carries the pixel size
	}


	public interface IObjectStyleEngine : IDisposable
	{
		IDocument Document { get; }

		IImage5D ImageSet { get; }

		bool UseAnalysis { get; }

		/// <summary>
		/// Is invoked when styles for given objects have changed
		/// </summary>
		event EventHandler<ObjectStyleEventArgs> StylesChanged;

		/// <summary>
		/// Is invoked when style preview changed
		/// </summary>
		event EventHandler PreviewChanged;

		/// <summary>
		/// Is invoked when new styles were requested and when these have been cached
		/// </summary>
		event EventHandler<ObjectStyleEventArgs> StylesCached;

		string[] StylePropertiesToResolve { get; set; }

		IPreviewEngineRule Preview { get; set; }

		RuleContext CreateContext();

		void SetSource(IDocument document, IImage5D image, bool useAnalysis);

		bool TryGetStyles(IEnumerable<long> objIds, out IObjectStyleMap styles);

		ObjectStyle GetStyle(long objId, CancellationToken token);
	}

	public interface IObjectStyleEngineFactory
	{
		IObjectStyleEngine Create();
	}
}

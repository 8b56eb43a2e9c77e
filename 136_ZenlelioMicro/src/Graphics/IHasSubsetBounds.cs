/*
 * Advanced interface with settable subset bounds and a flag for default positioning.
 */
using global::System.ComponentModel;

namespace Zenlelio.Micro.Graphics
{
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public interface IHasSubsetBounds
	{
		global::Zenlelio.Micro.Imaging.SubsetBounds ActualSubsetBounds { get; set; }

		bool SetDefaultPosition { get; set; }
	}
}

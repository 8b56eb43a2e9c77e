/*
 * Switch for whether an element uses ROI bounds.
 */
using global::System.ComponentModel;

namespace Zenlelio.Micro.Graphics
{
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public interface IHasRoiBounds
	{
		bool UseRoiBounds { get; set; }
	}
}

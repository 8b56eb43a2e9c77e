/*
 * Internal advanced interface exposing a settable WPF point collection.
 */
using global::System.ComponentModel;
using global::System.Windows.Media;

namespace Zenlelio.Micro.Graphics
{
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	internal interface IHasPoints
	{
		PointCollection Points { get; set; }
	}
}

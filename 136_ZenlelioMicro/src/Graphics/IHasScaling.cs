/*
 * Advanced interface giving an element a settable document scaling.
 */
using global::System.ComponentModel;
using global::Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Graphics
{
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public interface IHasScaling
	{
		Scaling Scaling { get; set; }
	}
}

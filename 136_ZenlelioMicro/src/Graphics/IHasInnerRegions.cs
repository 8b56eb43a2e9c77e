/*
 * Advanced interface returning the point collections of inner regions.
 */
using global::System.Collections.Generic;
using global::System.ComponentModel;

namespace Zenlelio.Micro.Graphics
{
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public interface IHasInnerRegions
	{
		IList<ObservablePointCollection> GetInnerRegionsPoints();
	}
}

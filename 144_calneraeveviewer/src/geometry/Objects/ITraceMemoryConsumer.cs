/*
 * Contract with a single query that tells whether the implementer holds any traces.
 */
namespace calnera.eveviewer.geometry.Objects
{
	public interface ITraceMemoryConsumer
	{
		bool HasTraces();
	}
}

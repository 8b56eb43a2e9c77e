namespace calnera.analysis.core
{
	/// <summary>
	/// An operation that computes features of its own (distances, compartments, ...); the pipeline
	/// panel collects their ids through <see cref="IFeatureOperation.GetFeatureIds"/>.
	/// </summary>
	public interface IFeatureProviderOperation : IFeatureOperation
	{
	}
}

/*
 * Lets an object hand out an adapter of a requested reference type.
 */
namespace calnera.ImageAbstraction
{

	public interface IAdaptable
	{
		T GetAdapter<T>() where T : class;
	}
}

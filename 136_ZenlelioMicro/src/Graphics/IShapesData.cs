/*
 * Shape data exposing a cursor that walks its shape groups.
 */
namespace Zenlelio.Micro.Graphics
{
	public interface IShapesData
	{
		IAccessElements<IShapes> ShapesCollection { get; }
	}
}

/*
 * Direction of a change, Ascending (0) or Descending (1).
 */
namespace Zenlelio.Micro.Graphics
{
	public enum ChangeDirection
	{
		Ascending = 0,
		Descending = 1
	}
}

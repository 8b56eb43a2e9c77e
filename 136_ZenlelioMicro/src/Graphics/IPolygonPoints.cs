/*
 * Polygon point data, copied into an array or locked then unlocked.
 */
using global::System.Windows;

namespace Zenlelio.Micro.Graphics
{
	public interface IPolygonPoints
	{
		bool GetPoints(ref Point[] p, ref int count);

		bool LockData(ref nint ptr, ref int size);

		bool UnlockData(nint ptr, int size);
	}
}

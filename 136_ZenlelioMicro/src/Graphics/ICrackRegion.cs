/*
 * Crack-coded region from a start point; data is copied out or locked, then unlocked.
 */
using global::System.Windows;

namespace Zenlelio.Micro.Graphics
{
	public interface ICrackRegion
	{
		Point StartPosition { get; }

		bool GetCracks(ref ushort[] p, ref int count, Rect viewPort, Size scale);

		bool LockData(ref nint ptr, ref int size, ref int cracksCount);

		bool UnlockData(nint ptr, int size);
	}
}

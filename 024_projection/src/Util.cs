using System.Collections;
using calnera.ImageAbstraction;
using calnera.browser;
using System.Drawing;
using System.Collections.Generic;


namespace projection
{
	internal partial class Util
	{
		/// <summary>
		/// Fill the result with the maximum possible values. This helps us
		/// to calculate easily the minimum of all pixels given inside the
		/// plane. Min of max values. We are talking only about comparison.
		/// </summary>
		public static void FillMaxData(IImage5D scopeBase, int channel)
		{
			if (scopeBase != null)
			{
				Rectangle rect = scopeBase.Bounds.Bounds2D;
				// Empty planes or a target with no planes have nothing to fill.
				if (rect.Width != 0 && rect.Height != 0 && scopeBase.Bounds.SizeZ != 0)
				{
					Size tileSize = new Size(1024, 1024);
					TilingStrategy tilingStrategy = new TilingStrategy(rect, tileSize);

					System.Collections.Generic.IEnumerator<Rectangle> enumerator = tilingStrategy.GetEnumerator();
					try
					{
						while (enumerator.MoveNext())
						{
							Rectangle bounds = enumerator.Current;
							int frame = 0;
							while (frame < scopeBase.Bounds.SizeT)
							{
								int plane = 0;
								while (plane < scopeBase.Bounds.SizeZ)
								{
									// Every frame and plane of the channel is filled, not just the
									// ones a single projection will touch.
									FillMaxChannelData(scopeBase, bounds, frame, plane, channel);
									plane = plane + 1;
								}
								frame = frame + 1;
							}
						}
					}
					finally
					{
						if (enumerator != null)
						{
							enumerator.Dispose();
						}
					}
				}
			}
		}

		private static bool checkPlaneFrame(IImage5D scope, int plane, int frame)
		{
			if (frame >= scope.Bounds.SizeT)
			{
				return false;
			}
			// The plane count can differ by frame, so a plane index is checked against its own
			// frame's depth.
			return plane < scope.GetSizeZ(frame);
		}
	}
}

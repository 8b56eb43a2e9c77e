/*
 * Computes a 3D convex hull of a voxel mask by stitching together 2D hulls of consecutive planes.
 * Each slice is the 2D hull of two neighbouring planes, placed at half-integer z and split into
 * four sides at its extreme points. For each side, a sweep polyline starts at the bottom slice of
 * a block and advances by adding triangles to points of higher slices, dropping points that end up
 * inside. Blocks double in height per step, and each step keeps only the points that lay on the
 * previous step's surfaces, until one block spans all slices. The end slices are then capped and
 * the triangles turned into a vertex-adjacency hull.
 */
using calnera.objectstore.geometry;
using calnera.objectstore.math;
using Point3D = calnera.objectstore.math.Point3D;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace calnera.objectstore.regionmask
{
	public class RegionMask3DToConvexHullBuilder
	{
		static double[] DefaultPixelSize = new double[] { 1, 1, 1 };

		private static readonly double Epsilon = 1e-8;

		private static readonly int MinimumStepSize = 8;

		/// <summary>
		/// Writes the hull as OBJ text: vertices first, then each triangle's centroid as an extra
		/// vertex, then one line element per adjacency with 1-based indices. Centroids come after
		/// the hull points, so the line indices still refer to hull points.
		/// </summary>
		internal static string ExportObj(ConvexHull3D hull)
		{
			var stringBuilder = new StringBuilder();
			foreach (var point in hull.Points)
			{
				stringBuilder.AppendLine($"v {point.X} {point.Y} {point.Z}");
			}
			foreach (var triangle in hull.GetTriangles())
			{
				var middle = Point3D.AddElementWise(triangle.Points[0], Point3D.AddElementWise(triangle.Points[1], triangle.Points[2])) / 3.0;
				stringBuilder.AppendLine($"v {middle.X} {middle.Y} {middle.Z}");
			}

			for (int p = 0; p < hull.Points.Count; p++)
			{
				foreach (var v in hull.AdjacencyList[p])
				{
					stringBuilder.AppendLine($"l {p+1} {v+1}");
				}
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Writes the sweep as OBJ vertices plus a single polyline through them in order.
		/// </summary>
		internal static string ExportSweep(List<Point3DWithIndex> sweep)
		{
			var stringBuilder = new StringBuilder();
			foreach (var point in sweep)
			{
				stringBuilder.AppendLine($"v {point.X} {point.Y} {point.Z}");
			}
			stringBuilder.Append("l ");
			for (int i = 0; i < sweep.Count; i++)
			{
				stringBuilder.Append($"{i + 1} ");
			}
			return stringBuilder.ToString();
		}

		public static ConvexHull3D GetConvexHull(RegionMask3D regionMask, CancellationToken token)
		{
			return GetConvexHull(regionMask, [1.0, 1.0, 1.0], token);
		}

		/// <summary>
		/// Returns null for a null mask or on cancellation, and an empty hull when there are no
		/// voxels. pixelSize needs at least three entries, and scaling applies only when one of
		/// them differs from 1. Example: {0.5, 0.5, 2} maps (4, 6, 3.5) to (2, 3, 7).
		/// </summary>
		public static ConvexHull3D GetConvexHull(RegionMask3D regionMask, double[] pixelSize, CancellationToken token)
		{
			if (regionMask == null)
			{
				return null;
			}
			if (regionMask.GetVoxelCount() == 0)
			{
				return new ConvexHull3D();
			}

			var result = GetConvexHullCore(regionMask, token);
			if (result == null)
			{
				return null;
			}

			if (pixelSize != null &&
				pixelSize.Any(size => size != 1))
			{
				for (int i = 0; i < result.Points.Count; i++)
				{
					var point = result.Points[i];
					result.Points[i] = new Point3D(
						point.X * pixelSize[0],
						point.Y * pixelSize[1],
						point.Z * pixelSize[2]);
				}
			}
			return result;
		}

		private static ConvexHull3D GetConvexHullCore(RegionMask3D regionMask, CancellationToken token)
		{
			Get2DConvexHulls(regionMask, token, out var convexHulls, out var convexHullExtremas);
			if (token.IsCancellationRequested)
			{
				return null;
			}

			var state = new ConvexHull3DState();
			state.Axes = [ConvexityAxis.YPositive, ConvexityAxis.XPositive, ConvexityAxis.YNegative, ConvexityAxis.XNegative];
			state.Subset = new ConvexSubset(convexHulls, convexHullExtremas);
			state.ConvexHulls = convexHulls;
			state.Extremas = convexHullExtremas;
			state.SideCrossingTriangles = new List<Triangle3DWithIndex>[4];
			// With -1 here, the first step's LastMinimumRun is 0, which matches the default Run of
			// every point, so every point is a candidate at first.
			state.CurrentMinimumRun = -1;
			foreach (var step in GetZStepSizes(convexHulls.Length))
			{
				if (token.IsCancellationRequested)
				{
					return null;
				}
				// Intermediate steps collect the surviving points per side and slice. The last
				// step (step >= slice count, a single block) collects the final triangles.
				if (step < convexHulls.Length)
				{
					state.Triangles = new ConvexSubset(convexHulls.Length);
				}
				else
				{
					state.Triangles = new TriangleContainer();
				}
				// Candidates in this step are points stamped since the first run of the previous
				// step; CurrentMinimumRun marks where this step's runs begin.
				state.LastMinimumRun = state.CurrentMinimumRun + 1;
				state.CurrentMinimumRun = state.Run;
				state.Z1 = 0;
				while (state.Z1 < convexHulls.Length)
				{
					// Blocks are [Z1, Z2), and the last one is clipped to the slice count.
					// Example: 20 slices with step 8 give [0,8), [8,16) and [16,20).
					state.Z2 = Math.Min(convexHulls.Length, state.Z1 + step);

					GetConvexHull(state, token);

					state.Z1 += step;
				}
				// The points found on this step's block surfaces become the subset the next step
				// tests against.
				state.Subset = state.Triangles as ConvexSubset;
			}

			if (token.IsCancellationRequested)
			{
				return null;
			}

			// The last step always uses TriangleContainer, because GetZStepSizes ends with a size
			// at least as large as the slice count.
			var triangles = ((TriangleContainer)state.Triangles).Triangles;

			// Caps the lowest and highest slices with opposite winding.
			Triangulate(triangles, convexHulls[0], true);
			Triangulate(triangles, convexHulls.Last(), false);

			return RecreateAdjacencies(triangles);
		}

		/// <summary>
		/// Returns powers of two from MinimumStepSize up to the first one at least as large as
		/// length: 20 gives 8, 16, 32, and 5 gives just 8.
		/// </summary>
		private static int[] GetZStepSizes(int length)
		{
			var steps = new List<int>();
			int size = MinimumStepSize / 2;
			do
			{
				size = size * 2;
				steps.Add(size);
			} while (size < length);
			return steps.ToArray();
		}

		private static void GetConvexHull(ConvexHull3DState state, CancellationToken token)
		{
			// A one-slice block has no sweep: its side points are only copied into the subset with
			// fresh run stamps, so the next step sees them.
			if (state.Z1 == state.Z2 - 1)
			{
				var container = state.Triangles as ConvexSubset;

				for (int side = 0; side < 4; side++)
				{
					state.Run++;

					for (int i = state.Extremas[side][state.Z1]; i <= state.Extremas[side + 1][state.Z1]; i++)
					{
						var point = state.ConvexHulls[state.Z1][i];

						container.Points[side][point.ZIndex].Add(point);
						point.Run = state.Run;
					}
				}

				return;
			}

			// Side-crossing triangles are shared only by the four sides of this block.
			for (int i = 0; i < 4; i++)
			{
				state.SideCrossingTriangles[i] = new List<Triangle3DWithIndex>();
			}

			for (int side = 0; side < 4; side++)
			{
				if (token.IsCancellationRequested)
				{
					return;
				}

				state.Side = side;
				state.NormalDirection = state.Axes[side];

				state.Run++;

				state.Sweep = new List<Point3DWithIndex>();

				// The sweep starts as the bottom slice's points for this side, in reverse index
				// order.
				for (int i = state.Extremas[state.Side + 1][state.Z1]; i >= state.Extremas[state.Side][state.Z1]; i--)
				{
					var point = state.ConvexHulls[state.Z1][i];

					state.Sweep.Add(point);
					point.Run = state.Run;
				}

				int triangleCount;
				// Repeats until a full pass adds no triangle, because an insertion can open up
				// edges for points tried earlier.
				do
				{
					if (token.IsCancellationRequested)
					{
						return;
					}

					triangleCount = state.Triangles.Count;
					PerformSweep(state, token);
				} while (triangleCount != state.Triangles.Count);
			}
		}

		/// <summary>
		/// Tries each candidate point of the higher slices in slice order. The first sweep edge
		/// that forms a valid triangle with the point gets that triangle, the point is inserted
		/// into that edge and nearby ears are closed. Each added triangle that touches a boundary
		/// of this side is also recorded for the side sharing that boundary.
		/// </summary>
		private static void PerformSweep(ConvexHull3DState state, CancellationToken token)
		{
			for (int z = state.Z1 + 1; z < state.Z2; z++)
			{
				if (token.IsCancellationRequested)
				{
					return;
				}
				for (int i = state.Extremas[state.Side][z]; i <= state.Extremas[state.Side + 1][z]; i++)
				{
					var point = state.ConvexHulls[z][i];
					// A point qualifies if it was stamped since the previous step began and not
					// yet used in this side's run; setting Run below stops it from being added
					// twice.
					if (point.Run >= state.LastMinimumRun && point.Run < state.Run)
					{
						int index = GetFirstValidTriangle(state, point);
						if (index != -1)
						{
							point.Run = state.Run;

							var p1 = state.Sweep[index + 1];
							var p2 = state.Sweep[index];

							state.Triangles.AddTriangle(state, p1, p2, point);
							if (IsExtrema(state, p1, true) || IsExtrema(state, p2, true) || IsExtrema(state, point, true))
							{
								state.SideCrossingTriangles[(state.Side + 1) % 4].Add(new Triangle3DWithIndex(new[] { p1, p2, point }));
							}
							else if (IsExtrema(state, p1, false) || IsExtrema(state, p2, false) || IsExtrema(state, point, false))
							{
								state.SideCrossingTriangles[state.Side].Add(new Triangle3DWithIndex(new[] { p1, p2, point }));
							}

							int insert = index + 1;
							state.Sweep.Insert(insert, point);
							FinishIntermediateTrianglesOnSweep(state, insert);
						}
					}
				}
			}
		}

		/// <summary>
		/// After an insertion at index, tests two ears: first the point after the new one, using
		/// its neighbours, then the new point itself. A passing ear adds its triangle and drops its
		/// middle point from the sweep. In the second case index moves back, so the next round
		/// looks at the new point's left neighbour. The loop stops once neither ear passes.
		/// </summary>
		private static void FinishIntermediateTrianglesOnSweep(ConvexHull3DState state, int index)
		{
			bool removedPoint;
			do
			{
				removedPoint = false;
				if (index >= 0 && index + 2 < state.Sweep.Count)
				{
					var p1 = state.Sweep[index + 1];
					var p2 = state.Sweep[index];
					var p3 = state.Sweep[index + 2];
					if (CheckTriangle(state, p1, p2, p3))
					{
						state.Triangles.AddTriangle(state, p2, p3, p1);
						if (IsExtrema(state, p2, true) || IsExtrema(state, p3, true) || IsExtrema(state, p1, true))
						{
							state.SideCrossingTriangles[(state.Side + 1) % 4].Add(new Triangle3DWithIndex(new[] { p2, p3, p1 }));
						}
						else if (IsExtrema(state, p2, false) || IsExtrema(state, p3, false) || IsExtrema(state, p1, false))
						{
							state.SideCrossingTriangles[state.Side].Add(new Triangle3DWithIndex(new[] { p2, p3, p1 }));
						}

						state.Sweep.Remove(p1);
						removedPoint = true;
					}
				}
				if (!removedPoint && index > 0 && index + 1 < state.Sweep.Count)
				{
					var p1 = state.Sweep[index];
					var p2 = state.Sweep[index - 1];
					var p3 = state.Sweep[index + 1];
					if (CheckTriangle(state, p1, p2, p3))
					{
						state.Triangles.AddTriangle(state, p2, p3, p1);
						if (IsExtrema(state, p2, true) || IsExtrema(state, p3, true) || IsExtrema(state, p1, true))
						{
							state.SideCrossingTriangles[(state.Side + 1) % 4].Add(new Triangle3DWithIndex(new[] { p2, p3, p1 }));
						}
						else if (IsExtrema(state, p2, false) || IsExtrema(state, p3, false) || IsExtrema(state, p1, false))
						{
							state.SideCrossingTriangles[state.Side].Add(new Triangle3DWithIndex(new[] { p2, p3, p1 }));
						}

						state.Sweep.Remove(p1);
						removedPoint = true;
						index--;
					}
				}
			} while (removedPoint);
		}

		/// <summary>
		/// Returns the index i of the first sweep edge (i, i+1) that makes a valid triangle with
		/// point, or -1 if there is none.
		/// </summary>
		private static int GetFirstValidTriangle(ConvexHull3DState state, Point3DWithIndex point)
		{
			for (int i = 0; i < state.Sweep.Count - 1; i++)
			{
				var p1 = state.Sweep[i + 1];
				var p2 = state.Sweep[i];

				if (CheckTriangle(state, point, p1, p2))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// A triangle passes when it is non-degenerate, its normal points along this side's axis
		/// and it agrees with the boundary triangles recorded for neighbouring sides. It must also
		/// cross no sweep edge, and no other point of this side's subset within the block may lie
		/// in front of or on it.
		/// </summary>
		private static bool CheckTriangle(ConvexHull3DState state, Point3DWithIndex current, Point3DWithIndex p1, Point3DWithIndex p2)
		{
			var triangle = new Triangle3D(p1.Point, p2.Point, current.Point);
			if (!triangle.IsValid)
			{
				return false;
			}
			if (!HasCorrectNormal(triangle, state.NormalDirection))
			{
				return false;
			}
			if (!IsPartOfCurrentSide(state, triangle, p1, p2, current))
			{
				return false;
			}
			for (int i = 0; i < state.Sweep.Count - 1; i++)
			{
				if (triangle.Intersects(state.Sweep[i].Point, state.Sweep[i + 1].Point, false, Epsilon))
				{
					return false;
				}
			}
			for (int z = state.Z1; z < state.Z2; z++)
			{
				foreach (var point in state.Subset.Points[state.Side][z])
				{
					if (!ReferenceEquals(current, point) && !ReferenceEquals(p1, point) && !ReferenceEquals(p2, point) &&
						triangle.InFrontOrContains(point.Point))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Only the sign of the normal along the axis is checked; for XPositive, a normal of (0.1,
		/// -5, 3) passes.
		/// </summary>
		private static bool HasCorrectNormal(Triangle3D triangle, ConvexityAxis axis)
		{
			switch (axis)
			{
				case ConvexityAxis.XPositive:
					return triangle.Normal.X > 0;
				case ConvexityAxis.YPositive:
					return triangle.Normal.Y > 0;
				case ConvexityAxis.XNegative:
					return triangle.Normal.X < 0;
				case ConvexityAxis.YNegative:
					return triangle.Normal.Y < 0;
				default:
					throw new ArgumentOutOfRangeException(nameof(axis));
			}
		}

		/// <summary>
		/// Triangles touching this side's end boundary must not intersect the triangles recorded
		/// for that boundary, and likewise for the start boundary; when both apply, only the end
		/// boundary is checked. A triangle with all three vertices on one boundary is also rejected
		/// when a border triangle with the same vertices is already recorded there. The same holds
		/// when a point of the neighbouring side's subset lies in front of or on it.
		/// </summary>
		private static bool IsPartOfCurrentSide(ConvexHull3DState state, Triangle3D triangle, Point3DWithIndex current, Point3DWithIndex p1, Point3DWithIndex p2)
		{
			// Check intersection of triangle with wall
			if (IsExtrema(state, p1, true) || IsExtrema(state, p2, true) || IsExtrema(state, current, true))
			{
				foreach (var t in state.SideCrossingTriangles[(state.Side + 1) % 4])
				{
					if (Intersects(triangle, t))
					{
						return false;
					}
				}
			}
			else if (IsExtrema(state, p1, false) || IsExtrema(state, p2, false) || IsExtrema(state, current, false))
			{
				foreach (var t in state.SideCrossingTriangles[state.Side])
				{
					if (Intersects(triangle, t))
					{
						return false;
					}
				}
			}

			if (IsExtrema(state, p1, true) && IsExtrema(state, p2, true) && IsExtrema(state, current, true))
			{
				foreach (var t in state.SideCrossingTriangles[(state.Side + 1) % 4])
				{
					if (t.BorderTriangle && t.Points.Contains(p1) && t.Points.Contains(p2) && t.Points.Contains(current))
					{
						return false;
					}
				}
				for (int z = state.Z1; z < state.Z2; z++)
				{
					foreach (var point in state.Subset.Points[(state.Side + 1) % 4][z])
					{
						if (!ReferenceEquals(current, point) && !ReferenceEquals(p1, point) && !ReferenceEquals(p2, point) &&
							triangle.InFrontOrContains(point.Point))
						{
							return false;
						}
					}
				}
			}
			else if (IsExtrema(state, p1, false) && IsExtrema(state, p2, false) && IsExtrema(state, current, false))
			{
				foreach (var t in state.SideCrossingTriangles[state.Side])
				{
					if (t.BorderTriangle && t.Points.Contains(p1) && t.Points.Contains(p2) && t.Points.Contains(current))
					{
						return false;
					}
				}

				for (int z = state.Z1; z < state.Z2; z++)
				{
					foreach (var point in state.Subset.Points[(state.Side + 3) % 4][z])
					{
						if (!ReferenceEquals(current, point) && !ReferenceEquals(p1, point) && !ReferenceEquals(p2, point) &&
							triangle.InFrontOrContains(point.Point))
						{
							return false;
						}
					}
				}
			}

			return true;
		}

		private static bool Intersects(Triangle3D triangle1, Triangle3DWithIndex triangle2)
		{
			if (!IntersectsZRange(triangle1, triangle2))
			{
				return false;
			}
			return
				triangle1.Intersects(triangle2.Points[0].Point, triangle2.Points[1].Point, false, Epsilon) ||
				triangle1.Intersects(triangle2.Points[1].Point, triangle2.Points[2].Point, false, Epsilon) ||
				triangle1.Intersects(triangle2.Points[2].Point, triangle2.Points[0].Point, false, Epsilon);
		}

		private static bool IntersectsZRange(Triangle3D triangle1, Triangle3DWithIndex triangle2)
		{
			double minZ = double.PositiveInfinity;
			double maxZ = double.NegativeInfinity;
			foreach (var point in triangle1.Points)
			{
				minZ = Math.Min(minZ, point.Z);
				maxZ = Math.Max(maxZ, point.Z);
			}
			return minZ <= triangle2.MaxZ && triangle2.MinZ <= maxZ;
		}

		/// <summary>
		/// With left set, tests for the current side's end boundary (Extremas[Side+1], which wraps
		/// to 0 for side 3); otherwise tests for its start boundary (Extremas[Side]). The
		/// comparison uses the contour index within the point's own slice.
		/// </summary>
		internal static bool IsExtrema(ConvexHull3DState state, Point3DWithIndex point, bool left)
		{
			if (left)
			{
				if (point.Index == state.Extremas[(state.Side + 1) % 4][point.ZIndex])
				{
					return true;
				}
			}
			else
			{
				if (point.Index == state.Extremas[state.Side][point.ZIndex])
				{
					return true;
				}
			}

			return false;
		}

		private static void Get2DConvexHulls(RegionMask3D regionMask, CancellationToken token, out List<Point3DWithIndex>[] convexHulls, out int[][] convexHullExtremas)
		{
			convexHulls = null;
			convexHullExtremas = null;

			var convexHullPoints = new List<List<Point3DWithIndex>>();
			var previousMask = RegionMask.Empty;

			// Runs one plane past Z2 so the top plane also forms a slice, and the first union is
			// with an empty mask. Empty unions are skipped and ZIndex comes from the count, so
			// slice indices stay contiguous.
			for (int zz = regionMask.Z1; zz <= regionMask.Z2 + 1; zz++)
			{
				if (token.IsCancellationRequested)
				{
					return;
				}

				var mask = regionMask.GetRegionMask(zz);

				var union = RegionMaskOperations.Union(previousMask, mask);
				previousMask = mask;
				if (!union.IsEmpty)
				{
					// Each slice sits at zz - 0.5, between the two planes it joins.
					convexHullPoints.Add(RotateToStart(RegionMaskToConvexHullBuilder.GetConvexHull(
						union, true, DefaultPixelSize), convexHullPoints.Count, zz - 0.5));
				}
			}

			convexHulls = convexHullPoints.ToArray();
			convexHullExtremas = new int[5][];
			for (int i = 0; i < 5; i++)
			{
				convexHullExtremas[i] = new int[convexHulls.Length];
			}
			for (int index = 0; index < convexHulls.Length; index++)
			{
				if (token.IsCancellationRequested)
				{
					return;
				}

				var hull = convexHulls[index];
				if (hull.Count == 0)
				{
					continue;
				}

				double max_x = double.NegativeInfinity;
				double min_x = double.PositiveInfinity;
				int min = -1;

				double max_y = double.NegativeInfinity;
				double max_yx = double.NegativeInfinity;
				int max = -1;

				double min_y = double.PositiveInfinity;
				double min_yx = double.PositiveInfinity;
				int min2 = -1;

				// Finds the top point (max Y, ties to larger X), the right point (max X, ties to
				// smaller Y) and the bottom point (min Y, ties to smaller X); values within
				// Epsilon count as ties.
				for (int hullIndex = 0; hullIndex < hull.Count; hullIndex++)
				{
					Point3DWithIndex p = hull[hullIndex];

					if (p.X > max_x || (Math.Abs(p.X - max_x) < Epsilon && p.Y < min_x))
					{
						max_x = p.X;
						min_x = p.Y;
						min = hullIndex;
					}

					if (p.Y > max_y || (Math.Abs(p.Y - max_y) < Epsilon && p.X > max_yx))
					{
						max_yx = p.X;
						max_y = p.Y;
						max = hullIndex;
					}

					if (p.Y < min_y || (Math.Abs(p.Y - min_y) < Epsilon && p.X < min_yx))
					{
						min_yx = p.X;
						min_y = p.Y;
						min2 = hullIndex;
					}
				}

				// Appending the start point again closes the contour, so side 3 ends at the last
				// index, which holds the same object as index 0.
				hull.Add(hull[0]);

				// The sides are: 0 from start to top, 1 from top to right, 2 from right to bottom
				// and 3 from bottom to the closing point. They match the axes YPositive,
				// XPositive, YNegative and XNegative.
				convexHullExtremas[0][index] = 0;
				convexHullExtremas[1][index] = max;
				convexHullExtremas[2][index] = min;
				convexHullExtremas[3][index] = min2;
				convexHullExtremas[4][index] = hull.Count - 1;
			}
		}

		/// <summary>
		/// Rotates the contour to start at the leftmost point (ties to larger Y) and numbers the
		/// points from there, so Index 0 is always that point.
		/// </summary>
		private static List<Point3DWithIndex> RotateToStart(ConvexHull2D hull, int zIndex, double z)
		{
			double min_x = double.PositiveInfinity;
			double max_y = double.NegativeInfinity;
			int index = -1;
			for (int j = 0; j < hull.Contour.Length; j++)
			{
				if (hull.Contour[j].X < min_x || (Math.Abs(hull.Contour[j].X - min_x) < Epsilon && hull.Contour[j].Y > max_y))
				{
					index = j;
					min_x = hull.Contour[j].X;
					max_y = hull.Contour[j].Y;
				}
			}

			return hull.Contour.Skip(index).Concat(hull.Contour.Take(index)).Select((p, i) => new Point3DWithIndex
			{
				Point = new Point3D(p.X, p.Y, z),
				ZIndex = zIndex,
				Index = i
			}).ToList();
		}

		/// <summary>
		/// Fans triangles from the first point and stops before the last entry, which is the
		/// closing copy of the first. For five points plus the closing one, it adds triangles with
		/// points 1-2, 2-3 and 3-4.
		/// </summary>
		private static void Triangulate(List<Triangle3D> triangles, IList<Point3DWithIndex> contour, bool clockwise)
		{
			var p0 = contour.First().Point;
			var previousPoint = contour[1].Point;
			for (int i = 2; i < contour.Count - 1; i++)
			{
				var point = contour[i].Point;
				if (clockwise)
				{
					triangles.Add(new Triangle3D(point, previousPoint, p0));
				}
				else
				{
					triangles.Add(new Triangle3D(previousPoint, point, p0));
				}
				previousPoint = point;
			}
		}

		/// <summary>
		/// Merges equal points into one vertex and records, for each triangle corner, which vertex
		/// follows which in that triangle's winding: adjacencies[a][b] = c. ToList then walks these
		/// links to give each vertex its neighbours in ring order.
		/// </summary>
		private static ConvexHull3D RecreateAdjacencies(List<Triangle3D> triangles)
		{
			var hull = new ConvexHull3D();
			var adjacencies = new List<Dictionary<int, int>>();

			foreach (var triangle in triangles)
			{
				var index1 = GetOrAddPoint(hull, adjacencies, triangle.Points[0]);
				var index2 = GetOrAddPoint(hull, adjacencies, triangle.Points[1]);
				var index3 = GetOrAddPoint(hull, adjacencies, triangle.Points[2]);

				adjacencies[index1][index2] = index3;
				adjacencies[index2][index3] = index1;
				adjacencies[index3][index1] = index2;
			}

			for (int i = 0; i < hull.Points.Count; i++)
			{
				hull.AdjacencyList.Add(ToList(adjacencies[i]));
			}

			return hull;
		}

		private static int GetOrAddPoint(ConvexHull3D hull, List<Dictionary<int, int>> adjacencies, Point3D point)
		{
			// This is a linear search, so building the hull is quadratic in the vertex count.
			var index = hull.Points.IndexOf(point);
			if (index == -1)
			{
				index = hull.Points.Count;
				hull.Points.Add(point);
				adjacencies.Add(new Dictionary<int, int> { });
			}
			return index;
		}

		/// <summary>
		/// Starts at the first key and follows successor links until the start comes round again or
		/// a link is missing.
		/// </summary>
		private static LinkedList<int> ToList(Dictionary<int, int> dictionary)
		{
			var list = new LinkedList<int>();
			int startIndex = dictionary.Keys.First();
			int index = startIndex;
			list.AddLast(startIndex);
			while (dictionary.TryGetValue(index, out var newIndex))
			{
				if (newIndex == startIndex)
				{
					break;
				}
				list.AddLast(newIndex);
				index = newIndex;
			}
			return list;
		}
	}
}

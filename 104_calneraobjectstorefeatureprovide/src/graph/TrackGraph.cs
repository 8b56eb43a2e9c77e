/*
 * Computes motion and lineage statistics for a track held as a directed acyclic graph of per-frame
 * object nodes, where each node's children are expected to lie in later frames. Whole-track
 * methods sweep NodesByTime in ascending frame order. They carry per-node state in a dictionary
 * (root ancestors, path lengths, generation counts or last division), so each parent is handled
 * before its children. Per-object methods look up one node in Nodes by id and walk its parents or
 * children, either one step at a time or by frame-ordered sweeps that grow a set of reached nodes.
 * Differences of X, Y, Z and T feed shared aggregator types; their Finish results decide the
 * output, which passes through the unit helpers. Unknown ids and failed aggregation mostly yield
 * NaN-filled features, and objects without the needed neighbours mostly yield default-constructed
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using calnera.objectstore.featureprovider.utils;
using calnera.units;

namespace calnera.objectstore.featureprovider.graph
{
	/// <summary>
	/// Track graph whose node data carries a frame index, a time T and X, Y, Z coordinates. Nodes
	/// is keyed by the long object id taken by the per-object methods, and Node.Id is passed back
	/// into them for the recursive speed calls.
	/// </summary>
	public class TrackGraph : DirectedAcyclicGraph<TrackNodeData>
	{
		/// <summary>
		/// Rebuilt from Nodes on every access, so methods that need it more than once copy it into
		/// a local first. A frame that holds no node has no key, which is why the frame sweeps
		/// below probe with TryGetValue and skip gaps.
		/// </summary>
		public IDictionary<int, IEnumerable<Node<TrackNodeData>>> NodesByTime =>
			Nodes.Values
				.GroupBy(node => node.Data.Frame)
				.ToDictionary(group => group.Key, group => group as IEnumerable<Node<TrackNodeData>>);

		#region Helper
		/// <summary>
		/// Euclidean distance between the raw X, Y, Z of two nodes, before any unit conversion;
		/// used for path length and speed. Example: (0,0,0) to (3,4,0) gives 5.
		/// </summary>
		protected static double Distance(Node<TrackNodeData> node1, Node<TrackNodeData> node2)
		{
			var dX = node1.Data.X - node2.Data.X;
			var dY = node1.Data.Y - node2.Data.Y;
			var dZ = node1.Data.Z - node2.Data.Z;
			return Math.Sqrt(dX * dX + dY * dY + dZ * dZ);
		}
		#endregion

		#region Displacement
		/// <summary>
		/// Net displacement from each root (a node without parents) to each leaf (a node without
		/// children) it reaches, summarised as minimum, maximum, average and standard deviation per
		/// axis and in total.
		/// </summary>
		public TrackDisplacementFeature CalculateDisplacement()
		{
			// An empty graph yields a default feature; NaN is not used here.
			if (IsEmpty)
			{
				return new TrackDisplacementFeature();
			}

			// agX, agY, agZ and agT are the minimum, maximum, average and standard-deviation
			// aggregators. Each receives the same four values per sample and later exposes X, Y, Z
			// and Length.
			var agX = new MinLengthAggregator();
			var agY = new MaxLengthAggregator();
			var agZ = new NormalizedAverageLengthAggregator();
			var agT = new SDLengthAggregator();

			// Maps each visited node to the collection of roots it descends from. Frames are
			// visited in ascending order, so a node's parents already have entries when it is
			// reached. A parent in the same or a later frame would make the lookup throw
			// KeyNotFoundException.
			var mapping = new Dictionary<Node<TrackNodeData>, ICollection<Node<TrackNodeData>>>();
			foreach (var entry in NodesByTime.OrderBy(entry => entry.Key))
			{
				foreach (var node in entry.Value)
				{
					// A root maps to itself and is never measured, so a node with neither parents
					// nor children adds no sample.
					if (!node.HasParents)
					{
						mapping[node] = new[] { node };
						continue;
					}

					ICollection<Node<TrackNodeData>> baseNodes;
					// A single parent's collection is reused by reference. Stored collections are
					// not modified afterwards, so branches that share one do not affect each
					// other.
					if (node.ParentCount == 1)
					{
						baseNodes = mapping[node.Parents.First()];
					}
					else
					{
						// After a merge the root sets of all parents are united, so a root reached
						// through two paths appears once.
						var mBaseNodes = new HashSet<Node<TrackNodeData>>();
						foreach (var parent in node.Parents)
						{
							mBaseNodes.UnionWith(mapping[parent]);
						}
						baseNodes = mBaseNodes;
					}

					// Intermediate nodes only pass their roots on; measuring happens at leaves.
					if (node.HasChildren)
					{
						mapping[node] = baseNodes;
						continue;
					}

					// One sample per (root, leaf) pair. Example: a root at (0,0,0) and a leaf at
					// (3,4,0) feed dX 3, dY 4, dZ 0 and length 5; a split into two leaves gives
					// two samples for that root.
					foreach (var baseNode in baseNodes)
					{
						var dX = node.Data.X - baseNode.Data.X;
						var dY = node.Data.Y - baseNode.Data.Y;
						var dZ = node.Data.Z - baseNode.Data.Z;
						var length = Math.Sqrt(dX * dX + dY * dY + dZ * dZ);

						agX.Aggregate(dX, dY, dZ, length);
						agY.Aggregate(dX, dY, dZ, length);
						agZ.Aggregate(dX, dY, dZ, length);
						agT.Aggregate(dX, dY, dZ, length);
					}
				}
			}

			// The feature is built only if every Finish returns true. && stops at the first false,
			// and the method then falls through to a default feature.
			if (agX.Finish() && agY.Finish() && agZ.Finish() && agT.Finish())
			{
				return new TrackDisplacementFeature
				{
					MinX = Length.Micrometers(agX.X).Value,
					MinY = Length.Micrometers(agX.Y).Value,
					MinZ = Length.Micrometers(agX.Z).Value,
					MinTotal = Length.Micrometers(agX.Length).Value,
					MaxX = Length.Micrometers(agY.X).Value,
					MaxY = Length.Micrometers(agY.Y).Value,
					MaxZ = Length.Micrometers(agY.Z).Value,
					MaxTotal = Length.Micrometers(agY.Length).Value,
					AvgX = Length.Micrometers(agZ.X).Value,
					AvgY = Length.Micrometers(agZ.Y).Value,
					AvgZ = Length.Micrometers(agZ.Z).Value,
					AvgTotal = Length.Micrometers(agZ.Length).Value,
					SDX = Length.Micrometers(agT.X).Value,
					SDY = Length.Micrometers(agT.Y).Value,
					SDZ = Length.Micrometers(agT.Z).Value,
					SDTotal = Length.Micrometers(agT.Length).Value,
				};
			}

			return new TrackDisplacementFeature();
		}

		/// <summary>
		/// Displacement of one object over its single incoming step: its position minus its
		/// parent's, with the time between them. Merge nodes (more than one parent) and unknown ids
		/// yield NaN; a root yields a default feature.
		/// </summary>
		public TrackedDisplacementFeature CalculateDisplacement(long objectId)
		{
			if (IsEmpty || !Nodes.TryGetValue(objectId, out Node<TrackNodeData> node) || node.ParentCount > 1)
			{
				return new TrackedDisplacementFeature
				{
					X = double.NaN,
					Y = double.NaN,
					Z = double.NaN,
					Total = double.NaN,
					Time = double.NaN,
				};
			}

			if (!node.HasParents)
			{
				return new TrackedDisplacementFeature();
			}

			// After the guards exactly one parent remains, so First is that parent.
			var parent = node.Parents.First();

			var dT = node.Data.T - parent.Data.T;
			var dX = node.Data.X - parent.Data.X;
			var dY = node.Data.Y - parent.Data.Y;
			var dZ = node.Data.Z - parent.Data.Z;
			var length = Math.Sqrt(dX * dX + dY * dY + dZ * dZ);

			return new TrackedDisplacementFeature
			{
				X = Length.Micrometers(dX).Value,
				Y = Length.Micrometers(dY).Value,
				Z = Length.Micrometers(dZ).Value,
				Total = Length.Micrometers(length).Value,
				Time = Time.Seconds(dT).Value,
			};
		}

		/// <summary>
		/// Statistics over every incoming step of one object, one sample per parent, plus the
		/// spread of the time gaps. Unlike CalculateDisplacement(long), this accepts merge nodes.
		/// </summary>
		public TrackedDisplacementAdvancedFeature CalculateDisplacementAdvanced(long objectId)
		{
			if (IsEmpty || !Nodes.TryGetValue(objectId, out Node<TrackNodeData> node))
			{
				return new TrackedDisplacementAdvancedFeature
				{
					AvgTime = double.NaN,
					AvgTotal = double.NaN,
					AvgX = double.NaN,
					AvgY = double.NaN,
					AvgZ = double.NaN,
					MinTime = double.NaN,
					MinTotal = double.NaN,
					MinX = double.NaN,
					MinY = double.NaN,
					MinZ = double.NaN,
					MaxTime = double.NaN,
					MaxTotal = double.NaN,
					MaxX = double.NaN,
					MaxY = double.NaN,
					MaxZ = double.NaN,
					SDTime = double.NaN,
					SDTotal = double.NaN,
					SDX = double.NaN,
					SDY = double.NaN,
					SDZ = double.NaN,
				};
			}

			// A root has no incoming step and yields a default feature; unknown ids above yield
			// NaN.
			if (!node.HasParents)
			{
				return new TrackedDisplacementAdvancedFeature();
			}

			var agX = new MinLengthAggregator();
			var agY = new MaxLengthAggregator();
			var agZ = new NormalizedAverageLengthAggregator();
			var agT = new SDLengthAggregator();
			// Collects the parent-to-object time differences, later read as Min, Max, Avg and SD.
			var agTime = new DoubleAggregator();
			foreach (var parent in node.Parents)
			{
				var dT = node.Data.T - parent.Data.T;
				var dX = node.Data.X - parent.Data.X;
				var dY = node.Data.Y - parent.Data.Y;
				var dZ = node.Data.Z - parent.Data.Z;
				var length = Math.Sqrt(dX * dX + dY * dY + dZ * dZ);

				agX.Aggregate(dX, dY, dZ, length);
				agY.Aggregate(dX, dY, dZ, length);
				agZ.Aggregate(dX, dY, dZ, length);
				agT.Aggregate(dX, dY, dZ, length);
				agTime.Aggregate(dT);
			}

			// Any false Finish skips the remaining calls and leads to the NaN-filled feature
			// below.
			if (agX.Finish() && agY.Finish() && agZ.Finish() && agT.Finish() && agTime.Finish())
			{
				return new TrackedDisplacementAdvancedFeature
				{
					MinX = Length.Micrometers(agX.X).Value,
					MinY = Length.Micrometers(agX.Y).Value,
					MinZ = Length.Micrometers(agX.Z).Value,
					MinTotal = Length.Micrometers(agX.Length).Value,
					MinTime = Time.Seconds(agTime.Min).Value,
					MaxX = Length.Micrometers(agY.X).Value,
					MaxY = Length.Micrometers(agY.Y).Value,
					MaxZ = Length.Micrometers(agY.Z).Value,
					MaxTotal = Length.Micrometers(agY.Length).Value,
					MaxTime = Time.Seconds(agTime.Max).Value,
					AvgX = Length.Micrometers(agZ.X).Value,
					AvgY = Length.Micrometers(agZ.Y).Value,
					AvgZ = Length.Micrometers(agZ.Z).Value,
					AvgTotal = Length.Micrometers(agZ.Length).Value,
					AvgTime = Time.Seconds(agTime.Avg).Value,
					SDX = Length.Micrometers(agT.X).Value,
					SDY = Length.Micrometers(agT.Y).Value,
					SDZ = Length.Micrometers(agT.Z).Value,
					SDTotal = Length.Micrometers(agT.Length).Value,
					SDTime = Time.Seconds(agTime.SD).Value,
				};
			}

			return new TrackedDisplacementAdvancedFeature
			{
				AvgTime = double.NaN,
				AvgTotal = double.NaN,
				AvgX = double.NaN,
				AvgY = double.NaN,
				AvgZ = double.NaN,
				MinTime = double.NaN,
				MinTotal = double.NaN,
				MinX = double.NaN,
				MinY = double.NaN,
				MinZ = double.NaN,
				MaxTime = double.NaN,
				MaxTotal = double.NaN,
				MaxX = double.NaN,
				MaxY = double.NaN,
				MaxZ = double.NaN,
				SDTime = double.NaN,
				SDTotal = double.NaN,
				SDX = double.NaN,
				SDY = double.NaN,
				SDZ = double.NaN,
			};
		}

		/// <summary>
		/// Displacement and elapsed time from the start of the track to one object, found by
		/// following the single-parent chain up to its root.
		/// </summary>
		public TrackedDisplacementBackwardsFeature CalculateDisplacementBackwards(long objectId)
		{
			if (IsEmpty || !Nodes.TryGetValue(objectId, out Node<TrackNodeData> node))
			{
				return new TrackedDisplacementBackwardsFeature
				{
					TimeSinceTrackStart = double.NaN,
					Total = double.NaN,
					X = double.NaN,
					Y = double.NaN,
					Z = double.NaN,
				};
			}

			if (!node.HasParents)
			{
				return new TrackedDisplacementBackwardsFeature();
			}

			var parent = node;
			// Walks up one parent at a time. A merge anywhere on the path yields NaN, because the
			// chain no longer leads to a single start. On exit, parent is the root of the chain.
			while (parent.HasParents)
			{
				if (parent.ParentCount > 1)
				{
					return new TrackedDisplacementBackwardsFeature
					{
						TimeSinceTrackStart = double.NaN,
						Total = double.NaN,
						X = double.NaN,
						Y = double.NaN,
						Z = double.NaN,
					};
				}
				parent = parent.Parents.First();
			}

			// Example: a root at T 0 and (1,1,0) and the object at T 6 and (4,5,0) give X 3, Y 4,
			// Total 5 and 6 as time since start, before unit conversion.
			var dX = node.Data.X - parent.Data.X;
			var dY = node.Data.Y - parent.Data.Y;
			var dZ = node.Data.Z - parent.Data.Z;
			var length = Math.Sqrt(dX * dX + dY * dY + dZ * dZ);

			return new TrackedDisplacementBackwardsFeature
			{
				TimeSinceTrackStart = Time.Seconds(node.Data.T - parent.Data.T).Value,
				X = Length.Micrometers(dX).Value,
				Y = Length.Micrometers(dY).Value,
				Z = Length.Micrometers(dZ).Value,
				Total = Length.Micrometers(length).Value,
			};
		}

		/// <summary>
		/// Like CalculateDisplacementBackwards, but merges are allowed. Each root ancestor of the
		/// object gives one displacement sample (object minus root) and one time-since-start
		/// sample.
		/// </summary>
		public TrackedDisplacementBackwardsAdvancedFeature CalculateDisplacementBackwardsAdvanced(long objectId)
		{
			if (IsEmpty || !Nodes.TryGetValue(objectId, out Node<TrackNodeData> node))
			{
				return new TrackedDisplacementBackwardsAdvancedFeature
				{
					AvgTimeSinceTrackStart = double.NaN,
					AvgTotal = double.NaN,
					AvgX = double.NaN,
					AvgY = double.NaN,
					AvgZ = double.NaN,
					MinTimeSinceTrackStart = double.NaN,
					MinTotal = double.NaN,
					MinX = double.NaN,
					MinY = double.NaN,
					MinZ = double.NaN,
					MaxTimeSinceTrackStart = double.NaN,
					MaxTotal = double.NaN,
					MaxX = double.NaN,
					MaxY = double.NaN,
					MaxZ = double.NaN,
					SDTimeSinceTrackStart = double.NaN,
					SDTotal = double.NaN,
					SDX = double.NaN,
					SDY = double.NaN,
					SDZ = double.NaN,
				};
			}

			if (!node.HasParents)
			{
				return new TrackedDisplacementBackwardsAdvancedFeature();
			}

			var agX = new MinLengthAggregator();
			var agY = new MaxLengthAggregator();
			var agZ = new NormalizedAverageLengthAggregator();
			var agT = new SDLengthAggregator();
			var agTime = new DoubleAggregator();
			// Frontier of ancestors still to resolve, seeded with the direct parents. Frames are
			// swept downwards from the one before the object, so an added ancestor is met later
			// only if it lies in a lower frame than the node that added it.
			var nodeSet = new HashSet<Node<TrackNodeData>>();
			foreach (var parent in node.Parents)
			{
				nodeSet.Add(parent);
			}
			var nodesByTime = NodesByTime;
			var minTime = nodesByTime.Keys.Min();
			for (var i = node.Data.Frame - 1; i >= minTime; i--)
			{
				if (!nodesByTime.TryGetValue(i, out IEnumerable<Node<TrackNodeData>> parents))
				{
					continue;
				}

				foreach (var parent in parents)
				{
					// Each node appears once in its frame group, so a root reachable through
					// several paths is sampled once.
					if (!nodeSet.Contains(parent))
					{
						continue;
					}

					// Non-root ancestors only extend the frontier; displacement is measured from
					// roots alone.
					if (parent.HasParents)
					{
						foreach (var parentOfParent in parent.Parents)
						{
							nodeSet.Add(parentOfParent);
						}
						continue;
					}

					var dX = node.Data.X - parent.Data.X;
					var dY = node.Data.Y - parent.Data.Y;
					var dZ = node.Data.Z - parent.Data.Z;
					var length = Math.Sqrt(dX * dX + dY * dY + dZ * dZ);

					agX.Aggregate(dX, dY, dZ, length);
					agY.Aggregate(dX, dY, dZ, length);
					agZ.Aggregate(dX, dY, dZ, length);
					agT.Aggregate(dX, dY, dZ, length);
					// Time since start is the object's T minus the root's T.
					agTime.Aggregate(node.Data.T - parent.Data.T);
				}
			}

			if (agX.Finish() && agY.Finish() && agZ.Finish() && agT.Finish() && agTime.Finish())
			{
				return new TrackedDisplacementBackwardsAdvancedFeature
				{
					MinX = Length.Micrometers(agX.X).Value,
					MinY = Length.Micrometers(agX.Y).Value,
					MinZ = Length.Micrometers(agX.Z).Value,
					MinTotal = Length.Micrometers(agX.Length).Value,
					MinTimeSinceTrackStart = Time.Seconds(agTime.Min).Value,
					MaxX = Length.Micrometers(agY.X).Value,
					MaxY = Length.Micrometers(agY.Y).Value,
					MaxZ = Length.Micrometers(agY.Z).Value,
					MaxTotal = Length.Micrometers(agY.Length).Value,
					MaxTimeSinceTrackStart = Time.Seconds(agTime.Max).Value,
					AvgX = Length.Micrometers(agZ.X).Value,
					AvgY = Length.Micrometers(agZ.Y).Value,
					AvgZ = Length.Micrometers(agZ.Z).Value,
					AvgTotal = Length.Micrometers(agZ.Length).Value,
					AvgTimeSinceTrackStart = Time.Seconds(agTime.Avg).Value,
					SDX = Length.Micrometers(agT.X).Value,
					SDY = Length.Micrometers(agT.Y).Value,
					SDZ = Length.Micrometers(agT.Z).Value,
					SDTotal = Length.Micrometers(agT.Length).Value,
					SDTimeSinceTrackStart = Time.Seconds(agTime.SD).Value,
				};
			}

			return new TrackedDisplacementBackwardsAdvancedFeature
			{
				AvgTotal = double.NaN,
				AvgX = double.NaN,
				AvgY = double.NaN,
				AvgZ = double.NaN,
				MinTotal = double.NaN,
				MinX = double.NaN,
				MinY = double.NaN,
				MinZ = double.NaN,
				MaxTotal = double.NaN,
				MaxX = double.NaN,
				MaxY = double.NaN,
				MaxZ = double.NaN,
				SDTimeSinceTrackStart = double.NaN,
				SDTotal = double.NaN,
				SDX = double.NaN,
				SDY = double.NaN,
				SDZ = double.NaN,
			};
		}

		/// <summary>
		/// Mean squared displacement over every edge of the track: the squared X, Y, Z steps of
		/// each parent–child pair and their sum are averaged. Example: a step of (1,2,2)
		/// contributes 1, 4, 4 and total 9. There is no IsEmpty guard; an empty graph gives no
		/// samples and the outcome is left to Finish.
		/// </summary>
		public TrackMeanSquaredDisplacementFeature CalculateMeanSquaredDisplacement()
		{
			// Squared components are fed in the length slots, so the averages are squared
			// quantities and are converted with Area.
			var ag = new AverageLengthAggregator();

			foreach (var node in Nodes.Values)
			{
				if (!node.HasParents)
				{
					continue;
				}

				foreach (var parent in node.Parents)
				{
					var dX = node.Data.X - parent.Data.X;
					var dY = node.Data.Y - parent.Data.Y;
					var dZ = node.Data.Z - parent.Data.Z;
					dX *= dX;
					dY *= dY;
					dZ *= dZ;
					var total = dX + dY + dZ;

					ag.Aggregate(dX, dY, dZ, total);
				}
			}

			if (ag.Finish())
			{
				return new TrackMeanSquaredDisplacementFeature
				{
					X = Area.SquareMicroMeters(ag.X).Value,
					Y = Area.SquareMicroMeters(ag.Y).Value,
					Z = Area.SquareMicroMeters(ag.Z).Value,
					Total = Area.SquareMicroMeters(ag.Length).Value,
				};
			}

			return new TrackMeanSquaredDisplacementFeature
			{
				Total = double.NaN,
				X = double.NaN,
				Y = double.NaN,
				Z = double.NaN,
			};
		}

		/// <summary>
		/// Same measure, limited to one object and all its ancestors. The sweep starts at the
		/// object's own frame so its incoming edges count, and each edge inside that ancestor
		/// subgraph is sampled once.
		/// </summary>
		public TrackedMeanSquaredDisplacementFeature CalculateMeanSquaredDisplacement(long objectId)
		{
			if (IsEmpty || !Nodes.TryGetValue(objectId, out Node<TrackNodeData> node))
			{
				return new TrackedMeanSquaredDisplacementFeature
				{
					Total = double.NaN,
					X = double.NaN,
					Y = double.NaN,
					Z = double.NaN,
				};
			}

			if (!node.HasParents)
			{
				return new TrackedMeanSquaredDisplacementFeature();
			}

			var ag = new AverageLengthAggregator();
			var nodeSet = new HashSet<Node<TrackNodeData>>(new[] { node });
			var nodesByTime = NodesByTime;
			var minTime = nodesByTime.Keys.Min();
			var maxTime = node.Data.Frame;
			for (var i = maxTime; i >= minTime; i--)
			{
				if (!nodesByTime.TryGetValue(i, out IEnumerable<Node<TrackNodeData>> nodesInFrame))
				{
					continue;
				}

				foreach (var mNode in nodesInFrame)
				{
					if (!nodeSet.Contains(mNode) || !mNode.HasParents)
					{
						continue;
					}

					foreach (var parent in mNode.Parents)
					{
						nodeSet.Add(parent);

						// Parent minus node reverses the sign used elsewhere; squaring removes the
						// difference.
						var dX = parent.Data.X - mNode.Data.X;
						var dY = parent.Data.Y - mNode.Data.Y;
						var dZ = parent.Data.Z - mNode.Data.Z;
						dX *= dX;
						dY *= dY;
						dZ *= dZ;
						var total = dX + dY + dZ;

						ag.Aggregate(dX, dY, dZ, total);
					}
				}
			}

			if (ag.Finish())
			{
				return new TrackedMeanSquaredDisplacementFeature
				{
					X = Area.SquareMicroMeters(ag.X).Value,
					Y = Area.SquareMicroMeters(ag.Y).Value,
					Z = Area.SquareMicroMeters(ag.Z).Value,
					Total = Area.SquareMicroMeters(ag.Length).Value,
				};
			}

			return new TrackedMeanSquaredDisplacementFeature
			{
				Total = double.NaN,
				X = double.NaN,
				Y = double.NaN,
				Z = double.NaN,
			};
		}

		/// <summary>
		/// Squared displacement of each non-root node from each root it descends from, averaged
		/// over all such pairs. It reuses the root-mapping sweep of CalculateDisplacement but
		/// measures intermediate nodes as well as leaves. Example: a root at (0,0,0), then (1,0,0),
		/// then (3,0,0) gives totals 1 and 9.
		/// </summary>
		public TrackSuccessiveMeanSquaredDisplacementFeature CalculateSuccessiveMeanSquaredDisplacement()
		{
			var ag = new AverageLengthAggregator();

			var mapping = new Dictionary<Node<TrackNodeData>, ICollection<Node<TrackNodeData>>>();
			foreach (var entry in NodesByTime.OrderBy(entry => entry.Key))
			{
				foreach (var node in entry.Value)
				{
					if (!node.HasParents)
					{
						mapping[node] = new[] { node };
						continue;
					}

					ICollection<Node<TrackNodeData>> baseNodes;
					if (node.ParentCount == 1)
					{
						baseNodes = mapping[node.Parents.First()];
					}
					else
					{
						var mBaseNodes = new HashSet<Node<TrackNodeData>>();
						foreach (var parent in node.Parents)
						{
							mBaseNodes.UnionWith(mapping[parent]);
						}
						baseNodes = mBaseNodes;
					}

					// There is no continue here, unlike CalculateDisplacement, so nodes with
					// children are measured too.
					if (node.HasChildren)
					{
						mapping[node] = baseNodes;
					}

					foreach (var parent in baseNodes)
					{
						var dX = node.Data.X - parent.Data.X;
						var dY = node.Data.Y - parent.Data.Y;
						var dZ = node.Data.Z - parent.Data.Z;
						dX *= dX;
						dY *= dY;
						dZ *= dZ;
						var total = dX + dY + dZ;

						ag.Aggregate(dX, dY, dZ, total);
					}
				}
			}

			if (ag.Finish())
			{
				return new TrackSuccessiveMeanSquaredDisplacementFeature
				{
					X = Area.SquareMicroMeters(ag.X).Value,
					Y = Area.SquareMicroMeters(ag.Y).Value,
					Z = Area.SquareMicroMeters(ag.Z).Value,
					Total = Area.SquareMicroMeters(ag.Length).Value,
				};
			}

			return new TrackSuccessiveMeanSquaredDisplacementFeature
			{
				Total = double.NaN,
				X = double.NaN,
				Y = double.NaN,
				Z = double.NaN,
			};
		}

		/// <summary>
		/// Per-object form of the successive measure: squared displacement from roots, but only for
		/// the object and its ancestors. It needs two passes because the ancestor set is found
		/// backwards in time, while the root mapping must be built forwards.
		/// </summary>
		public TrackedSuccessiveMeanSquaredDisplacementFeature CalculateSuccessiveMeanSquaredDisplacement(long objectId)
		{
			if (IsEmpty || !Nodes.TryGetValue(objectId, out Node<TrackNodeData> node))
			{
				return new TrackedSuccessiveMeanSquaredDisplacementFeature
				{
					Total = double.NaN,
					X = double.NaN,
					Y = double.NaN,
					Z = double.NaN,
				};
			}

			if (!node.HasParents)
			{
				return new TrackedSuccessiveMeanSquaredDisplacementFeature();
			}

			var ag = new AverageLengthAggregator();
			// Pass one sweeps frames downwards from the object's frame, adding the parents of each
			// included node. Every parent of an included node is therefore included, so the
			// mapping lookups in pass two find their keys, provided parents lie in lower frames.
			var includedNodeSet = new HashSet<Node<TrackNodeData>>();
			includedNodeSet.Add(node);
			var nodesByTime = NodesByTime;
			var minTime = nodesByTime.Keys.Min();
			for (var i = node.Data.Frame; i >= minTime; i--)
			{
				if (!nodesByTime.TryGetValue(i, out IEnumerable<Node<TrackNodeData>> nodesInFrame))
				{
					continue;
				}

				foreach (var mNode in nodesInFrame)
				{
					if (!includedNodeSet.Contains(mNode) || !mNode.HasParents)
					{
						continue;
					}

					foreach (var parent in mNode.Parents)
					{
						includedNodeSet.Add(parent);
					}
				}
			}

			var mapping = new Dictionary<Node<TrackNodeData>, ICollection<Node<TrackNodeData>>>();
			// Pass two goes through ascending frames up to the object's frame and skips nodes
			// outside the ancestor set. The break relies on OrderBy yielding keys in sorted order.
			foreach (var entry in nodesByTime.OrderBy(entry => entry.Key))
			{
				if (entry.Key > node.Data.Frame)
				{
					break;
				}

				foreach (var mNode in entry.Value)
				{
					if (!includedNodeSet.Contains(mNode))
					{
						continue;
					}

					if (!mNode.HasParents)
					{
						mapping[mNode] = new[] { mNode };
						continue;
					}

					ICollection<Node<TrackNodeData>> baseNodes;
					if (mNode.ParentCount == 1)
					{
						baseNodes = mapping[mNode.Parents.First()];
					}
					else
					{
						var mBaseNodes = new HashSet<Node<TrackNodeData>>();
						foreach (var parent in mNode.Parents)
						{
							mBaseNodes.UnionWith(mapping[parent]);
						}
						baseNodes = mBaseNodes;
					}

					if (mNode.HasChildren)
					{
						mapping[mNode] = baseNodes;
					}

					foreach (var parent in baseNodes)
					{
						var dX = mNode.Data.X - parent.Data.X;
						var dY = mNode.Data.Y - parent.Data.Y;
						var dZ = mNode.Data.Z - parent.Data.Z;
						dX *= dX;
						dY *= dY;
						dZ *= dZ;
						var total = dX + dY + dZ;

						ag.Aggregate(dX, dY, dZ, total);
					}
				}
			}

			if (ag.Finish())
			{
				return new TrackedSuccessiveMeanSquaredDisplacementFeature
				{
					X = Area.SquareMicroMeters(ag.X).Value,
					Y = Area.SquareMicroMeters(ag.Y).Value,
					Z = Area.SquareMicroMeters(ag.Z).Value,
					Total = Area.SquareMicroMeters(ag.Length).Value,
				};
			}

			return new TrackedSuccessiveMeanSquaredDisplacementFeature
			{
				Total = double.NaN,
				X = double.NaN,
				Y = double.NaN,
				Z = double.NaN,
			};
		}

		/// <summary>
		/// Mirror of CalculateDisplacementBackwardsAdvanced: sweeps frames upwards from the one
		/// after the object. For each leaf descendant it samples the leaf's position minus the
		/// object's and the time until that leaf. An object without children yields a default
		/// feature.
		/// </summary>
		public TrackedDisplacementForwardsAdvancedFeature CalculateDisplacementForwardsAdvanced(long objectId)
		{
			if (IsEmpty || !Nodes.TryGetValue(objectId, out Node<TrackNodeData> node))
			{
				return new TrackedDisplacementForwardsAdvancedFeature
				{
					AvgTotal = double.NaN,
					AvgTimeToTrackEnd = double.NaN,
					AvgX = double.NaN,
					AvgY = double.NaN,
					AvgZ = double.NaN,
					MinTotal = double.NaN,
					MinTimeToTrackEnd = double.NaN,
					MinX = double.NaN,
					MinY = double.NaN,
					MinZ = double.NaN,
					MaxTotal = double.NaN,
					MaxTimeToTrackEnd = double.NaN,
					MaxX = double.NaN,
					MaxY = double.NaN,
					MaxZ = double.NaN,
					SDTotal = double.NaN,
					SDTimeToTrackEnd = double.NaN,
					SDX = double.NaN,
					SDY = double.NaN,
					SDZ = double.NaN,
				};
			}

			if (!node.HasChildren)
			{
				return new TrackedDisplacementForwardsAdvancedFeature();
			}

			var agX = new MinLengthAggregator();
			var agY = new MaxLengthAggregator();
			var agZ = new NormalizedAverageLengthAggregator();
			var agT = new SDLengthAggregator();
			var agTime = new DoubleAggregator();
			var nodeSet = new HashSet<Node<TrackNodeData>>();
			foreach (var child in node.Children)
			{
				nodeSet.Add(child);
			}
			var nodesByTime = NodesByTime;
			// A descendant is only met if it sits in a higher frame than the node that added it to
			// nodeSet; each leaf is sampled once, however many paths reach it.
			var maxTime = nodesByTime.Keys.Max();
			for (var i = node.Data.Frame + 1; i <= maxTime; i++)
			{
				if (!nodesByTime.TryGetValue(i, out IEnumerable<Node<TrackNodeData>> children))
				{
					continue;
				}

				foreach (var child in children)
				{
					if (!nodeSet.Contains(child))
					{
						continue;
					}

					if (child.HasChildren)
					{
						foreach (var childOfChild in child.Children)
						{
							nodeSet.Add(childOfChild);
						}
						continue;
					}

					var dX = child.Data.X - node.Data.X;
					var dY = child.Data.Y - node.Data.Y;
					var dZ = child.Data.Z - node.Data.Z;
					var length = Math.Sqrt(dX * dX + dY * dY + dZ * dZ);

					agX.Aggregate(dX, dY, dZ, length);
					agY.Aggregate(dX, dY, dZ, length);
					agZ.Aggregate(dX, dY, dZ, length);
					agT.Aggregate(dX, dY, dZ, length);
					agTime.Aggregate(child.Data.T - node.Data.T);
				}
			}

			if (agX.Finish() && agY.Finish() && agZ.Finish() && agT.Finish() && agTime.Finish())
			{
				return new TrackedDisplacementForwardsAdvancedFeature
				{
					MinX = Length.Micrometers(agX.X).Value,
					MinY = Length.Micrometers(agX.Y).Value,
					MinZ = Length.Micrometers(agX.Z).Value,
					MinTotal = Length.Micrometers(agX.Length).Value,
					MinTimeToTrackEnd = Time.Seconds(agTime.Min).Value,
					MaxX = Length.Micrometers(agY.X).Value,
					MaxY = Length.Micrometers(agY.Y).Value,
					MaxZ = Length.Micrometers(agY.Z).Value,
					MaxTotal = Length.Micrometers(agY.Length).Value,
					MaxTimeToTrackEnd = Time.Seconds(agTime.Max).Value,
					AvgX = Length.Micrometers(agZ.X).Value,
					AvgY = Length.Micrometers(agZ.Y).Value,
					AvgZ = Length.Micrometers(agZ.Z).Value,
					AvgTotal = Length.Micrometers(agZ.Length).Value,
					AvgTimeToTrackEnd = Time.Seconds(agTime.Avg).Value,
					SDX = Length.Micrometers(agT.X).Value,
					SDY = Length.Micrometers(agT.Y).Value,
					SDZ = Length.Micrometers(agT.Z).Value,
					SDTotal = Length.Micrometers(agT.Length).Value,
					SDTimeToTrackEnd = Time.Seconds(agTime.SD).Value,
				};
			}

			return new TrackedDisplacementForwardsAdvancedFeature
			{
				AvgTotal = double.NaN,
				AvgTimeToTrackEnd = double.NaN,
				AvgX = double.NaN,
				AvgY = double.NaN,
				AvgZ = double.NaN,
				MinTotal = double.NaN,
				MinTimeToTrackEnd = double.NaN,
				MinX = double.NaN,
				MinY = double.NaN,
				MinZ = double.NaN,
				MaxTotal = double.NaN,
				MaxTimeToTrackEnd = double.NaN,
				MaxX = double.NaN,
				MaxY = double.NaN,
				MaxZ = double.NaN,
				SDTotal = double.NaN,
				SDTimeToTrackEnd = double.NaN,
				SDX = double.NaN,
				SDY = double.NaN,
				SDZ = double.NaN,
			};
		}
		#endregion

		#region Length
		/// <summary>
		/// Path length along the edges. For each node it finds the shortest and longest summed edge
		/// distance from any root, and it sums the lengths of all edges. Min and Max are taken over
		/// nodes without children only.
		/// </summary>
		public TrackLengthFeature CalculateLength()
		{
			if (IsEmpty)
			{
				return new TrackLengthFeature();
			}

			// Dynamic programming over frames: mappingMin and mappingMax hold the best totals
			// reaching a node, written by its parents before the node's frame is visited.
			var mappingMin = new Dictionary<Node<TrackNodeData>, double>();
			var mappingMax = new Dictionary<Node<TrackNodeData>, double>();
			double min = double.PositiveInfinity;
			double max = double.NegativeInfinity;
			double sum = 0.0;
			foreach (var entry in NodesByTime.OrderBy(entry => entry.Key))
			{
				foreach (var node in entry.Value)
				{
					var lengthMin = 0.0;
					var lengthMax = 0.0;
					if (node.HasParents)
					{
						// The lookup throws if no parent has written an entry, which happens when
						// a parent lies in the same or a later frame.
						lengthMin = mappingMin[node];
						lengthMax = mappingMax[node];
					}

					if (node.HasChildren)
					{
						foreach (var child in node.Children)
						{
							var d = Distance(node, child);

							var totalMin = lengthMin + d;
							var totalMax = lengthMax + d;

							double existingMin;
							// When several parents reach the same child, the smaller total is kept
							// here and the larger one in mappingMax.
							if (!mappingMin.TryGetValue(child, out existingMin) || existingMin > totalMin)
							{
								mappingMin[child] = totalMin;
							}

							double existingMax;
							if (!mappingMax.TryGetValue(child, out existingMax) || existingMax < totalMax)
							{
								mappingMax[child] = totalMax;
							}

							// Each node's children are visited once, so each edge adds to sum
							// exactly once.
							sum += d;
						}
					}
					else
					{
						// A childless root arrives here with 0 and pulls min to 0. Example: A→B
						// (3), B→C (4) and A→D (10) give C 7 and D 10, so Min 7, Max 10 and Sum
						// 17.
						min = Math.Min(min, lengthMin);
						max = Math.Max(max, lengthMax);
					}
				}
			}

			// min stays +∞ only if no childless node was visited; the early return keeps infinity
			// out of the result.
			if (double.IsInfinity(min))
			{
				return new TrackLengthFeature();
			}

			return new TrackLengthFeature
			{
				Min = Length.Micrometers(min).Value,
				Max = Length.Micrometers(max).Value,
				Sum = Length.Micrometers(sum).Value,
			};
		}

		/// <summary>
		/// Ratio of net displacement to path length, once for the minima and once for the maxima.
		/// Numerator and denominator are aggregated separately and may come from different leaves.
		/// Example: MinTotal 5 over Min 7 gives about 0.714.
		/// </summary>
		public TrackStraightnessFeature CalculateStraightness()
		{
			if (IsEmpty)
			{
				return new TrackStraightnessFeature { MinStraightness = 0, MaxStraightness = 0 };
			}

			// Each call runs a full sweep of its own, and both results go through the same Length
			// conversion. A zero path length maps to 0 below instead of dividing by zero.
			var displacementFeature = CalculateDisplacement();
			var lengthFeature = CalculateLength();

			return new TrackStraightnessFeature
			{
				MinStraightness = lengthFeature.Min == 0 ? 0 : displacementFeature.MinTotal / lengthFeature.Min,
				MaxStraightness = lengthFeature.Max == 0 ? 0 : displacementFeature.MaxTotal / lengthFeature.Max,
			};
		}
		#endregion

		#region Speed
		/// <summary>
		/// Speed over every edge of the track, distance divided by the time step. Statistics come
		/// from a weighted aggregator that receives the time step as the second argument with each
		/// speed.
		/// </summary>
		public TrackSpeedFeature CalculateSpeed()
		{
			if (IsEmpty)
			{
				return new TrackSpeedFeature();
			}

			var ag = new WeightedDoubleAggregator();
			foreach (var node in Nodes.Values)
			{
				if (!node.HasChildren)
				{
					continue;
				}

				foreach (var child in node.Children)
				{
					var distance = Distance(node, child);
					var delta = child.Data.T - node.Data.T;
					var speed = distance / delta;

					ag.Aggregate(speed, delta);
				}
			}

			if (ag.Finish())
			{
				return new TrackSpeedFeature
				{
					Min = Speed.MicrometersPerSecond(ag.Min).Value,
					Max = Speed.MicrometersPerSecond(ag.Max).Value,
					Average = Speed.MicrometersPerSecond(ag.Avg).Value,
					SD = Speed.MicrometersPerSecond(ag.SD).Value,
				};
			}

			return new TrackSpeedFeature();
		}

		/// <summary>
		/// Velocity of one object over its incoming step and, by default, the change from its
		/// parent's speed. Merge nodes and unknown ids yield NaN; a root yields a default feature.
		/// </summary>
		public TrackedSpeedFeature CalculateSpeed(long objectId, bool calculateAcceleration = true)
		{
			if (IsEmpty || !Nodes.TryGetValue(objectId, out Node<TrackNodeData> node) || node.ParentCount > 1)
			{
				return new TrackedSpeedFeature
				{
					X = double.NaN,
					Y = double.NaN,
					Z = double.NaN,
					Speed = double.NaN,
					Acceleration = double.NaN,
				};
			}

			if (!node.HasParents)
			{
				return new TrackedSpeedFeature();
			}

			var parent = node.Parents.First();

			var dT = node.Data.T - parent.Data.T;
			var dX = node.Data.X - parent.Data.X;
			var dY = node.Data.Y - parent.Data.Y;
			var dZ = node.Data.Z - parent.Data.Z;
			var length = Math.Sqrt(dX * dX + dY * dY + dZ * dZ);

			// A non-positive dT leaves the differences undivided, so no division by zero happens.
			if (dT > 0.0)
			{
				dX /= dT;
				dY /= dT;
				dZ /= dT;
				length /= dT;
			}

			// Stays NaN when acceleration is not requested.
			double acceleration = double.NaN;
			if (calculateAcceleration)
			{
				// Recursing with calculateAcceleration false stops after one level. The parent's
				// Speed has already passed through Speed.MicrometersPerSecond and is multiplied by
				// 1e6 before it is subtracted from this step's unconverted speed. If the parent is
				// a merge node, its Speed is NaN and so is the acceleration.
				var result = CalculateSpeed(parent.Id, calculateAcceleration: false);
				acceleration = length - result.Speed * 1e6;

				if (dT > 0.0)
				{
					acceleration /= dT;
				}
			}

			return new TrackedSpeedFeature
			{
				X = Speed.MicrometersPerSecond(dX).Value,
				Y = Speed.MicrometersPerSecond(dY).Value,
				Z = Speed.MicrometersPerSecond(dZ).Value,
				Speed = Speed.MicrometersPerSecond(length).Value,
				Acceleration = Acceleration.MicrometersPerSecondSquared(acceleration).Value,
			};
		}

		/// <summary>
		/// Velocity statistics over every parent of one object and, by default, statistics of the
		/// acceleration measured against each parent's own average speed.
		/// </summary>
		public TrackedSpeedAdvancedFeature CalculateSpeedAdvanced(long objectId, bool calculateAcceleration = true)
		{
			if (IsEmpty || !Nodes.TryGetValue(objectId, out Node<TrackNodeData> node))
			{
				return new TrackedSpeedAdvancedFeature
				{
					AvgX = double.NaN,
					AvgY = double.NaN,
					AvgZ = double.NaN,
					AvgSpeed = double.NaN,
					AvgAcceleration = double.NaN,
					MinX = double.NaN,
					MinY = double.NaN,
					MinZ = double.NaN,
					MinSpeed = double.NaN,
					MinAcceleration = double.NaN,
					MaxX = double.NaN,
					MaxY = double.NaN,
					MaxZ = double.NaN,
					MaxSpeed = double.NaN,
					MaxAcceleration = double.NaN,
					SDX = double.NaN,
					SDY = double.NaN,
					SDZ = double.NaN,
					SDSpeed = double.NaN,
					SDAcceleration = double.NaN,
				};
			}

			if (!node.HasParents)
			{
				return new TrackedSpeedAdvancedFeature();
			}

			var agX = new MinLengthAggregator();
			var agY = new MaxLengthAggregator();
			var agZ = new AverageLengthAggregator();
			var agT = new SDLengthAggregator();
			var agA = new DoubleAggregator();
			foreach (var parent in node.Parents)
			{
				var dT = node.Data.T - parent.Data.T;
				var dX = node.Data.X - parent.Data.X;
				var dY = node.Data.Y - parent.Data.Y;
				var dZ = node.Data.Z - parent.Data.Z;
				var length = Math.Sqrt(dX * dX + dY * dY + dZ * dZ);

				if (dT > 0.0)
				{
					dX /= dT;
					dY /= dT;
					dZ /= dT;
					length /= dT;
				}

				agX.Aggregate(dX, dY, dZ, length);
				agY.Aggregate(dX, dY, dZ, length);
				agZ.Aggregate(dX, dY, dZ, length);
				agT.Aggregate(dX, dY, dZ, length);

				if (calculateAcceleration)
				{
					// One-level recursion, as in CalculateSpeed(long, bool); the parent's AvgSpeed
					// is scaled by 1e6 before the subtraction.
					var result = CalculateSpeedAdvanced(parent.Id, calculateAcceleration: false);
					var acceleration = length - result.AvgSpeed * 1e6;
					if (dT > 0.0)
					{
						acceleration /= dT;
					}
					agA.Aggregate(acceleration);
				}
			}

			// Without acceleration agA has received nothing, so one NaN is fed before its Finish
			// is called in the chain below.
			if (!calculateAcceleration)
			{
				agA.Aggregate(double.NaN);
			}

			if (agX.Finish() && agY.Finish() && agZ.Finish() && agT.Finish() && agA.Finish())
			{
				return new TrackedSpeedAdvancedFeature
				{
					MinX = Speed.MicrometersPerSecond(agX.X).Value,
					MinY = Speed.MicrometersPerSecond(agX.Y).Value,
					MinZ = Speed.MicrometersPerSecond(agX.Z).Value,
					MinSpeed = Speed.MicrometersPerSecond(agX.Length).Value,
					MinAcceleration = Acceleration.MicrometersPerSecondSquared(agA.Min).Value,
					MaxX = Speed.MicrometersPerSecond(agY.X).Value,
					MaxY = Speed.MicrometersPerSecond(agY.Y).Value,
					MaxZ = Speed.MicrometersPerSecond(agY.Z).Value,
					MaxSpeed = Speed.MicrometersPerSecond(agY.Length).Value,
					MaxAcceleration = Acceleration.MicrometersPerSecondSquared(agA.Max).Value,
					AvgX = Speed.MicrometersPerSecond(agZ.X).Value,
					AvgY = Speed.MicrometersPerSecond(agZ.Y).Value,
					AvgZ = Speed.MicrometersPerSecond(agZ.Z).Value,
					AvgSpeed = Speed.MicrometersPerSecond(agZ.Length).Value,
					AvgAcceleration = Acceleration.MicrometersPerSecondSquared(agA.Avg).Value,
					SDX = Speed.MicrometersPerSecond(agT.X).Value,
					SDY = Speed.MicrometersPerSecond(agT.Y).Value,
					SDZ = Speed.MicrometersPerSecond(agT.Z).Value,
					SDSpeed = Speed.MicrometersPerSecond(agT.Length).Value,
					SDAcceleration = Acceleration.MicrometersPerSecondSquared(agA.SD).Value,
				};
			}

			return new TrackedSpeedAdvancedFeature
			{
				AvgX = double.NaN,
				AvgY = double.NaN,
				AvgZ = double.NaN,
				AvgSpeed = double.NaN,
				AvgAcceleration = double.NaN,
				MinX = double.NaN,
				MinY = double.NaN,
				MinZ = double.NaN,
				MinSpeed = double.NaN,
				MinAcceleration = double.NaN,
				MaxX = double.NaN,
				MaxY = double.NaN,
				MaxZ = double.NaN,
				MaxSpeed = double.NaN,
				MaxAcceleration = double.NaN,
				SDX = double.NaN,
				SDY = double.NaN,
				SDZ = double.NaN,
				SDSpeed = double.NaN,
				SDAcceleration = double.NaN,
			};
		}
		#endregion

		#region Lineage
		/// <summary>
		/// Counts splits (nodes with more than one child), leaves, and the largest number of splits
		/// on any path from a root to a leaf. Example: A splits into B and C, and B splits into D
		/// and E; this gives Splits 2, Leaves 3 (C, D, E) and Generations 2.
		/// </summary>
		public TrackLineageFeature CalculateLineage()
		{
			if (IsEmpty)
			{
				return new TrackLineageFeature();
			}

			int splits = 0;
			int generations = 0;
			int leaves = 0;

			// Generation reaching each node; a split raises it by one for all of its children.
			var mapping = new Dictionary<Node<TrackNodeData>, int>();
			foreach (var entry in NodesByTime.OrderBy(entry => entry.Key))
			{
				foreach (var node in entry.Value)
				{
					int generation = 0;
					if (node.HasParents)
					{
						generation = mapping[node];
					}
					
					if (node.HasChildren)
					{
						if (node.ChildCount > 1)
						{
							generation++;
							splits++;
						}

						foreach (var child in node.Children)
						{
							int existing;
							// When several parents reach a child the larger generation wins, so
							// Generations follows the path with the most splits.
							if (!mapping.TryGetValue(child, out existing) || existing <= generation)
							{
								mapping[child] = generation;
							}
						}
					}
					else
					{
						generations = Math.Max(generations, generation);
						// A childless root counts as a leaf with generation 0.
						leaves++;
					}
				}
			}

			return new TrackLineageFeature
			{
				Generations = generations,
				Splits = splits,
				Leaves = leaves,
			};
		}

		/// <summary>
		/// Same sweep as CalculateLineage, but it also counts merges (nodes with more than one
		/// parent) and roots.
		/// </summary>
		public TrackLineageAdvancedFeature CalculateLineageAdvanced()
		{
			if (IsEmpty)
			{
				return new TrackLineageAdvancedFeature();
			}

			int merges = 0;
			int splits = 0;
			int generations = 0;
			int roots = 0;
			int leaves = 0;

			var mapping = new Dictionary<Node<TrackNodeData>, int>();
			foreach (var entry in NodesByTime.OrderBy(entry => entry.Key))
			{
				foreach (var node in entry.Value)
				{
					int generation = 0;
					if (node.HasParents)
					{
						generation = mapping[node];
						if (node.ParentCount > 1)
						{
							merges++;
						}
					}
					else
					{
						roots++;
					}
					
					if (node.HasChildren)
					{
						if (node.ChildCount > 1)
						{
							generation++;
							splits++;
						}

						foreach (var child in node.Children)
						{
							int existing;
							if (!mapping.TryGetValue(child, out existing) || existing <= generation)
							{
								mapping[child] = generation;
							}
						}
					}
					else
					{
						generations = Math.Max(generations, generation);
						leaves++;
					}
				}
			}

			return new TrackLineageAdvancedFeature
			{
				Generations = generations,
				Merges = merges,
				Splits = splits,
				Roots = roots,
				Leaves = leaves,
			};
		}

		/// <summary>
		/// Lineage of one object: splits among its ancestors, the deepest split count among its
		/// descendants, its own child count and the number of its leaf descendants. A merge on the
		/// ancestor path yields a default feature.
		/// </summary>
		public TrackedLineageFeature CalculateLineage(long objectId)
		{
			if (IsEmpty || !Nodes.TryGetValue(objectId, out Node<TrackNodeData> node))
			{
				return new TrackedLineageFeature();
			}

			int generation = 0;
			int followingGenerations = 0;

			var parent = node;
			while (parent.HasParents)
			{
				if (parent.ParentCount > 1)
				{
					return new TrackedLineageFeature();
				}
				parent = parent.Parents.First();

				// Counts each ancestor that split, including the parent whose split created this
				// line; the object's own split is not counted here. Example: a split parent and a
				// split grandparent give Generation 2.
				if (parent.ChildCount > 1)
				{
					generation++;
				}
			}

			var leavesSet = new HashSet<Node<TrackNodeData>>();
			var mapping = new Dictionary<Node<TrackNodeData>, int>();
			if (node.HasChildren)
			{
				// The object's own split starts its descendants at 1. Frames are then swept
				// upwards: a reached node with children passes its count on, one higher if it
				// splits, and a reached leaf is recorded. Example: the object splits in two and
				// one daughter splits again, giving FollowingGenerations 2 and three successors.
				var g = node.ChildCount > 1 ? 1 : 0;
				foreach (var child in node.Children)
				{
					mapping[child] = g;
				}

				var nodesByTime = NodesByTime;
				var maxTime = nodesByTime.Keys.Max();
				for (var i = node.Data.Frame + 1; i <= maxTime; i++)
				{
					if (!nodesByTime.TryGetValue(i, out IEnumerable<Node<TrackNodeData>> children))
					{
						continue;
					}

					foreach (var child in children)
					{
						if (!mapping.TryGetValue(child, out g))
						{
							continue;
						}

						if (child.HasChildren)
						{
							if (child.ChildCount > 1)
							{
								g++;
							}

							foreach (var childOfChild in child.Children)
							{
								// Plain assignment: a node reached through several parents keeps
								// the value of whichever parent came last in the sweep.
								mapping[childOfChild] = g;
							}
							continue;
						}

						leavesSet.Add(child);
						followingGenerations = Math.Max(followingGenerations, g);
					}
				}
			}

			return new TrackedLineageFeature
			{
				Generation = generation,
				FollowingGenerations = followingGenerations,
				SplitAmount = node.ChildCount,
				NumberOfSuccessors = leavesSet.Count,
			};
		}

		/// <summary>
		/// Like CalculateLineage(long), but ancestors are explored through all parents, so merges
		/// are allowed. Generation is the largest split count up to any root ancestor, and
		/// NumberOfPredecessors counts those roots.
		/// </summary>
		public TrackedLineageAdvancedFeature CalculateLineageAdvanced(long objectId)
		{
			if (IsEmpty || !Nodes.TryGetValue(objectId, out Node<TrackNodeData> node))
			{
				return new TrackedLineageAdvancedFeature();
			}

			int generation = 0;
			int followingGenerations = 0;

			// One dictionary holds both ancestors and descendants; in an acyclic graph no node is
			// both, so the entries do not collide.
			var mapping = new Dictionary<Node<TrackNodeData>, int>();
			if (node.HasParents)
			{
				foreach (var parent in node.Parents)
				{
					// A parent that split counts as one generation, as in the chain walk of
					// CalculateLineage(long).
					mapping[parent] = parent.ChildCount > 1 ? 1 : 0;
				}
			}
			if (node.HasChildren)
			{
				var g = node.ChildCount > 1 ? 1 : 0;
				foreach (var child in node.Children)
				{
					mapping[child] = g;
				}
			}

			var nodesByTime = NodesByTime;
			var minTime = nodesByTime.Keys.Min();
			var maxTime = nodesByTime.Keys.Max();

			var leavesSet = new HashSet<Node<TrackNodeData>>();
			for (var i = node.Data.Frame - 1; i >= minTime; i--)
			{
				if (!nodesByTime.TryGetValue(i, out IEnumerable<Node<TrackNodeData>> parents))
				{
					continue;
				}

				foreach (var parent in parents)
				{
					int g;
					if (!mapping.TryGetValue(parent, out g))
					{
						continue;
					}

					if (parent.HasParents)
					{
						foreach (var parentOfParent in parent.Parents)
						{
							// Each further ancestor adds one if it split; an ancestor reached by
							// several paths keeps the last value written.
							mapping[parentOfParent] = parentOfParent.ChildCount > 1 ? g + 1 : g;
						}
						continue;
					}

					leavesSet.Add(parent);
					generation = Math.Max(generation, g);
				}
			}

			var leavesSet2 = new HashSet<Node<TrackNodeData>>();
			for (var i = node.Data.Frame + 1; i <= maxTime; i++)
			{
				if (!nodesByTime.TryGetValue(i, out IEnumerable<Node<TrackNodeData>> children))
				{
					continue;
				}

				foreach (var child in children)
				{
					int g;
					if (!mapping.TryGetValue(child, out g))
					{
						continue;
					}

					if (child.HasChildren)
					{
						if (child.ChildCount > 1)
						{
							g++;
						}

						foreach (var childOfChild in child.Children)
						{
							mapping[childOfChild] = g;
						}
						continue;
					}
					
					leavesSet2.Add(child);
					followingGenerations = Math.Max(followingGenerations, g);
				}
			}

			return new TrackedLineageAdvancedFeature
			{
				Generation = generation,
				FollowingGenerations = followingGenerations,
				MergeAmount = node.ParentCount,
				SplitAmount = node.ChildCount,
				NumberOfPredecessors = leavesSet.Count,
				NumberOfSuccessors = leavesSet2.Count,
			};
		}
		#endregion

		#region Cell Cycle
		/// <summary>
		/// Cell-cycle statistics across the track. For each split node that has an earlier split
		/// above it, the time and displacement between the two splits form one sample. Example:
		/// splits at T 10 and T 34 give a cycle time of 24.
		/// </summary>
		public TrackCellCycleFeature CalculateCellCycle()
		{
			if (IsEmpty)
			{
				return new TrackCellCycleFeature();
			}

			var agT = new DoubleAggregator();
			var agX = new MinLengthAggregator();
			var agY = new MaxLengthAggregator();
			var agZ = new NormalizedAverageLengthAggregator();
			var agD = new SDLengthAggregator();

			// Maps a node to the most recent split node above it; nodes with no split upstream
			// have no entry.
			var mapping = new Dictionary<Node<TrackNodeData>, Node<TrackNodeData>>();
			foreach (var entry in NodesByTime.OrderBy(entry => entry.Key))
			{
				foreach (var node in entry.Value)
				{
					Node<TrackNodeData> parent;
					if (!mapping.TryGetValue(node, out parent))
					{
						parent = null;
					}

					if (node.HasChildren)
					{
						if (node.ChildCount > 1)
						{
							// A split becomes the new reference for its children, and is also
							// measured against the previous split if it has one.
							foreach (var child in node.Children)
							{
								mapping[child] = node;
							}

							if (parent != null)
							{
								var dT = node.Data.T - parent.Data.T;
								var dX = node.Data.X - parent.Data.X;
								var dY = node.Data.Y - parent.Data.Y;
								var dZ = node.Data.Z - parent.Data.Z;
								var length = Math.Sqrt(dX * dX + dY * dY + dZ * dZ);

								agT.Aggregate(dT);
								agX.Aggregate(dX, dY, dZ, length);
								agY.Aggregate(dX, dY, dZ, length);
								agZ.Aggregate(dX, dY, dZ, length);
								agD.Aggregate(dX, dY, dZ, length);
							}
						}
						else if (parent != null)
						{
							// A non-splitting node passes the inherited split on to its children;
							// a node with no inherited split or no children passes nothing.
							foreach (var child in node.Children)
							{
								mapping[child] = parent;
							}
						}
					}
				}
			}

			if (agT.Finish() && agX.Finish() && agY.Finish() && agZ.Finish() && agD.Finish())
			{
				return new TrackCellCycleFeature
				{
					MinTime = agT.Min,
					MaxTime = agT.Max,
					AvgTime = agT.Avg,
					SDTime = agT.SD,

					DisplacementAvgX = Length.Micrometers(agZ.X).Value,
					DisplacementAvgY = Length.Micrometers(agZ.Y).Value,
					DisplacementAvgZ = Length.Micrometers(agZ.Z).Value,
					DisplacementAvgTotal = Length.Micrometers(agZ.Length).Value,
					DisplacementMinX = Length.Micrometers(agX.X).Value,
					DisplacementMinY = Length.Micrometers(agX.Y).Value,
					DisplacementMinZ = Length.Micrometers(agX.Z).Value,
					DisplacementMinTotal = Length.Micrometers(agX.Length).Value,
					DisplacementMaxX = Length.Micrometers(agY.X).Value,
					DisplacementMaxY = Length.Micrometers(agY.Y).Value,
					DisplacementMaxZ = Length.Micrometers(agY.Z).Value,
					DisplacementMaxTotal = Length.Micrometers(agY.Length).Value,
					DisplacementSDX = Length.Micrometers(agD.X).Value,
					DisplacementSDY = Length.Micrometers(agD.Y).Value,
					DisplacementSDZ = Length.Micrometers(agD.Z).Value,
					DisplacementSDTotal = Length.Micrometers(agD.Length).Value,
				};
			}

			return new TrackCellCycleFeature
			{
				MinTime = double.NaN,
				MaxTime = double.NaN,
				AvgTime = double.NaN,
				SDTime = double.NaN,
				DisplacementAvgX = double.NaN,
				DisplacementAvgY = double.NaN,
				DisplacementAvgZ = double.NaN,
				DisplacementAvgTotal = double.NaN,
				DisplacementMinX = double.NaN,
				DisplacementMinY = double.NaN,
				DisplacementMinZ = double.NaN,
				DisplacementMinTotal = double.NaN,
				DisplacementMaxX = double.NaN,
				DisplacementMaxY = double.NaN,
				DisplacementMaxZ = double.NaN,
				DisplacementMaxTotal = double.NaN,
				DisplacementSDX = double.NaN,
				DisplacementSDY = double.NaN,
				DisplacementSDZ = double.NaN,
				DisplacementSDTotal = double.NaN,
			};
		}

		/// <summary>
		/// Cell-cycle position of one object along its first-parent chain: the time and
		/// displacement since the nearest and the farthest split ancestor, and where the object
		/// sits in its current cycle. An object with no split ancestor yields NaN.
		/// </summary>
		public TrackedCellCycleFeature CalculateCellCycle(long objectId)
		{
			if (IsEmpty || !Nodes.TryGetValue(objectId, out Node<TrackNodeData> node))
			{
				return new TrackedCellCycleFeature
				{
					TimeSinceFirstDivision = double.NaN,
					TimeSincePreviousDivision = double.NaN,
					TimeSincePreviousDivisionNormalized = double.NaN,
					TimeOfCurrentCycle = double.NaN,
					FirstDisplacementX = double.NaN,
					FirstDisplacementY = double.NaN,
					FirstDisplacementZ = double.NaN,
					FirstDisplacementTotal = double.NaN,
					PreviousDisplacementX = double.NaN,
					PreviousDisplacementY = double.NaN,
					PreviousDisplacementZ = double.NaN,
					PreviousDisplacementTotal = double.NaN,
				};
			}

			Node<TrackNodeData> firstDivisionNode = null;
			Node<TrackNodeData> previousDivisionNode = null;
			Node<TrackNodeData> currentDivisionNode = null;

			var parent = node;
			// Walks up through first parents only, so other branches at a merge are ignored. The
			// first split met becomes the previous division and the last one, nearest the root,
			// the first division. The object's own split is not considered on the way up.
			while (parent.HasParents)
			{
				parent = parent.Parents.First();
				if (parent.ChildCount > 1)
				{
					if (previousDivisionNode == null)
					{
						previousDivisionNode = parent;
					}
					firstDivisionNode = parent;
				}
			}

			if (previousDivisionNode == null)
			{
				return new TrackedCellCycleFeature
				{
					TimeSinceFirstDivision = double.NaN,
					TimeSincePreviousDivision = double.NaN,
					TimeSincePreviousDivisionNormalized = double.NaN,
					TimeOfCurrentCycle = double.NaN,
					FirstDisplacementX = double.NaN,
					FirstDisplacementY = double.NaN,
					FirstDisplacementZ = double.NaN,
					FirstDisplacementTotal = double.NaN,
					PreviousDisplacementX = double.NaN,
					PreviousDisplacementY = double.NaN,
					PreviousDisplacementZ = double.NaN,
					PreviousDisplacementTotal = double.NaN,
				};
			}

			var child = node;
			// Walks down through first children, starting at the object itself, until a split. If
			// the object itself splits, it is its own current division and the normalized time is
			// 1. Reaching a leaf leaves currentDivisionNode null, and both cycle fields are then
			// NaN.
			while (child.HasChildren)
			{
				if (child.ChildCount > 1)
				{
					currentDivisionNode = child;
					break;
				}
				child = child.Children.First();
			}

			var firstDX = node.Data.X - firstDivisionNode.Data.X;
			var firstDY = node.Data.Y - firstDivisionNode.Data.Y;
			var firstDZ = node.Data.Z - firstDivisionNode.Data.Z;
			var firstLength = Math.Sqrt(firstDX * firstDX + firstDY * firstDY + firstDZ * firstDZ);

			var previousDX = node.Data.X - previousDivisionNode.Data.X;
			var previousDY = node.Data.Y - previousDivisionNode.Data.Y;
			var previousDZ = node.Data.Z - previousDivisionNode.Data.Z;
			var previousLength = Math.Sqrt(previousDX * previousDX + previousDY * previousDY + previousDZ * previousDZ);

			// Example: previous division at T 10, the object at T 16 and the next division at T 34
			// give TimeSincePreviousDivision 6, TimeOfCurrentCycle 24 and a normalized value of
			// 0.25.
			return new TrackedCellCycleFeature
			{
				TimeSinceFirstDivision = node.Data.T - firstDivisionNode.Data.T,
				TimeSincePreviousDivision = node.Data.T - previousDivisionNode.Data.T,
				TimeSincePreviousDivisionNormalized = currentDivisionNode != null
					? (node.Data.T - previousDivisionNode.Data.T) / (currentDivisionNode.Data.T - previousDivisionNode.Data.T)
					: double.NaN,
				TimeOfCurrentCycle = currentDivisionNode != null
					? currentDivisionNode.Data.T - previousDivisionNode.Data.T
					: double.NaN,
				FirstDisplacementX = Length.Micrometers(firstDX).Value,
				FirstDisplacementY = Length.Micrometers(firstDY).Value,
				FirstDisplacementZ = Length.Micrometers(firstDZ).Value,
				FirstDisplacementTotal = Length.Micrometers(firstLength).Value,
				PreviousDisplacementX = Length.Micrometers(previousDX).Value,
				PreviousDisplacementY = Length.Micrometers(previousDY).Value,
				PreviousDisplacementZ = Length.Micrometers(previousDZ).Value,
				PreviousDisplacementTotal = Length.Micrometers(previousLength).Value,
			};
		}
		#endregion
	}
}

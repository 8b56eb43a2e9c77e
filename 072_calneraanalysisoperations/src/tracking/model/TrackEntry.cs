/*
 * Graph node used by the similarity measures. It gives the straight-line distance in X, Y and Z to
 * another node or to a point, finds a root by walking its parents breadth first, and checks for a
 * direct link to a child.
 */
using calnera.objectstore.featureprovider.graph;
using calnera.analysis.core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysisoperations.tracking.model
{
	internal class TrackEntry : Node<FeatureTrackNodeData>
	{
		public double Distance(TrackEntry entry)
		{
			double diffx = Data.X - entry.Data.X;
			double diffy = Data.Y - entry.Data.Y;
			double diffz = Data.Z - entry.Data.Z;
			return Math.Sqrt(diffx * diffx + diffy * diffy + diffz * diffz);
		}

		internal double Distance(Point3DF point)
		{
			double diffx = Data.X - point.X;
			double diffy = Data.Y - point.Y;
			double diffz = Data.Z - point.Z;
			return Math.Sqrt(diffx * diffx + diffy * diffy + diffz * diffz);
		}

		/// <summary>
		/// The walk stops at the first parentless node it dequeues, so a merged track with several
		/// roots yields only the root with the fewest levels between it and this node.
		/// </summary>
		internal IEnumerable<TrackEntry> GetRoots()
		{
			if(!HasParents)
			{
				yield return this;
				yield break;
			}

			Queue<TrackEntry> queue = [];
			queue.Enqueue(this);

			while(queue.Count > 0)
			{
				var entry = queue.Dequeue();

				if(!entry.HasParents)
				{
					yield return entry;
					yield break;
				}

				foreach(var parent in entry.Parents)
				{
					queue.Enqueue((TrackEntry)parent);
				}
			}
		}

		/// <summary>
		/// Only direct children are checked, not deeper descendants; a node with no Children list
		/// is never connected.
		/// </summary>
		internal bool IsConnected(TrackEntry entry)
		{
			if(Children == null)
				return false;

			return Children.Contains(entry);
		}
	}
}

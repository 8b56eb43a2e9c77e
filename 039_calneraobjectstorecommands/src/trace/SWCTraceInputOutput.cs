/*
 * Reads and writes neuron traces in the SWC text format. Each line holds id, type, x, y, z, radius
 * and parent id, and a negative parent marks a root. LoadSWC builds a TraceHierarchy tree,
 * converts micrometers to pixels with the image's pixel size, and inserts one trace object per
 * trace that TraceBuilder extracts. WriteSWC walks each selected trace breadth first and writes
 * nodes and intermediate points back in micrometers. Both directions map type codes through the
 * same table order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.trace;
using Microsoft.Extensions.Logging;
using LogManager = Microsoft.Extensions.Logging.LogManager;

namespace calnera.objectstore.commands.trace
{
	class SWCTraceInputOutput
    {
		/// <summary>
		/// The index is the SWC type code: 0 undefined, 1 soma, 2 axon, 3 basal dendrite, 4 apical
		/// dendrite. The reverse switch below must keep the same numbering.
		/// </summary>
		private static readonly SemanticType[] BasicSWCMapping = new SemanticType[]{SemanticType.Undefined, SemanticType.Soma, SemanticType.Axon, SemanticType.BasalDendrite, SemanticType.ApicalDendrite};

		private static SemanticType TranslateType(int typeId)
		{
			// Codes outside the table, such as 5 or higher or negative values, fall back to
			// Undefined.
			if (typeId < 0 || typeId >= BasicSWCMapping.Length)
				return SemanticType.Undefined;
			return BasicSWCMapping[typeId];
		}

		private static int TranslateType(SemanticType type)
		{
			switch (type)
			{
				case SemanticType.Undefined:
					return 0;
				case SemanticType.Soma:
					return 1;
				case SemanticType.Axon:
					return 2;
				case SemanticType.BasalDendrite:
					return 3;
				case SemanticType.ApicalDendrite:
					return 4;
				default:
					return 0;
			}
		}

		public static bool TryParseDouble(string invariantString, out double value)
		{
			// Commas are turned into dots, so "1,5" parses as 1.5 under the invariant culture.
			invariantString = invariantString.Replace(',', '.');
			return Double.TryParse(invariantString, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
		}

		/// <summary>
		/// Reads a trace from an SWC file, and writes it to a target object store. Returns the ids of the created trace objects.
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="document">only required for the pixelsize, needed to convert values in micrometers to a pixel-space representation</param>
		/// <param name="target"></param>
		/// <param name="translation">required to write features before the objects are available</param>
		/// <param name="monitor"></param>
		public static long[] LoadSWC(string filename, Document document, IObjectStoreFactory target, ObjectTranslation translation, IProgressMonitor monitor)
        {
			int orphans = 0;

			PixelSize pixelSize = PixelSize.Default;
			using (var storeCommands = target.CreateCommands())
			{
				IImage5D image = storeCommands.GetImage(document.ImageContainer, translation.ScopeId);
				if (image != null)
					pixelSize = image.PixelSize;
			}

			try
            {
				var builder = new TraceBuilder();
				// Placeholder nodes keyed by a parent id not yet read. Their children move onto
				// the real node when that id appears, and any placeholder left at the end has its
				// children promoted to roots.
				Dictionary<int, TraceHierarchy> orphanedNodes = new Dictionary<int, TraceHierarchy>();

                using (StreamReader rd = new StreamReader(filename))
                {
                    string line;

					Dictionary<int, TraceHierarchy> discoveredNodes = new Dictionary<int, TraceHierarchy>();

					while ((line = rd.ReadLine()) != null)
                    {
                        if (line.StartsWith("#"))
                            continue; // ignore comments

                        var parts = line.Split(' ');
                        // Only lines split by single spaces into exactly seven fields are used.
                        // Lines with tabs or repeated spaces are skipped silently, along with
                        // unparsable ones.
                        if (parts.Length != 7)
                            continue; // malformed line
                        int id, type, parentId;
                        double x, y, z, r;
                        if (!int.TryParse(parts[0], out id) ||
                            !int.TryParse(parts[1], out type) ||
                            !TryParseDouble(parts[2], out x) ||
                            !TryParseDouble(parts[3], out y) ||
                            !TryParseDouble(parts[4], out z) ||
                            !TryParseDouble(parts[5], out r) ||
                            !int.TryParse(parts[6], out parentId))
                            continue;

                        // scale into pixel coordinate system
                        x /= pixelSize.X; y /= pixelSize.Y; z /= pixelSize.Z; r /= pixelSize.X; 

						// Coordinates were divided by the pixel size just above: x = 10
						// micrometers with pixel size 0.5 gives 20 pixels. The radius uses the X
						// pixel size.
						var node = new TraceHierarchy(new TracePoint(x, y, z, r), TranslateType(type));
						discoveredNodes[id] = node;

						TraceHierarchy orphan;
						if (orphanedNodes.TryGetValue(id, out orphan))
						{
							// Adopts children that referenced this id before its line appeared. It
							// then drops the placeholder so it is not later promoted or counted.
							node.AddChildren(orphan.Children);
							orphanedNodes.Remove(id);
						}

						if (parentId < 0)
						{
							builder.Roots.Add(node);
							continue;
						}

						TraceHierarchy parent;
						if (discoveredNodes.TryGetValue(parentId, out parent))
						{
							parent.AddChildren(new TraceHierarchy[] { node });
						}
						else
						{
							if (!orphanedNodes.TryGetValue(parentId, out parent))
							{
								parent = new TraceHierarchy(new TracePoint(), SemanticType.Undefined);
								orphanedNodes[parentId] = parent;
							}
							parent.AddChildren(new TraceHierarchy[] { node});

						}
                    }
                }

				// For unresolved placeholders, the children become roots. orphans counts missing
				// parent ids, not child lines, and each missing id is logged once.
				foreach(var kvp in orphanedNodes)
				{
					foreach(var child in kvp.Value.Children)
						builder.Roots.Add(child);
					orphans++;

					LogManager.GetLogger(typeof(SWCTraceInputOutput)).Info($"SWC entry references unknown parent node '{kvp.Key}'");
				}

				if (orphans > 0)
					LogManager.GetLogger(typeof(SWCTraceInputOutput)).Warn($"SWC file contained {orphans} lines with unknown parent references. " +
						$"This is not allowed (Parent nodes are required to be declared before their descendants). Filename: {filename}");

				if (builder.Roots.Count == 0)
					LogManager.GetLogger(typeof(SWCTraceInputOutput)).Warn("SWC file contains no root entry (which will result in an empty trace). Filename: " + filename);


				using (var updater = new ObjectStoreUpdater(target))
				{
					List<long> ids = new List<long>();
					foreach (var layout in builder.ExtractTraces(new double[] { pixelSize.X, pixelSize.Y, pixelSize.Z }))
					{
						// Each extracted layout becomes one trace object. The first is named
						// "Trace (file)", and later ones "Trace 2 (file)", "Trace 3 (file)" and so
						// on, since the index is ids.Count + 1.
						var result = new TraceObject
						{
							Name = ids.Count == 0 ? String.Format("Trace ({0})", filename) : String.Format("Trace {1} ({0})", filename, ids.Count + 1),
							Color = 0,
							Layout = layout,
							ScopeID = translation.ScopeId
						};
						result.Layout.TraceObject = result;
						result.Geometries = new List<geometry.Geometry>
						{
							new geometry.BoundingBoxGeometry(layout.GetBounds(pixelSize.X, pixelSize.Y, pixelSize.Z))
						};
						updater.InsertObject(result);

						ids.Add(result.Id);
					}
					return ids.ToArray();
				}


			}
			catch (Exception ex)
            {
				LogManager.GetLogger(typeof(SWCTraceInputOutput)).Error(ex);
            }
			// Any exception while parsing or inserting is logged and yields an empty array, so
			// callers cannot tell a failure from a file without traces.
			return new long[0];
        }

		public static void WriteSWC(string filename, IObjectStoreFactory source, ICollection<Selection> selections, PixelSize pixelSize, IProgressMonitor monitor)
        {
            try
            {
                using (var writer = new StreamWriter(filename))
                {
					using (var cmd = source.CreateCommands())
					{
						// The sorted set drops ids repeated across selections and fixes the write
						// order to ascending object id.
						var ids = new SortedSet<long>();

						foreach (var selection in selections)
						{
							// Selections with explicit ids are used as given. Others are resolved
							// by loading their matching objects from the store.
							var lookupIds = selection.Ids ?? ObjectStoreHelper.LoadObjects(cmd.Store, selection).Select(info => info.Id).ToArray();
							foreach(var lookupId in lookupIds)
								ids.Add(lookupId);
						}

						monitor.BeginTask(ids.Count);
						// SWC ids start at 1 and keep counting across all traces, so nodes of
						// different traces never share an id in the file.
						long id = 1;
						foreach (var traceObjectId in ids)
						{
							var layout = cmd.GetTraceLayout(traceObjectId);
							WriteTrace(writer, pixelSize, layout, monitor.Token, ref id);
							monitor.Worked();
						}
						monitor.Done();
					}
                }
            }
			catch (Exception ex)
			{
				LogManager.GetLogger(typeof(SWCTraceInputOutput)).Error(ex);
			}
        }

        private static void WriteTrace(StreamWriter writer, PixelSize pixelSize, TraceLayout layout, CancellationToken token, ref long id)
        {
            // Only neuron traces are written. Other types produce no output, though the monitor
            // still counts them as worked.
            if (layout.Trace.Type != TraceType.Neuron)
                return;

            var trace = AugmentedTrace.AugmentTrace(layout.Trace);
			HashSet<TraceBase> visited = new HashSet<TraceBase>();
			Dictionary<TraceNode, long> nodeIds = new Dictionary<TraceNode, long>();

			// Breadth-first walk: roots are written first with parent -1, then each dequeued node
			// writes its outgoing edges.
			Queue<TraceNode> queue = new Queue<TraceNode>();
            foreach (var root in trace.Roots)
			{
				visited.Add(root);
				queue.Enqueue(root);
				WritePoint(writer, pixelSize, id, TranslateType(trace.GetComponentType(root)), root.Position, -1);
				nodeIds[root] = id;
				++id;
			}

			while(queue.Count > 0)
            {
                if (token.IsCancellationRequested)
                    return; // stop preparing

				var current = queue.Dequeue();
                var startId = nodeIds[current];
				var startComponent = TranslateType(trace.GetComponentType(current));

                var outgoing = trace.GetOutgoing(current);
                foreach (var edge in outgoing)
                {
                    long parent = startId;
                    // An edge's supporting points become a chain of nodes typed like the start
                    // node. Example: start id 4, counter at 5, and two supporting points write ids
                    // 5 (parent 4) and 6 (parent 5), then the end node 7 (parent 6).
                    foreach (var interim in edge.SupportingPoints)
                    {
						WritePoint(writer, pixelSize, id, startComponent, interim, parent);
						parent = id;
                        ++id;
                    }
					WritePoint(writer, pixelSize, id, TranslateType(trace.GetComponentType(edge.EndNode)), edge.EndNode.Position, parent);
					nodeIds[edge.EndNode] = id;
					++id;
					// visited keeps a node from being queued twice when several edges reach it. It
					// is still written once per incoming edge.
					if (!visited.Contains(edge.EndNode))
					{
						visited.Add(edge.EndNode);
						queue.Enqueue(edge.EndNode);
					}

                }
			}
        }

        private static void WritePoint(StreamWriter writer, PixelSize pixelSize, long id, int type, TracePoint point, long parentId)
        {
            // Inverse of the scaling in LoadSWC: pixel coordinates are multiplied by the pixel
            // size, and the radius is scaled with X. Invariant culture keeps dots as decimal
            // separators.
            double x = point.X * pixelSize.X;
            double y = point.Y * pixelSize.Y;
            double z = point.Z * pixelSize.Z;
            double r = point.Radius * pixelSize.X;
			writer.WriteLine($"{id} {type} {x.ToString(CultureInfo.InvariantCulture)} {y.ToString(CultureInfo.InvariantCulture)} " +
				$"{z.ToString(CultureInfo.InvariantCulture)} {r.ToString(CultureInfo.InvariantCulture)} {parentId}");
        }

    }
}

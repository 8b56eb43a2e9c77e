/*
 * Works out where to draw the data links between pipeline operations on numbered lines.
 * PipelineConnectionLayout.Init walks the inner operations and collects the output ports each one
 * reads. It places every link on the lowest allowed line that no existing link on that line
 * overlaps, using PipelineConnection.HasOverlap as the test. The results are the sorted
 * Connections list and MaxLine, the highest line used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using calnera.analysis.core;

namespace calnera.analysisui.controls
{
    /// <summary>
    /// One link from operation FromIdx to operation ToIdx, placed on Line. FromOutputType records
    /// whether the link leaves output port 0 or another port.
    /// </summary>
    internal class PipelineConnection
    {
        #region Constructors
        public PipelineConnection(int fromIdx, PortType fromOutputType, int toIdx, int line)
        {
            FromIdx = fromIdx;
            FromOutputType = fromOutputType;
            ToIdx = toIdx;
            Line = line;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Two spans on the same line overlap only when their open intervals intersect, so spans
        /// that merely share an endpoint can share a line. Against an existing 2→5, a new 5→7 does
        /// not overlap because 5 &lt; 5 is false, while 4→6 does overlap.
        /// </summary>
        public bool HasOverlap(int fromIndex, int toIndex, int line)
        {
            return Line == line
                && toIndex > FromIdx && fromIndex < ToIdx;
        }
        #endregion

        #region Public fields
        public int FromIdx;
        public PortType FromOutputType;
        public int ToIdx;
        public int Line;
        #endregion
    }

    internal class PipelineConnectionLayout
    {
        #region Constructors
        /// <summary>
        /// A MaxLine of -1 means no line is in use yet. ShowAll includes every operation and direct
        /// links; SingleSide puts all links on consecutive lines instead of splitting them by
        /// parity.
        /// </summary>
        public PipelineConnectionLayout(bool showAll, bool singleSide)
        {
            MaxLine = -1; // No line
            Connections = new List<PipelineConnection>();
            ShowAll = showAll;
            SingleSide = singleSide;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Rebuilds the layout from scratch, so it can be called again after the pipeline changes.
        /// The first and last operations are never link targets, and hidden operation ids are
        /// skipped.
        /// </summary>
        public void Init(Pipeline pipeline)
        {
            int opCount = pipeline.Count;

            MaxLine = -1;
            Connections = new List<PipelineConnection>();

            // For each operation
            for (int toIdx = 1; toIdx < opCount - 1; toIdx++)
            {
                OperationAdapter toAdapter = pipeline[toIdx];
                if (Array.IndexOf(hiddenOperationIds, toAdapter.OperationDescriptor.Identifier) == -1)
                {
                    if (ShowAll ||
                        toAdapter.OperationDescriptor.Category.OrderedIndex > OperationCategory.CreateObjectsOperations.OrderedIndex)
                    {
                        List<OutputPort> connected = GetConnected(toAdapter);
                        foreach (OutputPort outputPort in connected)
                        {
                            OperationAdapter fromAdapter = outputPort.Owner.Adapter;
                            int fromIdx = pipeline.IndexOf(fromAdapter);
                            if (fromIdx < 0)
                                continue;

                            // Is last operation connected to port 0?
                            if (!ShowAll &&
                                outputPort.Index == 0 &&
                                connected.Count == 1 &&
                                fromIdx == toIdx - 1)
                            {
                                continue; // Do not include in overview
                            }

                            // With SingleSide the line search starts at 0 and steps by 1.
                            // Otherwise it starts at toIdx % 2 and steps by 2, so odd target
                            // indexes use odd lines and even ones use even lines. For toIdx 3 the
                            // candidates are 1, 3, 5 and so on until one is free.
                            int availableConnections = SingleSide ? 0 : toIdx % 2;

                            while (!IsAvailable(fromIdx, toIdx, availableConnections))
                            {
                                availableConnections += SingleSide ? 1 : 2;
                            }

                            AddConnection(fromIdx, outputPort.Index == 0 ? PortType.Normal : PortType.Invert, toIdx, availableConnections);

                            MaxLine = Math.Max(MaxLine, availableConnections);
                        }
                    }
                }
            }

            // The final order is by line, then source index, then target index.
            Connections = Connections.OrderBy(x => x.Line).ThenBy(x => x.FromIdx).ThenBy(x => x.ToIdx).ToList();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Collects the distinct output ports feeding the first six inputs, capped at six ports.
        /// Any exception yields an empty list, so that operation gets no links.
        /// </summary>
        private List<OutputPort> GetConnected(OperationAdapter source)
        {
            try
            {
                return
                    source.Operation.InputPorts
                        .Take(MaxInputPorts)
                        .Where(input => input.IsConnected)
                        .SelectMany(input => input.GetConnectedPorts())
                        .Distinct()
                        .Take(MaxOutputPorts)
                    .ToList();
            }
            catch
            {
                return new List<OutputPort>();
            }
        }
        private bool IsAvailable(int fromIdx, int toIdx, int line)
        {
            return !Connections.Any(c => c.HasOverlap(fromIdx, toIdx, line));
        }
        private void AddConnection(int fromIdx, PortType fromOutputType, int toIdx, int line)
        {
            Connections.Add(new PipelineConnection(fromIdx, fromOutputType, toIdx, line));
        }

        #endregion

        #region Public properties
        public List<PipelineConnection> Connections
        {
            get;
            private set;
        }
        public int MaxLine
        {
            get;
            private set;
        }
        public bool SingleSide
        {
            get;
            private set;
        }

        public bool ShowAll
        {
            get;
            private set;
        }
        #endregion

        #region Private fields
        private const int MaxOutputPorts = 6;
        private const int MaxInputPorts = 6;
        /// <summary>
        /// Operations with these descriptor identifiers are never link targets in the layout.
        /// </summary>
        static string[] hiddenOperationIds = new[] { "calnera.analysis.selection", "calnera.analysis.store.StoreAnnotation", "calnera.analysis.endOfPipeline" };
        #endregion
    }
}

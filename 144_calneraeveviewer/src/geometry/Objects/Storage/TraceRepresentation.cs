/*
 * Holds the drawable geometry of one trace in six concurrent dictionaries keyed by CompoundId,
 * each mapping an id to a bag of TraceGeometryInstance: node points, supporting points, lines,
 * node spheres, cones and caps. SetNodes, SetSurfaces and SetLines fill the bags, and each ends
 * with RefreshVisualization. SetStyle walks the trace's components, edges and component
 * connections, asks a TracePartColorSelector for colors, and writes surface color and line width
 * onto the instances found under node ids, edge ids or (edge id, index) keys. RefreshVisualization
 * applies opacity, render mode, shine-through and halo to every instance. updateVisibility and
 * SetCustomVisibilityForMode work out whether the object is visible and hand that, with the
 * visualization mode, to SetIndividualVisibility, which decides which dictionaries are shown.
 */
namespace calnera.eveviewer.geometry.Objects.Storage
{
    using calnera.eve;
    using calnera.eve.Rendering.Geometry;
    using calnera.eveviewer.geometry.objects;
    using calnera.eveviewer.geometry.Objects.Geometry;
    using calnera.objectstore;
    using calnera.objectstore.styles;
    using calnera.objectstore.styles.trace;
    using calnera.visionui;
    using Microsoft.Extensions.Logging;
    using SharpDX;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Color = System.Drawing.Color;

    /// <summary>
    /// This class joins the function of all trace representations together.
    /// </summary>
    /// <remarks>
    /// Representations are normally created in the AbstractObjectManager buildout rotatines.
    /// </remarks>
    /// <seealso cref="TraceDrawingManager" />
    internal class TraceRepresentation : ObjectRepresentation
    {
        #region TraceRepresentationMembers
        /// <summary>
        /// Point instances get the style's line width multiplied by this factor, so a Normal width
        /// of 3f gives points a width of 15f.
        /// </summary>
        private static readonly int PointSizeFactor = 5;

        /// <summary>
        /// Used only to log exceptions thrown while visibility flags are set in parallel.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(TraceRepresentation));

        /// <summary>
        /// Written by UpdateBoundingBoxStyle during SetStyle. Any value other than AsDefined makes
        /// RefreshVisualization paint the bounding box white.
        /// </summary>
        private BoundingBoxColor m_boundingBoxColor;

        #region Geometry

        // Helper dictionaries for easier access
        private ConcurrentDictionary<CompoundId, ConcurrentBag<TraceGeometryInstance>> m_nodePoints = new ConcurrentDictionary<CompoundId, ConcurrentBag<TraceGeometryInstance>>();

        /// <summary>
        /// Looked up in two ways: by node id for an edge's start and end nodes, and by (edge id,
        /// index) for each supporting point of an edge. m_nodePoints above is searched with the
        /// same two kinds of key.
        /// </summary>
        private ConcurrentDictionary<CompoundId, ConcurrentBag<TraceGeometryInstance>> m_supportingPoints = new ConcurrentDictionary<CompoundId, ConcurrentBag<TraceGeometryInstance>>();

        /// <summary>
        /// Keyed by edge id. For a connection whose end component is a spine, the (edge id, 0) and
        /// (edge id, 1) keys are also read, and they take different colors.
        /// </summary>
        private ConcurrentDictionary<CompoundId, ConcurrentBag<TraceGeometryInstance>> m_lines = new ConcurrentDictionary<CompoundId, ConcurrentBag<TraceGeometryInstance>>();

        /// <summary>
        /// Keyed by node id and colored per node. UpdateNodePointScaling rescales these separately
        /// from the node points.
        /// </summary>
        private ConcurrentDictionary<CompoundId, ConcurrentBag<TraceGeometryInstance>> m_nodeSpheres = new ConcurrentDictionary<CompoundId, ConcurrentBag<TraceGeometryInstance>>();

        /// <summary>
        /// Filled by SetSurfaces with instances of type CONE and keyed by edge id. Together with
        /// m_caps, this decides whether Cone mode can be shown.
        /// </summary>
        private ConcurrentDictionary<CompoundId, ConcurrentBag<TraceGeometryInstance>> m_cones = new ConcurrentDictionary<CompoundId, ConcurrentBag<TraceGeometryInstance>>();

        /// <summary>
        /// Keyed by node id. Caps are looked up through the start and end nodes of each edge.
        /// </summary>
        private ConcurrentDictionary<CompoundId, ConcurrentBag<TraceGeometryInstance>> m_caps = new ConcurrentDictionary<CompoundId, ConcurrentBag<TraceGeometryInstance>>();

        #endregion
        #endregion  // TraceRepresentationMembers

        /// <summary>
        /// A new instance is built on every access. It has empty dictionaries and no Style, so
        /// RefreshVisualization returns at once for it.
        /// </summary>
        public static TraceRepresentation Empty
        {
            get
            {
                return new TraceRepresentation();
            }
        }

        /// <summary>
        /// Both cones and caps must be present. A trace that has only one of the two reports no
        /// surfaces.
        /// </summary>
        internal bool HasSurfaces
        {
            get
            {
                // do not use geometry.Length (expensive because we would need to create a new list containing *all* geometrys)
                return this.m_cones.Any() && this.m_caps.Any();
            }
        }

        internal int Faces { get; set; }

        /// <summary>
        /// This constructor is need for the static Empty member but should not be used elsewhere.
        /// </summary>
        protected TraceRepresentation() { }

        /// <summary>
        /// The base class receives every argument. The geometry dictionaries start empty and are
        /// filled later by SetNodes, SetSurfaces and SetLines.
        /// </summary>
        public TraceRepresentation(long objectId, string name, byte objectType, ObjectStyle objectStyle, int z1, int z2, int t1, int t2, bool loadFromPrimary, string[] tags)
            : base(objectId, name, objectType, objectStyle, z1, z2, t1, t2, loadFromPrimary, tags)
        {
        }

        public void SetStyle(ObjectStyle style, Trace trace)
        {
            // Style is assigned first because UpdateLineStyle and UpdateEdgePointStyle read
            // Style.TraceLineWidth during the updates below.
            this.Style = style;

            // One selector, chosen for this trace, object id and style, supplies every edge, node
            // and connection color for the updates that follow.
            TracePartColorSelector colorSelector = TracePartColorSelector.GetColorSelector(trace, this.ObjectId, style);
            this.UpdatePointStyle(colorSelector, trace);
            this.UpdateLineStyle(colorSelector, trace);
            this.UpdateConeCapStyle(colorSelector, trace);
            this.UpdateSphereStyle(colorSelector, trace);
            // The bounding box color depends only on the kind of the style color, not on any trace
            // part.
            this.UpdateBoundingBoxStyle(style.Color.Kind);

            // All colors are in place before render mode, opacity and halo are applied to every
            // instance.
            RefreshVisualization();
        }

        private void UpdateBoundingBoxStyle(StyleColorKind kind)
        {
            // The value is reset first, so a later style with a non-conditional color kind returns
            // the box to AsDefined.
            m_boundingBoxColor = BoundingBoxColor.AsDefined;
            if (kind == StyleColorKind.ConditionOnSelection || kind == StyleColorKind.ConditionOnSelectionAndPrimaryIntensity ||
                kind == StyleColorKind.ConditionSurface || kind == StyleColorKind.ConditionSurfaceAndPrimaryIntensity)
            {
                m_boundingBoxColor = BoundingBoxColor.FixedBright;
            }
        }

        /// <summary>
        /// Each node that has sphere geometry gets the color of that node within its component.
        /// Nodes without spheres are skipped.
        /// </summary>
        private void UpdateSphereStyle(TracePartColorSelector colorSelector, Trace trace)
        {
            foreach (TraceComponent component in trace.Components)
            {
                foreach (TraceNode node in component.Nodes)
                {
                    if (m_nodeSpheres.TryGetValue(new CompoundId(node.Id), out ConcurrentBag<TraceGeometryInstance> nodeSphereGeometry))
                    {
                        Color3 nodeColor = Color3FromColor(colorSelector.GetNodeColor(component, node));
                        foreach (TraceGeometryInstance instance in nodeSphereGeometry)
                        {
                            instance.GeoInstance.SurfaceColor = nodeColor;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cones take the neurite color from GetEdgeColor, and the spine color output is discarded.
        /// Caps at the edge ends take node colors. Component connections use the connection color,
        /// and each end node is colored within its own component.
        /// </summary>
        private void UpdateConeCapStyle(TracePartColorSelector colorSelector, Trace trace)
        {
            Color neuriteColor = default, spineColor = default;
            foreach (TraceComponent component in trace.Components)
            {
                foreach (TraceEdge edge in component.Edges)
                {
                    colorSelector.GetEdgeColor(component, edge, out spineColor, out neuriteColor);
                    UpdateEdgeConeCapStyle(edge, neuriteColor,
                        colorSelector.GetNodeColor(component, edge.StartNode), colorSelector.GetNodeColor(component, edge.EndNode));
                }
            }

            Color componentConnectionColor = default;
            foreach (TraceComponentConnection connection in trace.ComponentConnections)
            {
                colorSelector.GetConnectionColor(connection, out spineColor, out componentConnectionColor);
                UpdateEdgeConeCapStyle(connection, componentConnectionColor,
                    colorSelector.GetNodeColor(connection.StartComponent, connection.StartNode), colorSelector.GetNodeColor(connection.EndComponent, connection.EndNode));
            }
        }

        /// <summary>
        /// A cap is keyed by node id, so a node shared by several edges is recolored once per edge,
        /// and the last call overwrites the earlier ones.
        /// </summary>
        private void UpdateEdgeConeCapStyle(TraceEdge edge, Color edgeColor, Color startNodeColor, Color endNodeColor)
        {
            if (m_cones.TryGetValue(new CompoundId(edge.Id), out ConcurrentBag<TraceGeometryInstance> edgeGeometry))
            {
                foreach (TraceGeometryInstance instance in edgeGeometry)
                {
                    instance.GeoInstance.SurfaceColor = Color3FromColor(edgeColor);
                }
            }

            if (m_caps.TryGetValue(new CompoundId(edge.StartNode.Id), out ConcurrentBag<TraceGeometryInstance> capGeometry))
            {
                foreach (TraceGeometryInstance instance in capGeometry)
                {
                    instance.GeoInstance.SurfaceColor = Color3FromColor(startNodeColor);
                }
            }

            if (m_caps.TryGetValue(new CompoundId(edge.EndNode.Id), out capGeometry))
            {
                foreach (TraceGeometryInstance instance in capGeometry)
                {
                    instance.GeoInstance.SurfaceColor = Color3FromColor(endNodeColor);
                }
            }
        }

        /// <summary>
        /// Lines inside components take the neurite color. Connections that end in a spine
        /// component have their line split into parts colored differently, and every other
        /// connection gets the connection color.
        /// </summary>
        private void UpdateLineStyle(TracePartColorSelector colorSelector, Trace trace)
        {
            Color neuriteColor = default, spineColor = default;
            foreach (TraceComponent component in trace.Components)
            {
                foreach (TraceEdge edge in component.Edges)
                {
                    colorSelector.GetEdgeColor(component, edge, out spineColor, out neuriteColor);
                    UpdateEdgeLineStyle(edge, neuriteColor);
                }
            }

            Color componentConnectionColor = default;
            foreach (TraceComponentConnection connection in trace.ComponentConnections)
            {
                colorSelector.GetConnectionColor(connection, out spineColor, out componentConnectionColor);
                if (connection.EndComponent.Type == SemanticType.Spine)
                {
                    // The start node's color is passed as the neurite color, so the part of the
                    // line next to the start node matches that node.
                    Color startNodeColor = colorSelector.GetNodeColor(connection.StartComponent, connection.StartNode);
                    UpdateSpineEdgeLineStyle(connection, startNodeColor, componentConnectionColor);
                }
                else
                {
                    UpdateEdgeLineStyle(connection, componentConnectionColor);
                }
            }
        }

        /// <summary>
        /// The (id, 0) part gets neuriteColor, which the caller sets to the start node color. The
        /// (id, 1) part and any instance stored under the plain edge id get spineColor.
        /// </summary>
        private void UpdateSpineEdgeLineStyle(TraceEdge spineEdge, Color neuriteColor, Color spineColor)
        {
            if (m_lines.TryGetValue(new CompoundId(spineEdge.Id, 0), out ConcurrentBag<TraceGeometryInstance> startLine))
            {
                UpdateLineStyle(startLine, neuriteColor);
            }

            if (m_lines.TryGetValue(new CompoundId(spineEdge.Id, 1), out ConcurrentBag<TraceGeometryInstance> endLine))
            {
                UpdateLineStyle(endLine, spineColor);
            }

            if (m_lines.TryGetValue(new CompoundId(spineEdge.Id), out ConcurrentBag<TraceGeometryInstance> muchLine))
            {
                UpdateLineStyle(muchLine, spineColor);
            }
        }

        private void UpdateEdgeLineStyle(TraceEdge edge, Color edgeColor)
        {
            if (m_lines.TryGetValue(new CompoundId(edge.Id), out ConcurrentBag<TraceGeometryInstance> edgeLine))
            {
                UpdateLineStyle(edgeLine, edgeColor);
            }
        }

        /// <summary>
        /// Every line gets the same width from the style. For example, TraceLineWidth.Wide gives
        /// 5f, and unknown values give 3f.
        /// </summary>
        private void UpdateLineStyle(IEnumerable<TraceGeometryInstance> lines, Color color)
        {
            Color3 sysColor = Color3FromColor(color);
            foreach (TraceGeometryInstance instance in lines)
            {
                instance.GeoInstance.SurfaceColor = sysColor;
                instance.GeoInstance.LineWidth = GetLineWidth(this.Style.TraceLineWidth);
            }
        }

        /// <summary>
        /// Updates the high level style of all points of the trace.
        /// </summary>
        /// <param name="colorSelector"> The color selector used to update the point style.</param>
        /// <param name="trace"> The trace that is currently styled</param>
        private void UpdatePointStyle(TracePartColorSelector colorSelector, Trace trace)
        {
            // The spine color output is not used here. Only the neurite color or the connection
            // color reaches the points.
            Color neuriteColor = default, spineColor = default;
            foreach (TraceComponent component in trace.Components)
            {
                foreach (TraceEdge edge in component.Edges)
                {
                    colorSelector.GetEdgeColor(component, edge, out spineColor, out neuriteColor);
                    UpdateEdgePointStyle(edge, component, component, colorSelector, neuriteColor);
                }
            }

            Color componentConnectionColor = default;
            foreach (TraceComponentConnection connection in trace.ComponentConnections)
            {
                colorSelector.GetConnectionColor(connection, out spineColor, out componentConnectionColor);
                // Start and end components are passed separately, so each endpoint's color comes
                // from the component it belongs to.
                UpdateEdgePointStyle(connection, connection.StartComponent, connection.EndComponent,
                    colorSelector,
                    componentConnectionColor);
            }
        }

        private void UpdateEdgePointStyle(TraceEdge edge, TraceComponent startComp, TraceComponent endComp, TracePartColorSelector colorSelector, Color edgeColor)
        {
            ConcurrentBag<TraceGeometryInstance> startPoint;
            // This is the fallback color. It is overwritten each time one of the four endpoint
            // lookups below finds geometry.
            Color3 color3 = new Color3(edgeColor.R / 255f, edgeColor.G / 255f, edgeColor.B / 255f);

            // Node points and supporting points stored under the start node id both take the start
            // node color, and their width is the line width times PointSizeFactor.
            if (m_nodePoints.TryGetValue(new CompoundId(edge.StartNode.Id), out startPoint))
            {
                color3 = Color3FromColor(colorSelector.GetNodeColor(startComp, edge.StartNode));
                foreach (TraceGeometryInstance instance in startPoint)
                {
                    instance.GeoInstance.SurfaceColor = color3;
                    instance.GeoInstance.LineWidth = GetLineWidth(this.Style.TraceLineWidth) * PointSizeFactor;
                }
            }

            if (m_supportingPoints.TryGetValue(new CompoundId(edge.StartNode.Id), out startPoint))
            {
                color3 = Color3FromColor(colorSelector.GetNodeColor(startComp, edge.StartNode));
                foreach (TraceGeometryInstance instance in startPoint)
                {
                    instance.GeoInstance.SurfaceColor = color3;
                    instance.GeoInstance.LineWidth = GetLineWidth(this.Style.TraceLineWidth) * PointSizeFactor;
                }
            }

            ConcurrentBag<TraceGeometryInstance> endPoint;
            if (m_nodePoints.TryGetValue(new CompoundId(edge.EndNode.Id), out endPoint))
            {
                color3 = Color3FromColor(colorSelector.GetNodeColor(endComp, edge.EndNode));
                foreach (TraceGeometryInstance instance in endPoint)
                {
                    instance.GeoInstance.SurfaceColor = color3;
                    instance.GeoInstance.LineWidth = GetLineWidth(this.Style.TraceLineWidth) * PointSizeFactor;
                }
            }

            if (m_supportingPoints.TryGetValue(new CompoundId(edge.EndNode.Id), out endPoint))
            {
                color3 = Color3FromColor(colorSelector.GetNodeColor(endComp, edge.EndNode));
                foreach (TraceGeometryInstance instance in endPoint)
                {
                    instance.GeoInstance.SurfaceColor = color3;
                    instance.GeoInstance.LineWidth = GetLineWidth(this.Style.TraceLineWidth) * PointSizeFactor;
                }
            }

            // Each supporting-point entry stored under (edge id, i) uses whatever color3 holds at
            // this point. That is the end node color if the end node had geometry, otherwise the
            // start node color, otherwise the edge color. For example, an edge whose nodes have no
            // point geometry colors all its supporting points with edgeColor.
            for (long i = 0; i < edge.SupportingPoints.Length; i++)
            {
                if (m_nodePoints.TryGetValue(new CompoundId(edge.Id, i), out var supportingPoint))
                {
                    foreach (TraceGeometryInstance instance in supportingPoint)
                    {
                        instance.GeoInstance.SurfaceColor = color3;
                        instance.GeoInstance.LineWidth = GetLineWidth(this.Style.TraceLineWidth) * PointSizeFactor;
                    }
                }

                if (m_supportingPoints.TryGetValue(new CompoundId(edge.Id, i), out supportingPoint))
                {
                    foreach (TraceGeometryInstance instance in supportingPoint)
                    {
                        instance.GeoInstance.SurfaceColor = color3;
                        instance.GeoInstance.LineWidth = GetLineWidth(this.Style.TraceLineWidth) * PointSizeFactor;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the style width to a pixel width. Any value not listed falls back to 3f, the same
        /// as Normal.
        /// </summary>
        private static float GetLineWidth(TraceLineWidth traceLineWidth)
        {
            switch (traceLineWidth)
            {
                case TraceLineWidth.Fine:
                    return 2f;
                case TraceLineWidth.Normal:
                    return 3f;
                case TraceLineWidth.Wide:
                    return 5f;
                default:
                    return 3f;
            }
        }

        /// <summary>
        /// Scales each 0–255 channel to the range 0–1 and drops alpha. For example, R = 255 becomes
        /// 1.0 and R = 128 becomes about 0.502.
        /// </summary>
        private static Color3 Color3FromColor(Color color)
        {
            return new Color3(color.R / 255f, color.G / 255f, color.B / 255f);
        }

        internal override void RefreshVisualization()
        {
            // No style has been set yet, for example on Empty or before SetStyle, so there is
            // nothing to apply.
            if (this.Style == null) return;
            float opacity = this.Style.Opacity3D;
            float shineThrough = this.m_objectVisibility.Base.ObjectShinethrough4d;
            TransparencyMode transparencyMode = this.Style.TransparencyMode3D;

            // The base refresh runs before the bounding box override, so the white color set below
            // is the one this method leaves in place.
            base.RefreshVisualization();

            if (this.BoundingBox != null && this.m_boundingBoxColor != BoundingBoxColor.AsDefined)
            {
                this.BoundingBox.SurfaceColor = new Color3(1.0f, 1.0f, 1.0f);
            }

            // Not with base.HighlightedObject.Base.ThreeDOnlyForSelected, this is done in updateVisibility, to consider sub object visibility as well!
            bool highLight = (m_selected && m_objectVisibility.Base.SegmentObjectVisibility != ObjectVisibility.ShowHighlightedObject) || Hovered;

            // Meshes default to ShineThroghTransparent at full opacity. Glass takes precedence
            // even at an opacity of 1. Otherwise, an opacity below 1 switches to Transparent. For
            // example, opacity 0.5 without Glass gives Transparent at 0.5.
            GeometryRenderMode renderModeMesh = GeometryRenderMode.ShineThroghTransparent;
            float opacityMesh = 1.0f;
            float glassOpacity = GlassFactor;

            if (transparencyMode == TransparencyMode.Glass)
            {
                renderModeMesh = GeometryRenderMode.GlassTransparent;
                opacityMesh = opacity;
            }
            else if (opacity < 1.0f)
            {
                renderModeMesh = GeometryRenderMode.Transparent;
                opacityMesh = opacity;
            }
            // Lines always use Transparent with the raw style opacity, whatever the mesh mode is.
            foreach (TraceGeometryInstance instance in m_lines.Values.SelectMany(x => x))
            {
                UpdateRenderStyle(instance.GeoInstance, GeometryRenderMode.Transparent, opacity, shineThrough, glassOpacity, highLight);
            }
            foreach (TraceGeometryInstance instance in m_nodePoints.Values.SelectMany(x => x))
            {
                UpdateRenderStyle(instance.GeoInstance, renderModeMesh, opacityMesh, shineThrough, glassOpacity, highLight);
                // Only node points and node spheres receive the Z scaling factor. The other kinds
                // keep their current value.
                instance.ZScalingFactor = ZScalingFactor;
            }
            foreach (TraceGeometryInstance instance in m_supportingPoints.Values.SelectMany(x => x))
            {
                UpdateRenderStyle(instance.GeoInstance, renderModeMesh, opacityMesh, shineThrough, glassOpacity, highLight);
            }
            foreach (TraceGeometryInstance instance in m_nodeSpheres.Values.SelectMany(x => x))
            {
                UpdateRenderStyle(instance.GeoInstance, renderModeMesh, opacityMesh, shineThrough, glassOpacity, highLight);
                instance.ZScalingFactor = ZScalingFactor;
            }
            foreach (TraceGeometryInstance instance in m_cones.Values.SelectMany(x => x))
            {
                UpdateRenderStyle(instance.GeoInstance, renderModeMesh, opacityMesh, shineThrough, glassOpacity, highLight);
            }
            foreach (TraceGeometryInstance instance in m_caps.Values.SelectMany(x => x))
            {
                UpdateRenderStyle(instance.GeoInstance, renderModeMesh, opacityMesh, shineThrough, glassOpacity, highLight);
            }
        }

        /// <summary>
        /// A halo is drawn as a full silhouette. The render style is read, changed and assigned
        /// back as a whole onto the geometry.
        /// </summary>
        private static void UpdateRenderStyle(GeometryInstance geometry, GeometryRenderMode renderMode, float opacity, float shinethrough, float glassOpacity, bool renderHalo)
        {
            geometry.StylizeMode = renderHalo ? StylizeMode.FullSilhouette : StylizeMode.None;

            GeometryRenderStyle renderStyle = geometry.RenderStyle;
            renderStyle.Opacity = opacity;
            renderStyle.RenderMode = renderMode;
            renderStyle.ShineThroughness = shinethrough;
            renderStyle.GlassTransparency = glassOpacity;
            geometry.RenderStyle = renderStyle;
        }

        /// <summary>
        /// Reads ObjectStyleDefaults rather than the current Style. Hints that are not listed are
        /// always shown. Cones and caps never go through this check.
        /// </summary>
        private static bool GetTracePartVisibility(TraceGeometrySemanticHint hint)
        {
            switch (hint)
            {
                case TraceGeometrySemanticHint.BranchPoint:
                    return ObjectStyleDefaults.TraceShowBranchingPoints;
                case TraceGeometrySemanticHint.TerminalPoint:
                    return ObjectStyleDefaults.TraceShowTerminalPoints;
                case TraceGeometrySemanticHint.StartPoint:
                    return ObjectStyleDefaults.TraceShowStartingPoints;
                case TraceGeometrySemanticHint.CellBody:
                    return ObjectStyleDefaults.TraceShowCellBody;
                case TraceGeometrySemanticHint.Spine:
                    return ObjectStyleDefaults.TraceShowSpines;
                default:
                    return true;
            }
        }

        protected override void updateVisibility()
        {
            // The base visibility is updated before the trace parts are set.
            base.updateVisibility();

            //m_tilemgr.Elements is not thread safe. Thus, we cannot use it within this treath (m_objectvisibility is invoked by rendering treath).
            ObjectVisibilitySettings cache = new ObjectVisibilitySettings(this.m_objectVisibility.Base);
            // The object type filter is one of four conditions that must all hold, together with
            // m_visible, tags and range.
            bool visType = this.m_objectVisibility.ShowObjectType(this.ObjectType);

            bool visForParent = this.m_objectVisibility.Base.ShowChildrenForSelectedParents;
            bool visTags;
            if (LoadFromPrimary)
            {
                // An empty primary tag list shows every object. For secondary objects, a null tag
                // list also shows every object.
                visTags = cache.PrimaryTags.Length == 0 || cache.Contains(this.Tags);
            }
            else
            {
                visTags = cache.SecondaryTags == null || cache.SecondaryTags.Length == 0 || cache.Contains(this.Tags);
            }

            // Frame range always applies. The plane range is added only when the matching primary
            // or secondary setting asks for the current Z.
            var visRange = IsInFrameRange(this.m_objectVisibility.VisibleFrame);
            if (LoadFromPrimary)
            {
                if ((this.m_objectVisibility.Base.Primary != null) && this.m_objectVisibility.Base.Primary.CurrentZ)
                {
                    visRange &= IsInPlaneRange(this.m_objectVisibility.CurrentPlane);
                }
            }
            else
            {
                if ((this.m_objectVisibility.Base.Secondary != null) && this.m_objectVisibility.Base.Secondary.CurrentZ)
                {
                    visRange &= IsInPlaneRange(this.m_objectVisibility.CurrentPlane);
                }
            }
            bool visObject = this.m_visible && visType && visTags && visRange;

            // NotVisible hides the object unconditionally. ShowHighlightedObject keeps it only if
            // it is selected, or if it is a secondary object while children of selected parents
            // are shown. Other values leave the result unchanged.
            switch (m_objectVisibility.Base.SegmentObjectVisibility)
            {
                case ObjectVisibility.NotVisible:
                    visObject = false;
                    break;
                case ObjectVisibility.ShowHighlightedObject:
                    visObject &= this.m_selected || (visForParent && !LoadFromPrimary);
                    break;
            }
            if (Temporary)
            {
                // Temporary objects ignore type, tags, selection and the NotVisible setting. Only
                // the frame and plane range counts.
                visObject = visRange;
            }
            // This dereferences Style without a null check, so a style must be set before
            // visibility is updated.
            SetIndividualVisibility(visObject, this.Style.Visualization3D);
        }

        public override void SetCustomVisibilityForMode(bool centroidVisible, bool boundingBoxVisible, bool surfaceVisible)
        {
            // The bounding box flag is passed only to the base class. Trace parts show if they are
            // in the frame range and either the centroid or the surface is requested.
            var visRange = IsInFrameRange(m_objectVisibility.VisibleFrame);
            base.SetCustomVisibilityForMode(centroidVisible, boundingBoxVisible, surfaceVisible);
            var y = visRange && (centroidVisible || surfaceVisible);
            // The cached visualization mode is used here instead of Style.Visualization3D.
            SetIndividualVisibility(y, m_visualization3D_cache);
        }

        /// <summary>
        /// Line shows node points and lines. Surface shows node spheres and lines. Cone shows cones
        /// and caps. Any other mode hides every part. Supporting points are hidden in every mode,
        /// because no case sets their flag.
        /// </summary>
        private void SetIndividualVisibility(bool objectVisible, ObjectVisualization objectVisualization)
        {
            bool showSupportingPoints = false;
            bool showNodePoints = false;
            bool showLines = false;
            bool showCones = false;
            bool showCaps = false;
            bool showNodeSpheres = false;

            switch (objectVisualization)
            {
                case ObjectVisualization.Line:
                    showNodePoints = true;
                    showLines = true;
                    break;
                case ObjectVisualization.Surface:
                    showNodeSpheres = true;
                    showLines = true;
                    break;
                case ObjectVisualization.Cone:
                    showCones = true;
                    showCaps = true;
                    break;
            }

            // We should only allow changes from point or line to surface if we actually have some surface available.
            // Counter-case shouldn't be possible visually, but in case a trace is missing it's surface
            // during normal operation, we try to render lines and spheres instead.
            if (showCaps && showCones && !GetSurfaces().Any())
            {
                // This switches Cone mode to lines and spheres when GetSurfaces yields nothing.
                // Any stops at the first cone or cap, so no full list is built.
                showCones = false;
                showCaps = false;
                showLines = true;
                showNodeSpheres = true;
            }

            // In my tests the parallelized version crashed ocassionally
            try
            {
                // An exception in any loop is logged by the catch below. The loops after it are
                // then skipped, and their parts keep their previous visibility.
                Parallel.ForEach(m_supportingPoints.Values.SelectMany(x => x), point =>
                {
                    // Point, line and sphere visibility also needs the default flag for its
                    // semantic hint.
                    point.GeoInstance.Visible = objectVisible && showSupportingPoints && GetTracePartVisibility(point.SemanticHint);
                });
                Parallel.ForEach(m_nodePoints.Values.SelectMany(x => x), point =>
                {
                    point.GeoInstance.Visible = objectVisible && showNodePoints && GetTracePartVisibility(point.SemanticHint);
                });
                Parallel.ForEach(m_lines.Values.SelectMany(x => x), line =>
                {
                    line.GeoInstance.Visible = objectVisible && showLines && GetTracePartVisibility(line.SemanticHint);
                });
                Parallel.ForEach(m_nodeSpheres.Values.SelectMany(x => x), sphere =>
                {
                    sphere.GeoInstance.Visible = objectVisible && showNodeSpheres && GetTracePartVisibility(sphere.SemanticHint);
                });
                Parallel.ForEach(m_cones.Values.SelectMany(x => x), cone =>
                {
                    // Cones and caps ignore semantic hints.
                    cone.GeoInstance.Visible = objectVisible && showCones;
                });
                Parallel.ForEach(m_caps.Values.SelectMany(x => x), cap =>
                {
                    cap.GeoInstance.Visible = objectVisible && showCaps;
                });
            }
            catch (Exception e)
            {
                Logger.Error($"error while updating visibility of trace {this.ObjectId}", e);
            }
        }

        public override IEnumerable<GeometryInstance> GetGeometies()
        {
            // A new list is built on every call: the base surface, bounding box and centroid when
            // present, followed by cones, caps, lines, node points, supporting points and spheres.
            List<GeometryInstance> result = new List<GeometryInstance>();
            if (this.Surface != null)
            {
                result.Add(this.Surface);
            }
            if (this.BoundingBox != null)
            {
                result.Add(this.BoundingBox);
            }
            if (this.Centroid != null)
            {
                result.Add(this.Centroid);
            }
            result.AddRange(m_cones.Values.SelectMany(x => x).Select(instance => instance.GeoInstance));
            result.AddRange(m_caps.Values.SelectMany(x => x).Select(instance => instance.GeoInstance));
            result.AddRange(m_lines.Values.SelectMany(x => x).Select(instance => instance.GeoInstance));
            result.AddRange(m_nodePoints.Values.SelectMany(x => x).Select(instance => instance.GeoInstance));
            result.AddRange(m_supportingPoints.Values.SelectMany(x => x).Select(instance => instance.GeoInstance));
            result.AddRange(m_nodeSpheres.Values.SelectMany(x => x).Select(instance => instance.GeoInstance));
            return result;
        }

        /// <summary>
        /// Lazily yields cones and then caps without copying them into a list, so callers that only
        /// test Any stay cheap.
        /// </summary>
        internal IEnumerable<GeometryInstance> GetSurfaces()
        {
            foreach (TraceGeometryInstance instance in m_cones.Values.SelectMany(x => x))
            {
                yield return instance.GeoInstance;
            }

            foreach (TraceGeometryInstance instance in m_caps.Values.SelectMany(x => x))
            {
                yield return instance.GeoInstance;
            }
        }

        internal void UpdateNodePointScaling(SharpDX.Vector3 oldPixelSize, Vector3 newPixelSize)
        {
            if (m_nodePoints == null)
            {
                return;
            }
            // The ratio is component-wise old over new. For example, old (2, 2, 4) and new (1, 1,
            // 1) give (2, 2, 4), which multiplies every node point's scaling.
            var ratio = oldPixelSize / newPixelSize;
            foreach (var instance in m_nodePoints.SelectMany(kvp => kvp.Value.Select(ag => ag.GeoInstance)))
            {
                instance.Scaling *= ratio;
            }
            if (m_nodeSpheres == null)
            {
                return;
            }
            // Spheres are scaled by (new.X / old.X) times the ratio. With the numbers above this
            // gives 0.5 × (2, 2, 4) = (1, 1, 2), so X and Y stay unchanged and only the relative Z
            // change applies.
            var sphereRatio = (newPixelSize.X / oldPixelSize.X) * ratio;
            foreach (var instance in m_nodeSpheres.SelectMany(kvp => kvp.Value.Select(ag => ag.GeoInstance)))
            {
                instance.Scaling *= sphereRatio;
            }
            // The refresh reapplies render style and Z scaling after the sizes change.
            RefreshVisualization();
        }

        /// <summary>
        /// Instances are appended to the bag for their id, so several instances per id and repeated
        /// calls all accumulate. A failed TryAdd under concurrent insertion is harmless, because
        /// the indexer then returns the bag already present.
        /// </summary>
        internal void SetNodes(List<TraceGeometryInstance> traceNodePointGeometry, List<TraceGeometryInstance> traceNodeSphereGeometry, List<TraceGeometryInstance> traceSupportingPointGeometry)
        {
            foreach (TraceGeometryInstance geometry in traceNodePointGeometry)
            {
                if (!this.m_nodePoints.ContainsKey(geometry.Id))
                {
                    this.m_nodePoints.TryAdd(geometry.Id, new ConcurrentBag<TraceGeometryInstance>());
                }
                this.m_nodePoints[geometry.Id].Add(geometry);
            }

            foreach (TraceGeometryInstance geometry in traceSupportingPointGeometry)
            {
                if (!this.m_supportingPoints.ContainsKey(geometry.Id))
                {
                    this.m_supportingPoints.TryAdd(geometry.Id, new ConcurrentBag<TraceGeometryInstance>());
                }
                this.m_supportingPoints[geometry.Id].Add(geometry);
            }

            foreach (TraceGeometryInstance geometry in traceNodeSphereGeometry)
            {
                if (!this.m_nodeSpheres.ContainsKey(geometry.Id))
                {
                    this.m_nodeSpheres.TryAdd(geometry.Id, new ConcurrentBag<TraceGeometryInstance>());
                }
                this.m_nodeSpheres[geometry.Id].Add(geometry);
            }
            // Newly added instances get render mode, opacity and halo at once, provided a Style is
            // set.
            RefreshVisualization();
        }

        /// <summary>
        /// Cones and caps are taken from the same list by type. Instances of any other type are
        /// ignored.
        /// </summary>
        internal void SetSurfaces(List<TraceGeometryInstance> traceConeGeometry)
        {
            foreach (TraceGeometryInstance geometry in traceConeGeometry.Where(geo => geo.Type == TraceGeometryType.CONE))
            {
                if (!m_cones.ContainsKey(geometry.Id))
                {
                    this.m_cones.TryAdd(geometry.Id, new ConcurrentBag<TraceGeometryInstance>());
                }
                this.m_cones[geometry.Id].Add(geometry);
            }
            foreach (TraceGeometryInstance geometry in traceConeGeometry.Where(geo => geo.Type == TraceGeometryType.CAP))
            {
                if (!m_caps.ContainsKey(geometry.Id))
                {
                    this.m_caps.TryAdd(geometry.Id, new ConcurrentBag<TraceGeometryInstance>());
                }
                this.m_caps[geometry.Id].Add(geometry);
            }
            RefreshVisualization();
        }

        /// <summary>
        /// Lines are grouped by their own id, which can be a plain edge id or an (edge id, index)
        /// key, as the spine line styling expects.
        /// </summary>
        internal void SetLines(List<TraceGeometryInstance> traceLineGeometry)
        {
            foreach (TraceGeometryInstance geometry in traceLineGeometry)
            {
                if (!m_lines.ContainsKey(geometry.Id))
                {
                    this.m_lines.TryAdd(geometry.Id, new ConcurrentBag<TraceGeometryInstance>());
                }
                this.m_lines[geometry.Id].Add(geometry);
            }
            RefreshVisualization();
        }
    }
}

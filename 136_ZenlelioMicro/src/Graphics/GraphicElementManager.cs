/*
 * Creates graphic elements from a type name and caches one default element per category.
 * CreateInstance normalizes the name and builds known types directly from a fixed table. Otherwise
 * it falls back to plug-in types, then to Helpers.ObjectFromSource, and logs a warning when
 * nothing matches. GetDefaultInstance works on one thread-safe dictionary shared by all callers.
 * The singleton Instance is created lazily and holds no state of its own.
 */
using global::System;
using global::System.Collections.Concurrent;
using global::System.Collections.Generic;
using global::System.Diagnostics.CodeAnalysis;
using global::System.Globalization;
using global::System.Linq;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics
{
    public class GraphicElementManager
    {
        /// <summary>
        /// Private, so Instance is the only way to get an object.
        /// </summary>
        private GraphicElementManager()
        {
        }

        /// <summary>
        /// Lazy builds the object on first access; NotNull tells analyzers the result is never
        /// null.
        /// </summary>
        public static GraphicElementManager Instance { [return: NotNull] get => instance.Value; }

        /// <summary>
        /// Caches by category, not by type: the first item seen for a category decides the
        /// element's type, and later calls with that category return the same object whatever item
        /// is. Activator needs a public parameterless constructor on item's runtime type, and a
        /// null item throws at GetType.
        /// </summary>
        public static GraphicElement GetDefaultInstance(object item, string category)
        {
            GraphicElement defaultGraphicElement;
            defaultElements.TryGetValue(category, out defaultGraphicElement);
            if (defaultGraphicElement == null)
            {
                // A type that is not a GraphicElement gives null through as; that null is stored,
                // and the next call for the category tries again.
                defaultGraphicElement = Activator.CreateInstance(item.GetType()) as GraphicElement;
                // Lookup and store are separate steps, so concurrent first calls can each create
                // and return their own element, and the last write is the one kept.
                defaultElements[category] = defaultGraphicElement;
            }
            return defaultGraphicElement;
        }

        /// <summary>
        /// Returns null for a null or empty name, for a name containing 3D, or for a name that no
        /// source resolves.
        /// </summary>
        public static GraphicElement CreateInstance(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }

            GraphicElement graphicsElement = null;

            // Short names get the suffix, so Ellipse becomes EllipseGraphics. A name already
            // containing Graphics anywhere is left alone, as is GraphicElementGroup, which has no
            // case below and goes to the default branch.
            if (!typeName.Contains("Graphics") && typeName != "GraphicElementGroup")
            {
                typeName = string.Format(CultureInfo.InvariantCulture,
                    "{0}Graphics",
                    typeName);
            }

            switch (typeName)
            {
            case "BezierGraphics": graphicsElement = new BezierGraphics();
                break;
            case "ArrowBezierGraphics": graphicsElement = new ArrowBezierGraphics();
                break;
            case "ArrowGraphics": graphicsElement = new ArrowGraphics();
                break;
            case "ArrowPolylineGraphics": graphicsElement = new ArrowPolylineGraphics();
                break;
            case "ClosedArrowGraphics": graphicsElement = new ClosedArrowGraphics();
                break;
            case "ClosedBezierGraphics": graphicsElement = new ClosedBezierGraphics();
                break;
            case "ClosedPolylineGraphics": graphicsElement = new ClosedPolylineGraphics();
                break;
            case "CrossHairsGraphics": graphicsElement = new CrossHairsGraphics();
                break;
            case "EllipseGraphics": graphicsElement = new EllipseGraphics();
                break;
            case "LineGraphics": graphicsElement = new LineGraphics();
                break;
            case "HorizontalLineGraphics": graphicsElement = new HorizontalLineGraphics();
                break;
            case "OpenArrowGraphics": graphicsElement = new OpenArrowGraphics();
                break;
            case "OpenBezierGraphics": graphicsElement = new OpenBezierGraphics();
                break;
            // OpenPolyline maps to the same class as Polyline.
            case "OpenPolylineGraphics": graphicsElement = new PolylineGraphics();
                break;
            case "PolygonGraphics": graphicsElement = new PolygonGraphics();
                break;
            case "PolylineGraphics": graphicsElement = new PolylineGraphics();
                break;
            case "RectangleGraphics": graphicsElement = new RectangleGraphics();
                break;
            case "RectRoiGraphics": graphicsElement = new RectRoiGraphics();
                break;
            case "RotatableRectRoiGraphics": graphicsElement = new RotatableRectRoiGraphics();
                break;
            case "ScaleBarGraphics": graphicsElement = new ScaleBarGraphics();
                break;
            case "TextBoxGraphics": graphicsElement = new TextBoxGraphics();
                break;
            case "TextGraphics": graphicsElement = new TextGraphics();
                break;
            case "TiltBoundsGraphics": graphicsElement = new TiltBoundsGraphics();
                break;
            case "AngleGraphics": graphicsElement = new AngleGraphics();
                break;
            case "CaliperGraphics": graphicsElement = new CaliperGraphics();
                break;
            case "CircleGraphics": graphicsElement = new CircleGraphics();
                break;
            case "DisconnectedAngleGraphics": graphicsElement = new DisconnectedAngleGraphics();
                break;
            case "DistanceGraphics": graphicsElement = new DistanceGraphics();
                break;
            case "InOutCircleGraphics": graphicsElement = new InOutCircleGraphics();
                break;
            case "LengthGraphics": graphicsElement = new LengthGraphics();
                break;
            case "MultiCalipersGraphics": graphicsElement = new MultiCalipersGraphics();
                break;
            case "MultiDistanceGraphics": graphicsElement = new MultiDistanceGraphics();
                break;
            case "MultiPolygonGraphics": graphicsElement = new MultiPolygonGraphics();
                break;
            case "MultiInterdistanceGraphics": graphicsElement = new MultiInterdistanceGraphics();
                break;
            case "OutInCircleGraphics": graphicsElement = new OutInCircleGraphics();
                break;
            case "PointsCircleGraphics": graphicsElement = new PointsCircleGraphics();
                break;
            case "TiltRectangleGraphics": graphicsElement = new TiltRectangleGraphics();
                break;
            case "ConnectedAngleGraphics": graphicsElement = new ConnectedAngleGraphics();
                break;
            case "EventsGraphics": graphicsElement = new EventsGraphics();
                break;
            case "MarkerGraphics": graphicsElement = new MarkerGraphics();
                break;
            case "ProfileGraphics": graphicsElement = new ProfileGraphics();
                break;
            case "CoordinateSystemGraphics": graphicsElement = new CoordinateSystemGraphics();
                break;
            case "ActivePolygonGraphics": graphicsElement = new ActivePolygonGraphics();
                break;
            case "ActivePolylineGraphics": graphicsElement = new ActivePolylineGraphics();
                break;
            case "GridGraphics": graphicsElement = new GridGraphics();
                break;
            case "PointsRelativeGraphics": graphicsElement = new PointsRelativeGraphics();
                break;
            case "FrequentAnnotationsGraphics": graphicsElement = new FrequentAnnotationsGraphics();
                break;
            case "RectangleProfileGraphics": graphicsElement = new RectangleProfileGraphics();
                break;
            case "ReferencePointGraphics": graphicsElement = new ReferencePointGraphics();
                break;
            case "ScaledProfileGraphics": graphicsElement = new ScaledProfileGraphics();
                break;
            case "WeldingGraphics": graphicsElement = new WeldingGraphics();
                break;
            case "PaletteGraphics": graphicsElement = new PaletteGraphics();
                break;
            case "SpotGraphics": graphicsElement = new SpotGraphics();
                break;
            // The key keeps the Graphics suffix although the class name lacks it, so the short
            // name AiSegmentedPolygon resolves here after normalization.
            case "AiSegmentedPolygonGraphics": graphicsElement = new AiSegmentedPolygon();
                break;
            default:
                // Names containing 3D get null without any lookup or warning.
                if (typeName.Contains("3D") == true)
                {
                    graphicsElement = null;
                }
                else
                {
                    if (graphicsElement == null)
                    {
                        // Plug-in types are tried first: the first type whose attribute matches
                        // the normalized name is instantiated.
                        IPlugInProvider plugInProvider = ApplicationServiceProvider.Instance.GetService<IPlugInProvider>();
                        IEnumerable<TypeInformation> graphicsElementTypes = plugInProvider.GetPlugInTypes(typeof(GraphicElement));
                        TypeInformation graphicsElementType = graphicsElementTypes.FirstOrDefault(t => t.Attribute.IsOfKey(typeName));
                        if (graphicsElementType != null)
                        {
                            graphicsElement = plugInProvider.CreatePlugInInstance<GraphicElement>(graphicsElementType);
                        }
                    }
                    if (graphicsElement == null)
                    {
                        // Next, Helpers.ObjectFromSource is asked for this qualified string. The
                        // direct cast throws InvalidCastException if the object found is not a
                        // GraphicElement.
                        string typeNameString = "Zenlelio.Micro;Zenlelio.Micro.Graphics." + typeName;
                        graphicsElement = (GraphicElement)Helpers.ObjectFromSource(typeNameString);
                    }
                    if (graphicsElement == null)
                    {
                        // With no match, a warning is logged when both the service provider and
                        // the event log are available. If either is missing, null is returned
                        // without logging.
                        IApplicationServiceProvider serviceProvider = ApplicationServiceProvider.Instance;
                        if (serviceProvider == null)
                        {
                            return null;
                        }
                        ILocalEventLogService eventLog = serviceProvider.TryGetService<ILocalEventLogService>();
                        if (eventLog == null)
                        {
                            return null;
                        }
                        eventLog.Add(LocalEventType.Warning, "Unknown Overlay Type: " + typeName);
                    }
                }
                break;
            }

            return graphicsElement;
        }

        /// <summary>
        /// Lazy with a factory uses thread-safe creation by default, so only one manager is ever
        /// built.
        /// </summary>
        private static readonly Lazy<GraphicElementManager> instance = new Lazy<GraphicElementManager>(() => new GraphicElementManager());
        /// <summary>
        /// Shared by every caller of GetDefaultInstance and keyed by category.
        /// </summary>
        private static readonly ConcurrentDictionary<string, GraphicElement> defaultElements = new ConcurrentDictionary<string, GraphicElement>();
    }
}

/*
 * Turns objects from a document's object store into X/Y data points for statistics charts, and
 * colors those points from style rules. Each public static entry point builds a one-shot loader
 * and hands it the caller's item and group lists to fill. The feature loaders pick a flat or
 * parent/child path from the filter mode and read each object's two feature values, leaving NaN
 * where a value can't be read. The selection variant limits work to the view selection and colors
 * selected points. The color loader only recolors lists that were already filled. The two
 * histogram accessors give the chart the X or the Y value of each item, with matching size and
 * series type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.styles;

using calnera.objectstoreui.data;
using calnera.visionui;

using calnera.browser;
using calnera.browser.image;

using Logger = Microsoft.Extensions.Logging.ILogger;
using LogManager = Microsoft.Extensions.Logging.LogManager;
using Microsoft.Extensions.Logging;

namespace calnera.objectstoreui.statistics
{
    /// <summary>
    /// Static entry points over three nested loaders; each call builds a fresh loader, so no state
    /// carries over between calls.
    /// </summary>
    class DataItemCalculator
    {
        /// <summary>
        /// The firstDocument flag becomes the loader's primary flag: true reads objects through the
        /// Primary object settings, false through Secondary. Results are appended to items and
        /// groups; groups is only filled in Tracks mode.
        /// </summary>
        public static void LoadDataItems( StackViewModel model, bool firstDocument,
            List<DataItem> items, List<DataGroup> groups, DataItemFeatures features,
            IProgressMonitor monitor )
        {
            var loader = new DataItemFeatureLoaderInstance( model, firstDocument, features, monitor );
            loader.LoadDataItems( items, groups );
        }

        /// <summary>
        /// Like LoadDataItems, but restricted to the ids selected in the view when the loader is
        /// built, and with rule-based colors for selected points and for track groups.
        /// </summary>
        public static void LoadSelectedDataItems( StackViewModel model, RuleContext ruleContext, bool primary,
            List<DataItem> items, List<DataGroup> groups, DataItemFeatures features,
            IProgressMonitor monitor )
        {
            var loader = new SelectedDataItemFeatureLoaderInstance( model, ruleContext, primary, features, monitor );
            loader.LoadDataItems( items, groups );
        }

        /// <summary>
        /// Replaces the Color of already loaded items and groups with a fresh style lookup; feature
        /// values are left as they are.
        /// </summary>
        public static void ReloadColors( RuleContext ruleContext, List<DataItem> items, List<DataGroup> groups, IProgressMonitor monitor )
        {
            var loader = new DataItemColorLoaderInstance( ruleContext, monitor );
            loader.LoadDataItems( items, groups );
        }

        /// <summary>
        /// Reads every object matched by the object settings, with no view-selection filter, into
        /// DataItems holding the X and Y feature values.
        /// </summary>
        class DataItemFeatureLoaderInstance
        {
            private StackViewModel m_model;
            private bool m_primary;
            private DataItemFeatures m_features;
            /// <summary>
            /// True when either descriptor needs the Geometry part; geometries are then requested
            /// in the selection and fetched one object at a time before its features are computed.
            /// </summary>
            private bool m_loadGeometry;
            private IProgressMonitor m_monitor;

            public DataItemFeatureLoaderInstance( StackViewModel model, bool primary, DataItemFeatures features, IProgressMonitor monitor )
            {
                m_model = model;
                m_primary = primary;
                m_features = features;
                m_loadGeometry = ( m_features.XDescriptor.GetRequiredParts() | m_features.YDescriptor.GetRequiredParts() ).HasFlag( ObjectParts.Geometry );
                m_monitor = monitor;
            }

            /// <summary>
            /// Any exception in the store or context setup is logged and swallowed, so the caller
            /// keeps whatever items and groups were added before the failure.
            /// </summary>
            public void LoadDataItems( List<DataItem> items, List<DataGroup> groups )
            {
                try
                {
                    bool useAnalysis = m_model.ObjectSettings.UseAnalysis;
                    // The feature context is disposed when loading ends, including after
                    // cancellation or an exception.
                    using( IFeatureContext context = FeatureContextFactory.ForDocument( m_model.getDocument(), useAnalysis, m_features.XDescriptor, m_features.YDescriptor ) )
                    {
                        // AllObjects and Objects both take the flat path; Tracks loads parents and
                        // groups their children. Any other mode adds nothing.
                        switch( m_model.ObjectSettings.FilterMode )
                        {
                        case ObjectFilterMode.AllObjects:
                        case ObjectFilterMode.Objects:
                            LoadSingleDataItems( context, items );
                            break;
                        case ObjectFilterMode.Tracks:
                            LoadDrillDownItems( context, items, groups );
                            break;
                        default:
                            break;
                        }
                    }
                }
                catch( Exception e )
                {
                    Logger logger = LogManager.GetLogger( typeof( DataItemCalculator ) );
                    logger.Error( "Error while loading statistics", e );
                }
            }

            /// <summary>
            /// Flat path: one DataItem per object matched by the Primary or Secondary selection,
            /// with one progress unit per object.
            /// </summary>
            private void LoadSingleDataItems( IFeatureContext context, List<DataItem> items )
            {
                // With no scope nothing is loaded and BeginTask is never called.
                if( m_model.getScope() == null )
                {
                    return;
                }

                var requiredParts = m_features.XDescriptor.GetRequiredParts() | m_features.YDescriptor.GetRequiredParts();

                Selection selection = m_primary ? m_model.ObjectSettings.Primary.ToSelection( m_model ) : m_model.ObjectSettings.Secondary.ToSelection( m_model );
                selection.SetParts( requiredParts );
                // The first SetParts call already set the descriptors' parts, so OR-ing in the
                // current Parts keeps them and adds all geometry parts.
                if( m_loadGeometry )
                {
                    selection.SetParts( selection.Parts | ObjectParts.AllGeometries );
                }

                m_monitor.BeginTask( context.Store.GetObjectCount( selection ) );
                LoadDataItemsCore( context, selection, items, true );
            }

            /// <summary>
            /// Drill-down path: each parent object becomes a DataGroup holding its children's
            /// DataItems, and the same children are also appended to the flat items list. Progress
            /// counts parents, not children.
            /// </summary>
            private void LoadDrillDownItems( IFeatureContext context, List<DataItem> items, List<DataGroup> groups )
            {
                if( m_model.getScope() == null )
                {
                    return;
                }

                var requiredParts = m_features.XDescriptor.GetRequiredParts() | m_features.YDescriptor.GetRequiredParts();

                Selection selection = m_model.ObjectSettings.Primary.ToSelection( m_model );
                // A null type list means no type filter, so it is replaced by all parent types.
                // Otherwise only the requested types that are also parent types are kept; if none
                // overlap the array is empty.
                if( selection.ObjectTypes != null )
                {
                    selection.ObjectTypes = selection.ObjectTypes.Intersect( ObjectTypes.AllParentObjects ).ToArray();
                }
                else
                {
                    selection.ObjectTypes = ObjectTypes.AllParentObjects;
                }

                // Child selection is built once and reused, with its ParentIds replaced for each
                // parent in the loop below.
                Selection childrenSelection = m_model.ObjectSettings.Secondary.ToSelection( m_model );
                childrenSelection.SetParts( requiredParts );
                if( m_loadGeometry )
                {
                    childrenSelection.SetParts( childrenSelection.Parts | ObjectParts.AllGeometries );
                }

                m_monitor.BeginTask( context.Store.GetObjectCount( selection ) );
                foreach( var objectInfo in ObjectStoreHelper.LoadObjects( context.Store, selection ) )
                {
                    if( m_monitor.IsCanceled )
                    {
                        return;
                    }

                    // Restricts the child query to the current parent only.
                    childrenSelection.ParentIds = new long[] { objectInfo.Id };
                    var groupItems = new List<DataItem>();
                    // Children report no progress of their own because BeginTask was sized by the
                    // parent count. If the run is canceled while children load, this parent's
                    // group is still added with the children read so far.
                    LoadDataItemsCore( context, childrenSelection, groupItems, false );
                    // Group Items and the flat items list share the same DataItem instances, so a
                    // later color change on one shows in the other.
                    groups.Add( new DataGroup()
                    {
                        Id = objectInfo.Id,
                        Items = groupItems.ToArray()
                    } );
                    items.AddRange( groupItems );
                    m_monitor.Worked();
                }
            }

            /// <summary>
            /// Shared loop for both paths. Each object is set as the context's current object
            /// before its features are computed, so the feature instances see that object and its
            /// geometries.
            /// </summary>
            private void LoadDataItemsCore( IFeatureContext context, Selection selection, List<DataItem> items, bool communicateProgress )
            {
                foreach( var objectInfo in ObjectStoreHelper.LoadObjects( context.Store, selection ) )
                {
                    if( m_monitor.IsCanceled )
                    {
                        return;
                    }

                    var storageObject = objectInfo.ToStorageObject();
                    if( m_loadGeometry )
                    {
                        // Geometry is fetched through the context's commands by id, replacing
                        // whatever the loaded object carried.
                        storageObject.Geometries = context.GetCommands().GetGeometry( storageObject.Id ).ToList();
                    }

                    context.SetCurrentObject( storageObject );
                    items.Add( LoadDataItem( context, storageObject.Id ) );

                    // Only the flat path passes true; the drill-down path counts one unit per
                    // parent instead.
                    if( communicateProgress )
                    {
                        m_monitor.Worked();
                    }
                }
            }

            /// <summary>
            /// Builds one point; X and Y start as NaN and stay NaN when a descriptor returns null.
            /// Exceptions are swallowed, so if X is read and the Y descriptor throws, the item
            /// keeps its X and a NaN Y.
            /// </summary>
            private DataItem LoadDataItem( IFeatureContext context, long id )
            {
                var item = new DataItem()
                {
                    Id = id,
                    X = double.NaN,
                    Y = double.NaN,
                };

                try
                {
                    var x = m_features.XDescriptor.CreateInstance( context, id, m_monitor.Token );
                    if( x != null )
                    {
                        item.X = x.GetDoubleValue( m_features.XIndex );
                    }
                    var y = m_features.YDescriptor.CreateInstance( context, id, m_monitor.Token );
                    if( y != null )
                    {
                        item.Y = y.GetDoubleValue( m_features.YIndex );
                    }
                }
                catch( Exception )
                {
                }
                return item;
            }
        }

        /// <summary>
        /// Selection-bound variant: queries only the ids selected in the view when the loader is
        /// built, and colors selected points and track groups through the rule context.
        /// </summary>
        class SelectedDataItemFeatureLoaderInstance
        {
            private StackViewModel m_model;
            private RuleContext m_ruleContext;
            private long[] m_selection;
            /// <summary>
            /// The set is the deduplicated view selection, used for membership tests; the array
            /// holds the same ids and is passed to SetIdRange on the queries.
            /// </summary>
            private ISet<long> m_selectionSet;
            private DocumentStorageType m_storageType;
            private bool m_primary;
            private DataItemFeatures m_features;
            private bool m_loadGeometry;
            private IProgressMonitor m_monitor;

            public SelectedDataItemFeatureLoaderInstance( StackViewModel model, RuleContext ruleContext, bool primary, DataItemFeatures features, IProgressMonitor monitor )
            {
                m_model = model;
                m_ruleContext = ruleContext;
                m_selectionSet = m_model.getViewSelection().ToSet();
                m_selection = m_selectionSet.ToArray();
                m_storageType = m_model.ObjectSettings.UseAnalysis ? DocumentStorageType.Analysis : DocumentStorageType.Lookup;
                m_primary = primary;
                m_features = features;
                m_loadGeometry = ( m_features.XDescriptor.GetRequiredParts() | m_features.YDescriptor.GetRequiredParts() ).HasFlag( ObjectParts.Geometry );
                m_monitor = monitor;
            }

            /// <summary>
            /// Same dispatch and error handling as the unfiltered loader: failures are logged and
            /// loading stops where it failed.
            /// </summary>
            public void LoadDataItems( List<DataItem> items, List<DataGroup> groups )
            {
                try
                {
                    bool useAnalysis = m_model.ObjectSettings.UseAnalysis;
                    using( IFeatureContext context = FeatureContextFactory.ForDocument( m_model.getDocument(), useAnalysis, m_features.XDescriptor, m_features.YDescriptor ) )
                    {
                        switch( m_model.ObjectSettings.FilterMode )
                        {
                        case ObjectFilterMode.AllObjects:
                        case ObjectFilterMode.Objects:
                            LoadSingleDataItems( context, items );
                            break;
                        case ObjectFilterMode.Tracks:
                            LoadDrillDownItems( context, items, groups );
                            break;
                        default:
                            break;
                        }
                    }
                }
                catch( Exception e )
                {
                    Logger logger = LogManager.GetLogger( typeof( DataItemCalculator ) );
                    logger.Error( "Error while loading statistics", e );
                }
            }

            private void LoadSingleDataItems( IFeatureContext context, List<DataItem> items )
            {
                if( m_model.getScope() == null )
                {
                    return;
                }
                // ObjectType is requested in addition to the descriptors' parts, on top of
                // whatever the Primary or Secondary settings select.
                var requiredParts = ObjectParts.ObjectType | m_features.XDescriptor.GetRequiredParts() | m_features.YDescriptor.GetRequiredParts();

                var selection = m_primary ? m_model.ObjectSettings.Primary.ToSelection( m_model ) : m_model.ObjectSettings.Secondary.ToSelection( m_model );
                selection.SetParts( requiredParts );
                // Narrows the query to the selected ids, so both the progress total and the loaded
                // points cover only the selection.
                selection.SetIdRange( m_selection );
                if( m_loadGeometry )
                {
                    selection.SetParts( selection.Parts | ObjectParts.AllGeometries );
                }

                m_monitor.BeginTask( context.Store.GetObjectCount( selection ) );
                LoadDataItemsCore( context, selection, items, true );
            }

            /// <summary>
            /// Drill-down over selected parents. A group gets all children of its parent, but the
            /// flat items list gets only children whose ids are themselves selected.
            /// </summary>
            private void LoadDrillDownItems( IFeatureContext context, List<DataItem> items, List<DataGroup> groups )
            {
                if( m_model.getScope() == null )
                {
                    return;
                }
                var requiredParts = ObjectParts.ObjectType | m_features.XDescriptor.GetRequiredParts() | m_features.YDescriptor.GetRequiredParts();

                var selection = m_model.ObjectSettings.Primary.ToSelection( m_model );
                // Parents only need their type, because they are used only for the group id and
                // the style lookup, not for feature values.
                selection.SetParts( ObjectParts.ObjectType );
                if( selection.ObjectTypes != null )
                {
                    selection.ObjectTypes = selection.ObjectTypes.Intersect( ObjectTypes.AllParentObjects ).ToArray();
                }
                else
                {
                    selection.ObjectTypes = ObjectTypes.AllParentObjects;
                }
                // Only parents whose ids are in the view selection are visited; their children are
                // not filtered by id at query time.
                selection.SetIdRange( m_selection );

                var childrenSelection = m_model.ObjectSettings.Secondary.ToSelection( m_model );
                childrenSelection.SetParts( requiredParts );
                if( m_loadGeometry )
                {
                    childrenSelection.SetParts( childrenSelection.Parts | ObjectParts.AllGeometries );
                }

                m_monitor.BeginTask( context.Store.GetObjectCount( selection ) );
                foreach( var parentObjectInfo in ObjectStoreHelper.LoadObjects( context.Store, selection ) )
                {
                    if( m_monitor.IsCanceled )
                    {
                        return;
                    }

                    childrenSelection.ParentIds = new long[] { parentObjectInfo.Id };
                    var groupItems = new List<DataItem>();
                    // Children are loaded without per-child progress; one unit is reported per
                    // parent below.
                    LoadDataItemsCore( context, childrenSelection, groupItems, false );

                    DataGroup group = new DataGroup()
                    {
                        Id = parentObjectInfo.Id,
                        Items = groupItems.ToArray()
                    };

                    // A style lookup that throws leaves the group without a color and does not
                    // stop the loop.
                    try
                    {
                        var style = m_ruleContext.GetStyle( parentObjectInfo.ToStorageObject(), m_monitor.Token );
                        if( style != null )
                        {
                            group.Color = style.Color;
                        }
                    }
                    catch( Exception )
                    {
                    }

                    groups.Add( group );
                    // Example: parent 7 has children 10, 11 and 12, and only 11 is selected. The
                    // group holds all three items, while the flat list gains only item 11.
                    items.AddRange( groupItems.Where(item => m_selectionSet.Contains( item.Id )));
                    m_monitor.Worked();
                }
            }

            /// <summary>
            /// Shared loop; it differs from the unfiltered version only in when geometry is fetched
            /// and in passing the whole object on for the color lookup.
            /// </summary>
            private void LoadDataItemsCore( IFeatureContext context, Selection selection, List<DataItem> items, bool communicateProgress )
            {
                foreach( var objectInfo in ObjectStoreHelper.LoadObjects( context.Store, selection ) )
                {
                    if( m_monitor.IsCanceled )
                    {
                        return;
                    }

                    var storageObject = objectInfo.ToStorageObject();
                    // Geometry is fetched only for segment objects that did not already come with
                    // geometries from the query.
                    if( m_loadGeometry && storageObject is SegmentObject && storageObject.Geometries == null )
                    {
                        storageObject.Geometries = context.GetCommands().GetGeometry( storageObject.Id ).ToList();
                    }

                    context.SetCurrentObject( storageObject );
                    items.Add( LoadDataItem( context, storageObject ) );

                    if( communicateProgress )
                    {
                        m_monitor.Worked();
                    }
                }
            }

            /// <summary>
            /// Same NaN defaults and swallowed exceptions as the unfiltered loader. A color is
            /// looked up only for selected ids; unselected points, such as non-selected children
            /// kept in a group, keep their default color.
            /// </summary>
            private DataItem LoadDataItem( IFeatureContext context, StorageObject storageObject )
            {
                var item = new DataItem()
                {
                    Id = storageObject.Id,
                    X = double.NaN,
                    Y = double.NaN,
                };

                try
                {
                    var x = m_features.XDescriptor.CreateInstance( context, storageObject.Id, m_monitor.Token );
                    if( x != null )
                    {
                        item.X = x.GetDoubleValue( m_features.XIndex );
                    }
                    var y = m_features.YDescriptor.CreateInstance( context, storageObject.Id, m_monitor.Token );
                    if( y != null )
                    {
                        item.Y = y.GetDoubleValue( m_features.YIndex );
                    }

                    // This runs after X and Y, so an exception in either feature skips the color
                    // lookup for this item.
                    if( m_selectionSet.Contains( storageObject.Id ) )
                    {
                        var style = m_ruleContext.GetStyle( storageObject, m_monitor.Token );
                        if( style != null )
                        {
                            item.Color = style.Color;
                        }
                    }
                }
                catch( Exception )
                {
                }

                return item;
            }
        }

        /// <summary>
        /// Recolors existing items and groups with one batched style lookup, without reading any
        /// feature values.
        /// </summary>
        class DataItemColorLoaderInstance
        {
            private RuleContext m_ruleContext;
            private IProgressMonitor m_monitor;

            public DataItemColorLoaderInstance( RuleContext ruleContext, IProgressMonitor monitor )
            {
                m_ruleContext = ruleContext;
                m_monitor = monitor;
            }

            /// <summary>
            /// Any failure is logged and swallowed; items and groups already recolored before the
            /// failure keep their new colors.
            /// </summary>
            public void LoadDataItems( List<DataItem> items, List<DataGroup> groups )
            {
                try
                {
                    int workUnits = items.Count + groups.Count;
                    m_monitor.BeginTask( workUnits );

                    IEnumerable<long> ids;
                    // Ids are deduplicated, so an id shared by an item and a group, or repeated
                    // across items, is looked up only once.
                    if(groups == null || groups.Count == 0)
                    {
                        ids = items.Select( item => item.Id ).Distinct();
                    }
                    else
                    {
                        ids = items.Select( item => item.Id ).Concat( groups.Select( group => group.Id ) ).Distinct();
                    }
                    // Ids without an entry in the returned styles get no dictionary entry and are
                    // handled by the Invalid fallbacks below.
                    var colors = m_ruleContext.GetStyles( ids, m_monitor.Token )
                        .ToDictionary( entry => entry.Key, entry => entry.Value.Color );

                    // Every item is overwritten, so an item with no style ends up with Invalid
                    // color rather than keeping its old one.
                    foreach( var item in items )
                    {
                        StyleColor color;
                        if( colors.TryGetValue( item.Id, out color ) )
                        {
                            item.Color = color;
                        }
                        else
                        {
                            item.Color = StyleColor.Invalid;
                        }
                    }

                    // A group with no style gets Invalid color and its items keep the color set
                    // above.
                    foreach( var group in groups )
                    {
                        StyleColor color;
                        if( colors.TryGetValue( group.Id, out color ) )
                        {
                            group.Color = color;
                            // For a Distributed group color, each child gets its own looked-up
                            // color or Invalid. This also reaches group items that are not in the
                            // flat items list, such as unselected children from the selection
                            // loader.
                            if( color.Kind == StyleColorKind.Distributed )
                            {
                                foreach( var item in group.Items )
                                {
                                    if( !colors.TryGetValue( item.Id, out color ) )
                                    {
                                        color = StyleColor.Invalid;
                                    }
                                    item.Color = color;
                                }
                            }
                        }
                        else
                        {
                            group.Color = StyleColor.Invalid;
                        }
                    }
                }
                catch( Exception e )
                {
                    Logger logger = LogManager.GetLogger( typeof( DataItemCalculator ) );
                    logger.Error( "Error while loading statistics", e );
                }
            }
        }
    }

    /// <summary>
    /// Histogram accessor for the X axis; the static Instance is a shared stateless object.
    /// </summary>
    public class XHistogramDataAccessor : HistogramDataAccessor
    {
        public static XHistogramDataAccessor Instance = new XHistogramDataAccessor();

        public int GetHistogramSize( System.Windows.Forms.DataVisualization.Charting.Chart chart, System.Windows.Forms.DataVisualization.Charting.ChartArea histogram )
        {
            // ChartArea positions are percentages of the chart, so the area's pixel width is the
            // chart width times the percentage over 100. For example, an 800 px chart with a 25
            // percent wide area gives 200.
            return (int)( chart.Width * histogram.Position.Width / 100d );
        }

        public double GetValue( DataItem item )
        {
            return item.X;
        }

        /// <summary>
        /// StackedColumn draws vertical bars, matching a histogram laid along the horizontal X
        /// axis.
        /// </summary>
        public System.Windows.Forms.DataVisualization.Charting.SeriesChartType SeriesType()
        {
            return System.Windows.Forms.DataVisualization.Charting.SeriesChartType.StackedColumn;
        }
    }

    /// <summary>
    /// Histogram accessor for the Y axis, mirroring the X accessor with heights and Y values.
    /// </summary>
    public class YHistogramDataAccessor : HistogramDataAccessor
    {
        public static YHistogramDataAccessor Instance = new YHistogramDataAccessor();

        public int GetHistogramSize( System.Windows.Forms.DataVisualization.Charting.Chart chart, System.Windows.Forms.DataVisualization.Charting.ChartArea histogram )
        {
            // Same percentage conversion on the height. For example, a 600 px tall chart with a 50
            // percent high area gives 300.
            return (int)( chart.Height * histogram.Position.Height / 100d );
        }

        public double GetValue( DataItem item )
        {
            return item.Y;
        }

        public System.Windows.Forms.DataVisualization.Charting.SeriesChartType SeriesType()
        {
            // StackedBar draws horizontal bars, so the Y histogram runs along the vertical axis.
            return System.Windows.Forms.DataVisualization.Charting.SeriesChartType.StackedBar;
        }
    }
}

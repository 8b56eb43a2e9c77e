/*
 * Builds a master-detail export from a set of parent objects. Initialize filters the parents and
 * records their names. After that, page 0 lists the parents with the main features. The remaining
 * pages list the parents' child objects with the detail features, either one page per parent or
 * one shared page. Each page gets its own loader, over child ids read from the store when the page
 * is requested.
 */
using System.Linq;
using System.Threading;
using System.Collections.Generic;

using ExcelExport;
using calnera.units;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.ImageAbstraction;



namespace calnera.objectstore.excelexport
{
    internal class GroupExportDataSource : IDataSource
    {

        private ExportFeature[] m_mainFeatures;
        private ExportFeature[] m_detailFeatures;
        private long[] m_parentIds;
        private string[] m_parentNames;
        private bool m_detailsPerParent;

        private CancellationToken m_cancellationToken;
        private IFeatureContext m_featureContext;

        public GroupExportDataSource(IFeatureContext featureContext, long[] parentIds, IEnumerable<ExportFeature> mainFeatures, IEnumerable<ExportFeature> detailFeatures, bool singleDetailsPage)
        {
            m_mainFeatures = ExportFeature.Resolve(mainFeatures);
            m_detailFeatures = ExportFeature.Resolve(detailFeatures);
            m_parentIds = parentIds;
            m_detailsPerParent = !singleDetailsPage;
            m_featureContext = featureContext;
        }


        /// <summary>
        /// Uses the parent count as filtered by Initialize. For example, 3 kept parents give 4
        /// pages (the master plus one per parent), while a single details page always gives 2.
        /// </summary>
        public int PageCount
        {
            get
            {
                if (m_detailsPerParent) return m_parentIds.Length + 1;
                return 2;
            }
        }


        public IDataPage GetPage(int pageIndex)
        {
            if (pageIndex == 0)
            {
                var mainLoader = new ObjectExportFeatureLoader(m_featureContext, m_parentIds, m_mainFeatures);
                return new GroupExportDataPage("Master", mainLoader, m_mainFeatures);
            }
            else
            {
                if (m_detailsPerParent)
                {
                    // Page index 1 maps to parent 0. Only Initialize sets m_parentNames, so it
                    // must run before these pages are requested. The sheet name joins id and name,
                    // for example 17-Sample.
                    var parentId = m_parentIds[pageIndex - 1];
                    var parentName = $"{parentId}-{m_parentNames[pageIndex - 1]}";
                    var newParents = this.GetChildren(new long[] { parentId });
                    var detailLoader = new ObjectExportFeatureLoader(m_featureContext, newParents, m_detailFeatures);
                    detailLoader.SetCancellationToken(m_cancellationToken);
                    return new GroupExportDataPage(parentName, detailLoader, m_detailFeatures);
                }
                else
                {
                    // All children of all kept parents go on one page.
                    var newParents = this.GetChildren(m_parentIds);
                    var detailLoader = new ObjectExportFeatureLoader(m_featureContext, newParents, m_detailFeatures);
                    return new GroupExportDataPage("Details", detailLoader, m_detailFeatures);
                }
            }
        }


        /// <summary>
        /// Opens a command set for one query and disposes it before returning the child ids as an
        /// array.
        /// </summary>
        private long[] GetChildren(long[] parents)
        {
            using (var cmds = m_featureContext.Factory.CreateCommands())
            {
                return cmds.GetChildrenIds(parents).ToArray();
            }
        }


        /// <summary>
        /// Stores the monitor's token for the per-parent detail loaders. It then rebuilds
        /// m_parentIds and m_parentNames in step, so the two stay index-aligned.
        /// </summary>
        public void Initialize(IProgressMonitor monitor)
        {
            m_cancellationToken = monitor.Token;

            // Make sure that we only export super parents, we only export those that have detail objects
            var ok = new List<long>(m_parentIds.Length);
            var okNames = new List<string>(m_parentIds.Length);
            using (var cmds = m_featureContext.Factory.CreateCommands())
            {
                foreach (var pid in m_parentIds)
                {
                    var obj = cmds.GetObject(pid);
                    // Type ids 40 and 60 pass unconditionally. Any id failing the check below
                    // reaches continue, which applies to the foreach and skips that id entirely.
                    switch(obj.NumericTypeId)
                    {
                        case 40:
                        case 60:
                            break;
                        default:
                            // Plain objects must have children
                            if (obj.NumericTypeId == 30 && cmds.GetChildrenIds(pid).Any())
                                break; // Is OK

                            continue; // Skip this object
                    }

                    ok.Add(pid);
                    okNames.Add(obj.Name);
                }
            }

            m_parentIds = ok.ToArray();
            m_parentNames = okNames.ToArray();
        }

    }
}

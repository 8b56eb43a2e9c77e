/*
 * An object page built with no flags, so its rows are the objects alone, without the six summary
 * rows.
 */
using ExcelExport;
using calnera.objectstore;
using calnera.objectstore.features;


namespace calnera.objectstore.excelexport
{
    internal class GroupExportDataPage : ObjectExportDataPage
    {
        public GroupExportDataPage(string pageName, ObjectExportFeatureLoader source, ExportFeature[] exportFeatures)
            : base(pageName, source, exportFeatures, ObjectExportDataPageFlags.None)
        {
        }

    }

}

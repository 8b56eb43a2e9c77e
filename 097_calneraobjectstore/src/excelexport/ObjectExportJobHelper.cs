/*
 * Runs one object export to a file, using settings the caller puts in the public fields before
 * calling RunExport. The report type decides how rows are built. Simple and summary reports are
 * written by their own runner. Track and master/detail reports build a data source and hand it to
 * the generic ExportRunner. Track reports wrap a TrackFeatureLoader in a TrackExportDataSource,
 * and the seconds variant also attaches the image so frame times can be read.
 */
using System;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using ExcelExport;

namespace calnera.objectstore.excelexport
{
    public class ObjectExportJobHelper
    {
        public ReportTypes ReportType;
        public IImage5D Image;
        public long[] ObjectIds;
        public System.Collections.Generic.IEnumerable<ExportFeature> MainFeatures;
        public System.Collections.Generic.IEnumerable<ExportFeature> DetailFeatures;
        public ExportFormatTypes FileFormat;
        public string FileName;
        /// <summary>
        /// Chooses the track loader factory in RunExport: 30 reads ObjectIds as segment ids, 40
        /// reads them as track ids, and any other value passes them as both.
        /// </summary>
        public int ObjectTypeId;
        public ObjectExportJobHelper()
        {
        }

        /// <summary>
        /// MainFeatures and FileName are checked before ReportType, so an Undefined report with a
        /// null feature list fails with ArgumentNullException rather than
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void RunExport(IFeatureContext featureContext, IProgressMonitor monitor)
        {
            if (MainFeatures == null)
            {
                throw new ArgumentNullException("MainFeatures");
            }
            if (FileName == null)
            {
                throw new ArgumentNullException("FileName");
            }
            IDataSource dataSource;
            switch (ReportType)
            {
                case ReportTypes.Track:
                case ReportTypes.TrackInSeconds:
                    {

                        TrackFeatureLoader track_feature_loader;
                        switch (ObjectTypeId)
                        {
                            case 30:
                                track_feature_loader = TrackFeatureLoader.FromSegments(featureContext, ObjectIds, MainFeatures);
                                break;
                            case 40:
                                track_feature_loader = TrackFeatureLoader.FromTracks(featureContext, ObjectIds, MainFeatures);
                                break;
                            default:
                                track_feature_loader = TrackFeatureLoader.FromUnknown(featureContext, ObjectIds, MainFeatures);
                                break;
                        }
                        var trackSource = new TrackExportDataSource(track_feature_loader);
                        // Image is required only for the seconds variant. It is attached here,
                        // before anything is exported, because TrackExportDataSource reads frame
                        // times in Initialize only when an image is set.
                        if (ReportType == ReportTypes.TrackInSeconds)
                        {
                            if (Image == null)
                            {
                                throw new ArgumentNullException("Image");
                            }
                            trackSource.UseFrameTime(Image);
                        }
                        dataSource = trackSource;
                        break;
                    }
                case ReportTypes.MasterDetails:
                case ReportTypes.MasterSingleDetails:
                    if (DetailFeatures == null)
                    {
                        throw new ArgumentNullException("DetailFeatures");
                    }
                    // The last argument is true only for MasterSingleDetails, which is the only
                    // difference between the two master report types at this point.
                    dataSource = new GroupExportDataSource(featureContext, ObjectIds, MainFeatures, DetailFeatures, ReportType == ReportTypes.MasterSingleDetails);
                    break;
                case ReportTypes.Simple:
                case ReportTypes.SimpleWithSummary:
                case ReportTypes.SummaryOnly:
                    // Simple and summary reports go through ObjectExportRunner, which takes the
                    // format and file itself. The method returns here and skips the shared
                    // ExportRunner below.
                    var runner = new ObjectExportRunner(ObjectIds, MainFeatures, ReportType);
                    runner.SetOutput(FileFormat, FileName);
                    runner.Run(featureContext, monitor);
                    return;
                default:
                    throw new ArgumentOutOfRangeException("ReportType");
            }
            // Shared path for track and master/detail reports: the chosen data source is written
            // to FileName in FileFormat.
            new ExportRunner(new ExportSettings
            {
                Filename = FileName,
                Format = FileFormat,
                DataSource = dataSource
            }).Run(monitor);
        }
    }
}

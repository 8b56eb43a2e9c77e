using calnera.browser.jobs;
using calnera.ImageExport;
using System;

namespace calnera.ObjectLabelImageConversion
{
  /// <summary>
  /// This enum solely determines what is placed inside the result channels of the image conversion 
  /// operation.
  /// </summary>
  public enum ConversionMode
  {
    /// <summary>
    /// The label level segmentation outcome is stored in separate channels. This means, when
    /// converting from img file to object file (i.e. objerver file), each channel of the img file
    /// corresponds to one channel in the new file containing the outlines of labeled image objects as 
    /// shapes. The label ids are unique only within a channel, so an output channel can contain 
    /// one or more shapes of a label. Moreover, the stored shapes are decomposed into its geometric  
    /// connected components.
    /// </summary>
    LabeledImage,

    /// <summary>
    /// The label level segmentation outcome is stored in groups of labels. The positions at which 
    /// segmentation label values can be found is directly mapped over into the resulting regions.
    /// That is, the spatial regions are preserved in the shapes, meaning that a shape contains all 
    /// pixels with any of the mapped labels. Converting img to object exports each img file channel
    /// to one or more object channels. That is, the label values of an input channel can be
    /// empty or distributed over one or more output channels. Shapes are not decomposed furhter
    /// into its geometric connected components.
    /// </summary>
    MaskImage,
    Labeled = LabeledImage, Masked = MaskImage // the names of the label image export dialog (109)
  }

  /// <summary>
  /// Converts between objects and label images in form of image regions.
  /// </summary>
  public class ObjectConverter
  {
    private IJobManager m_jobManager;
    private ConversionMode m_conversionMode;
    private RegionExportMode m_regionExportMode;

    /// <summary>
    /// Job scheduling flag that are passed to jobManager.Schedule. The default is <c>JobSchedulingFlags.Throttle</c>.
    /// </summary>
    /// <remarks>Setting the flags is primary intendet for testing purpose.</remarks>
    public JobSchedulingFlags JobSchedulingFlags { get; set; }

    /// <summary>
    /// Creates an instance.
    /// </summary>
    /// <param name="jobManager">The job manager.</param>
    /// <param name="conversionMode">The mode how to deal with the internal labeling values.</param>
    /// <param name="regionExportMode">The mode how regions will be exported.</param>
    public ObjectConverter(IJobManager jobManager, ConversionMode conversionMode, RegionExportMode regionExportMode)
    {
      m_jobManager = jobManager;
      m_conversionMode = conversionMode;
      m_regionExportMode = regionExportMode;
    }

    /// <summary>
    /// Add an export job into the jobmanager to convert the left calnera exportSource into a label image in the calnera exportTarget.
    /// </summary>
    /// <param name="exportSource">The label source.</param>
    /// <param name="exportTarget">The conversion target.</param>
    public void ToLabelImage(IExportSource exportSource, IExportTarget exportTarget)
    {
      if (exportSource == null)
      {
        throw new ArgumentNullException(nameof(exportSource));
      }

      if (exportTarget == null)
      {
        throw new ArgumentNullException(nameof(exportTarget));
      }

      var job = CreateJob(exportSource, exportTarget);

      m_jobManager.schedule(job, JobSchedulingFlags);
    }

    /// <summary>
    /// Creates an export job to convert the left calnera exportSource into a label image in the calnera exportTarget.
    /// </summary>
    /// <param name="exportSource">The label source.</param>
    /// <param name="exportTarget">The conversion target.</param>
    /// <returns>The job instance.</returns>
    public Job CreateJob(IExportSource exportSource, IExportTarget exportTarget)
    {
      // The job copies the converter modes at creation, so later changes to this instance do not
      // affect it.
      var job = new ExportJob(exportSource, exportTarget)
      {
        ConversionMode = m_conversionMode,
        RegionExportMode = m_regionExportMode
      };

      // The target is disposed only when the job finishes; callers must not dispose or reuse it
      // before then.
      job.JobFinished += j =>
      {
        // Close the files after finishing the job
        exportTarget.Dispose();
      };

      return job;
    }
  }
}

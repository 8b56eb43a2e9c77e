using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using BrowserControls.Dialogs;
// using BrowserControls.Controls; (not in this code base; nothing of it is used here)
// using ImageCore.Transform; (not in this code base; nothing of it is used here)
using calnera.browser;
using calnera.browser.jobs;

namespace calnera.datatransformationui.bleachcorrection
{
  using datatransformation.bleachcorrection;

  /// <summary>
  /// Computes the simple-ratio preview in a background job and caches frame means so repeated
  /// frames need no recomputation.
  /// </summary>
  internal class SimpleRatioPreview : PreviewBase
  {
    PreviewJob m_previewJob;

    /// <summary>Mean values of original and preview frames</summary>
    Dictionary<int, double> m_meanValues = new Dictionary<int, double>();

    protected override void UpdatePreview()
    {
      if (!m_isActive)
      {
        return;
      }

      // only pref current channel, off -> clear pref
      if (m_model.PreviewChannel == null || m_model.PreviewChannel.Action != ChannelAction.PreserveData)
      {
        ClearPreview();
      }
      else
      {
        // copy data, so we don't have to worry about changes to model while job is running or scheduled
        BleachCorrectionInput input = m_model.CreatePreviewInput();
        PreviewOutput preview = m_model.CreatePreviewOutput();

        // update preview cache
        double meanValue;

        // Cached means are passed into the job so it can reuse them instead of recomputing.
        if (m_meanValues.TryGetValue(input.StartFrame, out meanValue))
        {
          preview.StartMean = meanValue;
        }

        if (m_meanValues.TryGetValue(preview.SourceFrame, out meanValue))
        {
          preview.SourceMean = meanValue;
        }

        m_previewFeedback.ProgressLabel.Text = "Updating Preview...";

        // create a new job
        PreviewJob newJob = new PreviewJob(input, preview, m_model.PreviewJobFamily);
        newJob.JobFinished += handlePreviewJobFinished;
        // Only the most recent job counts. Results from older jobs are dropped in the finish
        // handler.
        m_previewJob = newJob;

        // cancel all other jobs for this family
        Browser.JobManager.cancelFamily(m_model.PreviewJobFamily);

        // launch job
        Browser.JobManager.schedule(newJob);
      }
    }

    protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "Channel":
        case "Threshold":
          // changing the channel or the noise threshold invalidates preview ratio for all frames
          m_meanValues = new Dictionary<int, double>();
          UpdatePreview();
          break;
        case "Action":
        case "PreviewFrame":
        case "PreviewPlane":
        case "StartFrame":
          UpdatePreview();
          break;
      }
    }

    void handlePreviewJobFinished(calnera.browser.jobs.Job job)
    {
      if (job.Result != JobResult.Succeeded)
      {
        return;
      }

      // Job completion is handled off the UI thread, so the cache and controls are updated through
      // the UI dispatcher.
      BrowserUI.RunAsync(() =>
      {
        // Checked inside the dispatched call because a newer job may have replaced this one in the
        // meantime.
        if (m_previewJob == job)
        {
          double startMean = m_previewJob.Preview.StartMean.Value;
          m_meanValues[m_previewJob.Input.StartFrame] = startMean;

          double previewMean = m_previewJob.Preview.SourceMean.Value;
          m_meanValues[m_previewJob.Preview.SourceFrame] = previewMean;

          m_previewJob = null; // no longer pending
          if (m_isActive)
          {
            UpdateImage(m_previewFeedback.PreviewImage,
                                  m_model.PreviewDocument.ImageContainer.DefaultImage,
                                  0, 0, 0);

            // The ratio is the start mean divided by the preview mean, for example 200 / 160 =
            // 1.25. A preview mean of zero yields infinity.
            m_previewFeedback.SetValues(startMean, previewMean, startMean / previewMean);
            m_previewFeedback.ProgressLabel.Text = string.Empty;
          }
        }
      });
    }
  }
}

/*
 * Corrects photobleaching by a plain ratio: each corrected channel's mean at the start frame is
 * the reference, and every later frame is multiplied by that reference divided by the frame's own
 * mean. Reference means are measured first and the start frames are copied next. Then each later
 * frame is measured and scaled channel by channel, after which its pass-through channels are
 * copied.
 */
using System;
using System.Collections.Generic;

using imagecore.interop;
using calnera.ImageAbstraction;
using calnera.browser.jobs;
using calnera.browser.filter;

using Range = calnera.browser.filter.Range;

namespace calnera.datatransformation.bleachcorrection
{
  public class BleachCorrectionSimpleRatioJob : BleachCorrectionJob
  {
    public override void fillAuditTrailEntry(AuditTrailEntry entry)
    {
      entry.AddProperty("Bleach Correction", "Simple Ratio");
      GC.KeepAlive(this);
    }

    public override JobResult run(IProgressMonitor monitor)
    {
      BleachCorrectionOutput output = m_output;
      if (output == null)
        return JobResult.ERROR;

      int outputChannelCount = output.CorrectChannels.Length;
      if (outputChannelCount == 0)
        return JobResult.OK;

      int outputFrameCount = m_input.Scope.Bounds.SizeT - 1;
      Range processingTptRange = new Range(m_input.StartFrame + 1, outputFrameCount);
      if (processingTptRange.First > processingTptRange.Last)
      {
        GC.KeepAlive(this);
        return JobResult.OK;
      }
      
      // Each corrected frame costs 3 units per channel, 1 for CalcMean and 2 for ApplyRatio; the
      // trailing outputChannelCount covers the reference means.
      int numTasks = processingTptRange.Count * outputChannelCount * 3;
      numTasks += GetCopyStartFramesWork();
      numTasks += processingTptRange.Count * GetCopyChannelsForFrameWork() + outputChannelCount;

      monitor.BeginTask(numTasks);

      int sisFrame = m_input.StartFrame + 1;
      // StartFrame+1 shows the start frame as a 1-based number.
      monitor.Task = String.Format("Analyzing time point {0}", sisFrame);

      double[] referenceMeans = new double[outputChannelCount];
      for (int outputChannelIndex = 0; outputChannelIndex < outputChannelCount; outputChannelIndex++)
      {
        ChannelSettings channelSettings = m_output.CorrectChannels[outputChannelIndex].Input;
        BleachCorrectionInput input = m_input;
        double channelMean = CalcMean(input.StartFrame, channelSettings, new SubProgressMonitor(monitor, 1.0));

        referenceMeans[outputChannelIndex] = channelMean;
      }

      SubProgressMonitor copyStartFramesMonitor = new SubProgressMonitor(monitor, GetCopyStartFramesWork(), SubProgressMonitorStyles.None);
      CopyStartFrames(copyStartFramesMonitor);
      copyStartFramesMonitor.Done();

      int frame;
      // The range is enumerated explicitly, and the enumerator is disposed in finally, even when a
      // cancel returns early.
      IEnumerator<int> enumerator = ((IEnumerable<int>)processingTptRange).GetEnumerator();
      try
      {
        while (enumerator.MoveNext())
        {
          frame = enumerator.Current;
          int i = 0;
          while (i < outputChannelCount)
          {
            OutputChannel outputChannel = m_output.CorrectChannels[i];

            if (monitor.IsCanceled)
            {
              GC.KeepAlive(this);
              return JobResult.CANCELED;
            }

            monitor.Task = String.Format("Analyzing time point {0}", frame + 1);

            ChannelSettings inputChannelSettings = outputChannel.Input;
            double mean = CalcMean(frame, inputChannelSettings, new SubProgressMonitor(monitor, 1.0));
            // For example, a reference of 200 and a frame mean of 160 give 1.25, which brings the
            // frame back to the start level; a ratio of exactly 1 becomes a plain copy.
            double ratio = referenceMeans[i] / mean;

            monitor.Task = String.Format("Correcting time point {0}", frame + 1);
            ApplyRatio(frame, outputChannel, ratio, new SubProgressMonitor(monitor, 2.0));

            i++;
          }
          CopyChannels(new SubProgressMonitor(monitor, GetCopyChannelsForFrameWork()), frame);
        }
      }
      finally
      {
        if (enumerator != null)
          enumerator.Dispose();
      }
      monitor.Done();
      GC.KeepAlive(this);

      return JobResult.OK;
    }
  }

}

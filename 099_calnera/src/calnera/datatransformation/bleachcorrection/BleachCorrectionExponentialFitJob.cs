/*
 * Corrects photobleaching by fitting p0·exp(p1·t)+p2 to each corrected channel's mean intensity
 * over time. Each later time point is then scaled so that its fitted value matches the fit at the
 * start frame. Parameters already present on a channel's input settings are used as given;
 * otherwise they are fitted from per-frame means and stored back on those settings. After the
 * fits, the base class copies the start frames. Each later frame then gets one multiply pass per
 * corrected channel, followed by a copy of the pass-through channels.
 */
using System;
using System.Runtime.InteropServices;

using imagecore.interop;

using calnera.ImageAbstraction;
using calnera.browser.jobs;
using calnera.browser.filter;

using Range = calnera.browser.filter.Range;

namespace calnera.datatransformation.bleachcorrection
{
  public class BleachCorrectionExponentialFitJob : BleachCorrectionJob
  {
    /// <summary>
    /// When true, the audit trail labels the fit as manual; run itself never reads this flag.
    /// </summary>
    private bool m_manualFitting;

    public BleachCorrectionExponentialFitJob([MarshalAs(UnmanagedType.U1)] bool manualFitting)
    {
      m_manualFitting = manualFitting;
    }

    public override void fillAuditTrailEntry(AuditTrailEntry entry)
    {
      string str;
      if (m_manualFitting)
        str = "Exponential Fitting (manual)";
      else
        str = "Exponential Fitting (auto)";
      entry.AddProperty("Bleach Correction", str);
      GC.KeepAlive(this);
    }

    public override JobResult run(IProgressMonitor monitor)
    {
      BleachCorrectionOutput output = m_output;
      if (output == null)
        return JobResult.ERROR;

      // nothing to do if there are no channels to correct; CopyStartFrames is
      // not performed !!!
      int outputChannelCount = output.CorrectChannels.Length;
      if (outputChannelCount == 0)
        return JobResult.OK;

      // Frames after the start frame up to the last index (SizeT-1) are corrected. If the start
      // frame is already the last one, the range is empty and nothing is written.
      int outputFrameCount = m_input.Scope.Bounds.SizeT - 1;
      Range processingTptRange = new Range(m_input.StartFrame + 1, outputFrameCount);
      if (processingTptRange.First > processingTptRange.Last)
      {
        GC.KeepAlive(this);
        return JobResult.OK;
      }

      // Work units are 2 per channel per corrected frame for ApplyRatio, plus the start-frame copy
      // and the per-frame copy of pass-through channels.
      int numTasks = processingTptRange.Count * outputChannelCount * 2 + GetCopyStartFramesWork() + processingTptRange.Count * GetCopyChannelsForFrameWork();
      
      OutputChannel[] channels = m_output.CorrectChannels;
      int i = 0;
      int length = channels.Length;
      if (0 < length)
      {
        do
        {
          // A channel without a three-value parameter set needs one mean per frame from the start
          // frame on, so Count+1 extra units, matching the 1.0 sub-monitor given to each CalcMean
          // below.
          double[] parameters = channels[i].Input.Parameters;
          if (parameters == null || parameters.Length != 3)
            numTasks += processingTptRange.Count + 1;

          i++;
        }
        while (i < length);
      }
      
      monitor.BeginTask(numTasks);

      // Calc reference values of the exponential fitting for each output channel
      double[] input = new double[outputChannelCount];

      int j = 0;
      if (0 < outputChannelCount)
      {
        while (true)
        {
          ChannelSettings inputChannel = m_output.CorrectChannels[j].Input;

          double[] inputParameters = inputChannel.Parameters;
          if (inputParameters == null || inputParameters.Length != 3)
          {
            // need to precompute parameters
            double[] means = new double[processingTptRange.Count + 1];

            // The means run from StartFrame through the last frame, so means[0] is t=0 of the
            // fitted curve.
            int k = 0;
            int l = m_input.StartFrame;
            if (0 < means.Length)
            {
              do
              {
                if (monitor.IsCanceled)
                {
                  GC.KeepAlive(this);
                  return JobResult.CANCELED;
                }
                monitor.Task = String.Format("Analyzing time point {0}", l + 1);
                double mean = CalcMean(l, inputChannel, new SubProgressMonitor(monitor, 1.0));
                means[k] = mean;
                k++;
                l++;
              }
              while (k < means.Length);
            }
            
            // The fitted parameters are stored on the channel settings, and the code below reads
            // the curve back from there.
            inputChannel.Parameters = new double[3];
            ExponentialFitting exponentialFitting = new ExponentialFitting();
            exponentialFitting.SolveLeastSquareFitting(means, inputChannel.Parameters, 0);
          }
          
          double[] parameters = inputChannel.Parameters;
          // The reference is the fit at t=0, which is p0·exp(0)+p2 = p0+p2; for example, p = {100,
          // -0.1, 20} gives 120.
          double reference = parameters[0];
          double t = 0;
          double bleachFactor = Math.Exp(inputChannel.Parameters[1] * t) * reference;
          input[j] = parameters[2] + bleachFactor;
          j++;
          if (j >= outputChannelCount)
            break;
        }
      }

      SubProgressMonitor subMonitor = new SubProgressMonitor(monitor, GetCopyStartFramesWork(), SubProgressMonitorStyles.None);
      CopyStartFrames(subMonitor);
      subMonitor.Done();

      // start correction with the fitted curves
      int t2 = 1;
      // t2 counts frames from the start frame, so the first corrected frame is t=1.
      int frame = processingTptRange.First;
      if (frame <= processingTptRange.Last)
      {
        while (true)
        {
          int k = 0;
          if (0 < outputChannelCount)
          {
            do
            {
              OutputChannel inputChannel = m_output.CorrectChannels[k];

              if (monitor.IsCanceled)
              {
                GC.KeepAlive(this);
                return JobResult.CANCELED;
              }

              ChannelSettings inputChannelSettings = inputChannel.Input;
              double[] inputChannelParameters = inputChannelSettings.Parameters;
              double input_k = inputChannelParameters[0];
              double val = Math.Exp(inputChannelSettings.Parameters[1] * t2) * input_k;
              double mean = inputChannelParameters[2] + val;
              // Continuing the example, t=1 gives 100·exp(-0.1)+20 ≈ 110.5, so the ratio is
              // 120/110.5 ≈ 1.086.
              double ratio = input[k] / mean;

              monitor.Task = String.Format("Correcting time point {0}", frame + 1);
              ApplyRatio(frame, inputChannel, ratio, new SubProgressMonitor(monitor, 2.0));

              k++;
            }
            while (k < outputChannelCount);
          }
          
          // Once a frame's corrected channels are written, the pass-through channels of the same
          // frame are copied to the output.
          CopyChannels(new SubProgressMonitor(monitor, GetCopyChannelsForFrameWork()), frame);

          t2++;
          frame++;
          if (frame > processingTptRange.Last)
            break;
        }
        
      }

      monitor.Done();
      GC.KeepAlive(this);

      return JobResult.OK;
    }
  }

}

/*
 * Shared base for bleach-correction jobs: it holds the input and output descriptions, takes
 * document locks, and supplies the copy, scale and mean-measurement steps that subclasses call
 * from run. Output frames are mapped from input frames by the constant offset output.StartFrame -
 * input.StartFrame. Each step works over the Z planes of one time point, with one sub-monitor unit
 * per plane. The work estimates from GetCopyStartFramesWork and GetCopyChannelsForFrameWork are
 * meant to be added to the subclass's BeginTask total before the matching copy calls.
 * SetInputOutput must be called before run, since every step reads m_input and most read m_output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

using imagecore.interop;
using calnera.browser;
using calnera.browser.filter;
using calnera.browser.image;
using calnera.browser.jobs;
using calnera.ImageAbstraction;

using Range = calnera.browser.filter.Range;

namespace calnera.datatransformation.bleachcorrection
{
  public abstract class BleachCorrectionJob : Job
  {
    protected BleachCorrectionInput m_input;
    protected BleachCorrectionOutput m_output;

    protected BleachCorrectionJob()
    {
      this.Name = "Bleach Correction";
    }

    public BleachCorrectionInput Input
    {
      get
      {
        return m_input;
      }
    }

    public BleachCorrectionOutput Output
    {
      get
      {
        return m_output;
      }
    }

    /// <summary>
    /// Locks the input document, then locks the output document only when it is a different
    /// document, so one document is never locked twice. input must not be null because its Document
    /// is read.
    /// </summary>
    public void SetInputOutput(BleachCorrectionInput input, BleachCorrectionOutput output)
    {
      m_input = input;
      m_output = output;
      this.AcquireDocumentLock(input.Document, false);

      if (m_output != null)
      {
        Document doc = m_output.Document;
        if (doc != m_input.Document)
          this.AcquireDocumentLock(doc, false);
      }
    }

    /// <summary>
    /// Subclasses override this to record which correction method was used; the base adds nothing.
    /// </summary>
    public virtual void fillAuditTrailEntry(AuditTrailEntry entry)
    {
    }

    /// <summary>
    /// Returns the work for CopyStartFrames: 2 units per output channel per copied frame, or 0 when
    /// start frames are not copied. With input.StartFrame 5, output.StartFrame 2 and one corrected
    /// plus one copied channel, min(5,2)+1 = 3 frames gives (1+1)*3*2 = 12.
    /// </summary>
    protected int GetCopyStartFramesWork()
    {
      int framesToCopy = 0;
      BleachCorrectionOutput output = m_output;
      if (output.CopyStartFrames)
      {
        int outputFrame = output.StartFrame;
        framesToCopy = Math.Min(m_input.StartFrame, outputFrame) + 1;
      }
      output = m_output;
      return (output.CorrectChannels.Length + output.CopyChannels.Length) * framesToCopy * 2;
    }
    
    protected int GetCopyChannelsForFrameWork()
    {
      return m_output.CopyChannels.Length * 2;
    }

    protected void CopyStartFrames(IProgressMonitor monitor)
    {
      BleachCorrectionOutput output = m_output;
      if (output.CopyStartFrames)
      {
        int outputFrame = output.StartFrame;

        int lastInputFrame = m_input.StartFrame;
        // For example, input.StartFrame 5 with output.StartFrame 2 gives lastInputFrame 5 and
        // firstInputFrame 3, which map onto output frames 0 to 2.
        int firstInputFrame = lastInputFrame - Math.Min(m_input.StartFrame, outputFrame);

        BleachCorrectionOutput output2 = m_output;
        // Each copied frame gets a sub-monitor of the same 2 units per channel that
        // GetCopyStartFramesWork counts.
        int subWork = (output2.CorrectChannels.Length + output2.CopyChannels.Length) * 2;

        monitor.BeginTask(lastInputFrame - firstInputFrame + 1);
        for (int copyFrame = firstInputFrame; copyFrame <= lastInputFrame; copyFrame++)
        {
          if (monitor.IsCanceled)
          {
            GC.KeepAlive(this);
            return;
          }

          monitor.Task = String.Format("Copy time point {0}", copyFrame + 1);
          SubProgressMonitor subMonitor = new SubProgressMonitor(monitor, subWork);

          CopyChannels(subMonitor, copyFrame);
          subMonitor.Done();
        }
        monitor.Done();
        GC.KeepAlive(this);
      }
    }

    /// <summary>
    /// Writes one input frame's unchanged data to the output. Frames at or before the start frame
    /// are never scaled, so their corrected channels are copied as they are; the copy channels are
    /// copied for every frame passed in.
    /// </summary>
    protected void CopyChannels(IProgressMonitor monitor, int inputFrame)
    {
      // include all output channels that refer to an input channel, which
      // was already corrected -> those channels where frame <= StartFrame
      if (inputFrame <= m_input.StartFrame)
      {
        int[] inputChannels = BleachCorrectionOutput.GetInputChannels(m_output.CorrectChannels);
        int[] outputChannels = BleachCorrectionOutput.GetOutputChannels(m_output.CorrectChannels);
        InternalCopyChannels(monitor, inputFrame, inputChannels, outputChannels);
      }

      // copy output channels, which's input channel was unchanged
      int[] inputChannels2 = BleachCorrectionOutput.GetInputChannels(m_output.CopyChannels);
      int[] outputChannels2 = BleachCorrectionOutput.GetOutputChannels(m_output.CopyChannels);
      InternalCopyChannels(monitor, inputFrame, inputChannels2, outputChannels2);
    }

    /// <summary>
    /// Copies the listed input channels into the paired output channels plane by plane, reusing one
    /// CopyFilter. It does nothing unless both arrays are non-null, non-empty and of equal length;
    /// on cancel it stops before the next plane.
    /// </summary>
    protected void InternalCopyChannels(IProgressMonitor monitor, int inputFrame, int[] inputChannels, int[] outputChannels)
    {
      if (inputChannels != null)
      {
        int channelCount = inputChannels.Length;
        if (channelCount > 0)
        {
          if (outputChannels != null)
          {
            if (channelCount == outputChannels.Length)
            {
              CopyFilter filter = new CopyFilter();

              // This is the offset from input to output time index; for example, start frames 5
              // and 2 give -3, so input frame 3 lands on output frame 0.
              int frameDelta = m_output.StartFrame - m_input.StartFrame;

              int endPlane = m_input.Scope.GetSizeZ(inputFrame);
              monitor.BeginTask(String.Format("Copy remaining channels for time point {0}", inputFrame + 1), endPlane);
              for (int plane = 0; plane < endPlane; plane++)
              {
                if (monitor.IsCanceled)
                  break;

                // The plane rectangle is read from the input scope and used unchanged for the
                // output region.
                Rectangle region = m_input.Scope.GetPlaneRectangle(inputFrame, plane);

                Range inputRange = new Range((IEnumerable<int>)inputChannels);
                Range outputRange = new Range((IEnumerable<int>)outputChannels);

                BleachCorrectionInput input = m_input;
                FilterRegion inputRegion = new FilterRegion(m_input.Document, input.Scope, plane, inputFrame, region, inputRange);
                BleachCorrectionOutput output = m_output;
                FilterRegion outputRegion = new FilterRegion(output.Document, output.Scope, plane, frameDelta + inputFrame, region, outputRange);

                filter.setSource(inputRegion);
                filter.setOutput(outputRegion);

                SubProgressMonitor subMonitor = new SubProgressMonitor(monitor, 1.0);
                filter.run(subMonitor);
                subMonitor.Done();
              }
              GC.KeepAlive(this);
            }
          }
        }
      }
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Scales one input channel into its output channel for one frame, reusing the filter from
    /// CreateFilter for every Z plane of that frame. It does nothing when m_output is null, and on
    /// cancel it returns before calling monitor.Done.
    /// </summary>
    protected void ApplyRatio(int sisFrame, OutputChannel outputChannel, double ratio, IProgressMonitor monitor)
    {
      if (m_output != null)
      {
        Filter filter = CreateFilter(ratio);

        int inputChannel = outputChannel.Input.Channel;
        Range inputRange = new Range(inputChannel, inputChannel);

        int outputChannel2 = outputChannel.Channel;
        Range outputRange = new Range(outputChannel2, outputChannel2);

        int frameDelta = m_output.StartFrame - m_input.StartFrame;

        int sizeZ = m_input.Scope.GetSizeZ(sisFrame);
        monitor.BeginTask(String.Format("Processing time point {0}", sisFrame + 1), sizeZ);
        for (int plane = 0; plane < sizeZ; plane++)
        {
          if (monitor.IsCanceled)
          {
            GC.KeepAlive(this);
            return;
          }

          Rectangle region = m_input.Scope.GetPlaneRectangle(sisFrame, plane);

          BleachCorrectionInput input = m_input;
          FilterRegion inputRegion = new FilterRegion(m_input.Document, input.Scope, plane, sisFrame, region, inputRange);
          BleachCorrectionOutput output = m_output;
          FilterRegion outputRegion = new FilterRegion(output.Document, output.Scope, plane, frameDelta + sisFrame, region, outputRange);

          filter.setSource(inputRegion);
          filter.setOutput(outputRegion);

          SubProgressMonitor subMonitor = new SubProgressMonitor(monitor, 1.0);
          filter.run(subMonitor);
          subMonitor.Done();
        }
        monitor.Done();
        GC.KeepAlive(this);
      }
    }

		protected Filter CreateFilter(double ratio)
		{
			// An exact ratio of 1 needs no scaling, so a plain copy is used instead of the
			// multiply filter.
			if (ratio - 1.0 == 0.0)
			{
				return new CopyFilter();
			}
			Property[] properties;
			// The multiply filter is looked up in the extension registry by id, and its first
			// property is set to the ratio; a missing filter throws.
			IFilterDescriptor filterDescriptor = Browser.ExtensionRegistry.Filter.getFilter("calnera.itkbridge.filters.MultiplyFilter");
			if (filterDescriptor == null)
			{
				throw new Exception("filter operation not found.");
			}
			IFilterPropertyExtension filterPropertyExtension = filterDescriptor as IFilterPropertyExtension;
			properties = filterPropertyExtension.createProperties();
			(properties[0] as DoubleProperty).DoubleValue = ratio;
			Filter result = filterPropertyExtension.createFilter(properties);
			GC.KeepAlive(this);
			return result;
		}

    /// <summary>
    /// Returns one channel's mean over all Z planes of one time point, as computed by
    /// ScopeStatisticsFilter using that channel's threshold.
    /// </summary>
    protected double CalcMean(int sisFrame, ChannelSettings channelSettings, IProgressMonitor monitor)
    {
      Range time = new Range(sisFrame, sisFrame);
      Range frames = new Range(0, m_input.Scope.GetSizeZ(sisFrame) - 1);

      ScopeStatisticsFilter statisticFilter = new ScopeStatisticsFilter(channelSettings.Threshold);
      BleachCorrectionInput input = m_input;
      statisticFilter.Run(m_input.Document, input.Scope, time, frames, channelSettings.Channel, monitor);

      double result = statisticFilter.Statistics.Mean;
      GC.KeepAlive(this);
      return result;
    }
  }

}

/*
 * Computes the mean intensity of one channel for every frame from the input's start frame to the
 * last frame, with each frame's mean taken over all its planes by a thresholded
 * ScopeStatisticsFilter. The means are exposed through MeanValues after run, and belongsTo lets
 * callers group these jobs under a shared family object.
 */
using calnera.browser;
using calnera.browser.filter;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using System;
using System.Runtime.InteropServices;

namespace calnera.datatransformation.bleachcorrection
{
  public class CalcMeanValuesJob : DocumentJob
  {
    private BleachCorrectionInput m_input;

    private ChannelSettings m_channelSettings;

    private object m_family;

    private double[] m_meanValues;

    public CalcMeanValuesJob(
      BleachCorrectionInput input,
      int inputChannelIndex,
      object jobFamily)
      : base(input.Document)
    {
      this.Name = "Bleach Correction Mean Intensities";
      this.m_family = jobFamily;
      this.m_input = input;
      // The channel is chosen by its position in the input's channel settings list, not by channel
      // number.
      this.m_channelSettings = input.ChannelSettings[inputChannelIndex];
    }

    public CalcMeanValuesJob(BleachCorrectionInput input, object jobFamily)
      : base(input.Document)
    {
      this.Name = "Bleach Correction Mean Intensities";
      this.m_family = jobFamily;
      this.m_input = input;
      // Without an index the first channel setting is used.
      this.m_channelSettings = input.ChannelSettings[0];
    }

    public double[] MeanValues
    {
      get
      {
        return this.m_meanValues;
      }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public override bool belongsTo(object @object)
    {
      // Family membership is checked by reference equality with the object given at construction.
      if (@object != this.m_family)
        return false;
      else
        return true;
    }

    public override JobResult run(IProgressMonitor monitor)
    {
      int startFrame = this.m_input.StartFrame;
      // One mean per remaining frame: with SizeT 10 and start frame 3 the array holds 7 values,
      // and index 0 is frame 3.
      int length = this.m_input.Scope.Bounds.SizeT - startFrame;
      this.m_meanValues = new double[length];
      monitor.BeginTask("Exponential Fitting", (double) length);
      for (int index = 0; index < length; ++index)
      {
        calnera.browser.filter.Range frameRange = new calnera.browser.filter.Range(startFrame, startFrame);
        // startFrame advances every iteration, so the plane range spans all planes of the frame
        // being measured.
        calnera.browser.filter.Range planeRange = new calnera.browser.filter.Range(0, this.m_input.Scope.GetSizeZ(startFrame) - 1);
        // Each frame reports one unit of the total progress.
        calnera.ImageAbstraction.SubProgressMonitor progressMonitor1 = new calnera.ImageAbstraction.SubProgressMonitor(monitor, 1.0);
        ScopeStatisticsFilter scopeStatisticsFilter = new ScopeStatisticsFilter(this.m_channelSettings.Threshold);
        int channel = this.m_channelSettings.Channel;
        BleachCorrectionInput input1 = this.m_input;
        BleachCorrectionInput input2 = this.m_input;
        scopeStatisticsFilter.Run(input2.Document, input1.Scope, frameRange, planeRange, channel, (IProgressMonitor) progressMonitor1);
        this.m_meanValues[index] = scopeStatisticsFilter.Statistics.Mean;
        progressMonitor1.Done();
        ++startFrame;
      }
      monitor.Done();
      return JobResult.Completed;
    }
  }
}

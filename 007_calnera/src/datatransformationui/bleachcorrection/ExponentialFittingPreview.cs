/*
 * Drives the preview for exponential-fitting bleach correction on the model's preview channel. If
 * the channel uses automatic fitting and has no parameters yet, UpdatePreview first schedules a
 * job that computes mean values and fits A·e^(B·x)+C to them; the result is stored on the channel
 * and UpdatePreview runs again. With parameters present, it schedules a preview job on the
 * temporary document, then shows the image, the modelled means at the start and preview frames,
 * their ratio and the formula. Each new job cancels the model's preview family, and finished jobs
 * that are no longer current are dropped.
 */
using calnera.browser.jobs;
using calnera.datatransformation.bleachcorrection;

using System.ComponentModel;

namespace calnera.datatransformationui.bleachcorrection
{
    internal class ExponentialFittingPreview : PreviewBase
    {
        private CalcMeanValuesJob? m_calcMeanJob;
        private PreviewJob? m_previewJob;
        private BleachCorrectionChannel? m_previewChannel;
        //-------------------------------------------------------------------------------------
        protected override void OnModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case BleachCorrectionModel.Prop_PreviewChannel:
                    m_previewChannel = m_model.PreviewChannel;
                    UpdatePreview();
                    break;

                case BleachCorrectionModel.Prop_Threshold:
                    // Threshold and start frame feed the mean computation and the fit, so the
                    // preview channel's automatic parameters are discarded and recomputed by the
                    // next update; manual parameters are kept.
                    ClearAutoFitting(m_previewChannel);
                    UpdatePreview();
                    break;

                case BleachCorrectionModel.Prop_StartFrame:
                    ClearAutoFitting(m_previewChannel);
                    UpdatePreview();
                    break;

                case BleachCorrectionModel.Prop_PreviewFrame:
                case BleachCorrectionModel.Prop_PreviewPlane:
                case BleachCorrectionModel.Prop_FittingParameter:
                case BleachCorrectionModel.Prop_Action:
                    UpdatePreview();
                    break;
            }
        }
        //-------------------------------------------------------------------------------------
        protected override void UpdatePreview()
        {
            if (!m_isActive)
            {
                return;
            }

            m_previewChannel = m_model.PreviewChannel;
            // Only channels set to bleach correction get a preview; for any other channel, the
            // previous image and values are cleared.
            if (m_previewChannel == null || m_previewChannel.Action != ChannelAction.BleachCorrection)
            {
                ClearPreview();
                return;
            }

            bool manualFitting = m_previewChannel.ManualFitting;
            double[]? autoFittingParameters = GetFittingParameter(m_previewChannel);
            // Manual fitting without manual parameters has nothing to show, so the preview is
            // cleared.
            if (manualFitting && autoFittingParameters == null)
            {
                ClearPreview();
                return;
            }

            if (!manualFitting && autoFittingParameters == null)
            {
                // We need to calculate the auto fitting first
                m_previewFeedback.ProgressLabel.Text = "Calculating exponential fitting...";

                CalcMeanValuesJob calcMeanJob = new CalcMeanValuesJob(m_model.CreatePreviewInput(), jobFamily: m_model.PreviewJobFamily);
                calcMeanJob.JobFinished += handleCalcMeanJobFinished;
                m_calcMeanJob = calcMeanJob;
                // Cancelling the family first stops any preview or mean job still running for this
                // model before the new one starts.
                Browser.JobManager.cancelFamily(m_model.PreviewJobFamily);
                Browser.JobManager.schedule(calcMeanJob);
                return;
            }

            // Update preview
            PreviewOutput output = m_model.CreatePreviewOutput();
            // Means come from the fitted curve, not from pixels. With A=1, B=-0.1, C=0 and the
            // preview frame 10 frames after the start, StartMean is 1 and SourceMean is e^-1 ≈
            // 0.368.
            output.StartMean = GetMean(m_model.StartFrame, autoFittingParameters!);
            output.SourceMean = GetMean(m_model.PreviewFrame, autoFittingParameters!);

            m_previewFeedback.ProgressLabel.Text = "Updating Preview...";

            PreviewJob job = new PreviewJob(m_model.CreatePreviewInput(), output, family: m_model.PreviewJobFamily);
            job.JobFinished += handlePreviewJobFinished;
            m_previewJob = job;
            Browser.JobManager.cancelFamily(m_model.PreviewJobFamily);
            Browser.JobManager.schedule(job);
        }

        //-------------------------------------------------------------------------------------
        // Called inside a background thread
        private void handleCalcMeanJobFinished(Job job)
        {
            if (job.Result is not JobResult.OK)
            {
                // Ignore result
                return;
            }

            BrowserUI.RunAsync(() =>
            {
                // Runs on the UI thread, where the fields are read. Only the latest mean job
                // counts; a finished job that was replaced in the meantime is ignored.
                if (m_calcMeanJob == job)
                {
                    double[]? values = m_calcMeanJob.MeanValues;
                    if (values != null && m_previewChannel != null)
                    {
                        ExponentialFitting fitting = new ExponentialFitting();
                        double[] parameter = new double[3];
                        // Fits relative to StartFrame so that x is 0 at the start frame, matching
                        // GetMean.
                        fitting.SolveLeastSquareFitting(values, parameter, m_model.StartFrame);

                        // Save the fitting parameter for later editing
                        m_previewChannel.AutoFittingParameter = parameter;
                    }

                    m_calcMeanJob = null;
                    // Re-entering UpdatePreview now finds the automatic parameters and schedules
                    // the image preview.
                    UpdatePreview();
                }
            });
        }

        //-------------------------------------------------------------------------------------
        // Called inside a background thread
        private void handlePreviewJobFinished(Job job)
        {
            if (job.Result is not JobResult.OK)
            {
                // Ignore result
                return;
            }

            BrowserUI.RunAsync(() =>
            {
                if (m_previewJob == job)
                {
                    m_previewJob = null;
                    if (m_isActive)
                    {
                        // The preview document holds a single frame, plane and channel, hence the
                        // zero indexes.
                        UpdateImage(m_previewFeedback.PreviewImage, m_model.PreviewDocument!.ImageContainer.DefaultImage!, 0, 0, 0);
                        double[]? parameter = GetFittingParameter(m_previewChannel);
                        if (parameter == null || parameter.Length != 3)
                        {
                            return;
                        }

                        double mean0 = GetMean(m_model.StartFrame, parameter);
                        double mean1 = GetMean(m_model.PreviewFrame, parameter);
                        // The third value is the factor between the two modelled means; with the
                        // values above, 1 / 0.368 ≈ 2.72.
                        m_previewFeedback.SetValues(mean0, mean1, mean0 / mean1);
                        string text = string.Format("Mean = {0:N3} * e^({1:N3} * x) + {2:N3}", parameter[0], parameter[1], parameter[2]);
                        m_previewFeedback.ProgressLabel.Text = text;
                    }
                }
            });
        }

        private double GetMean(int frame, double[] parameter)
        {
            // x counts frames from StartFrame, so the curve value at the start frame is A + C.
            double x = frame - m_model.StartFrame;
            return parameter[0] * Math.Exp(parameter[1] * x) + parameter[2];
        }

        private double[]? GetFittingParameter(BleachCorrectionChannel? channel)
        {
            if (channel == null)
            {
                return null;
            }

            // Automatic fitting reads AutoFittingParameter and manual fitting reads
            // ManualParameter; either may be null.
            if (!channel.ManualFitting)
            {
                return channel.AutoFittingParameter;
            }
            else
            {
                return channel.ManualParameter;
            }
        }

        private void ClearAutoFitting(BleachCorrectionChannel? channel)
        {
            if (channel != null)
            {
                channel.AutoFittingParameter = null;
            }
        }
    }
}

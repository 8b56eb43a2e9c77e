using calnera.eveviewer.keyframe;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using calnera.eveviewer.preferences;
using System.Timers;
using calnera.visionui;
using BrowserControls;
using Microsoft.Extensions.Logging;

namespace calnera.eveviewer.storyboard
{
    /// <summary>
    /// This is basically a timer driven recorded keyframe playback.
    /// </summary>
    [DesignerCategory("Generic")]
    class StoryboardPlayer : Component
    {
        EveViewerModel m_viewerModel;
        IList<Keyframe> m_keyFrameList;
        KeyFrameInterpolation m_movieInterpolation;
        System.Timers.Timer m_timer;
        SliderControl m_slider;
        ToolStripLabel m_timeLabel;
        bool m_objectsLoadSinceStart;
        bool m_isLoadingObjects;
        bool m_paused;

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="container"></param>
        public StoryboardPlayer(IContainer container)
        {
            container.Add(this);
        }

        /// <summary>
        /// initialize storyboard play environment.
        /// </summary>
        /// <param name="viewmodel"></param>
        /// <param name="keyFrameList"></param>
        /// <param name="slider"></param>
        /// <param name="timeLabel"></param>
        public void InitializeComponent(EveViewerModel viewmodel, IList<Keyframe> keyFrameList, SliderControl slider, ToolStripLabel timeLabel)
        {
            m_viewerModel = viewmodel;
            m_keyFrameList = keyFrameList;
            m_movieInterpolation = new KeyFrameInterpolation(m_keyFrameList);
            m_slider = slider;
            m_slider.ValueChanged += new System.EventHandler(this.OnSliderValueChanged);
            m_slider.ValueChanging += new System.EventHandler(this.OnSliderValueChanging);
            m_timeLabel = timeLabel;

            m_timer = new System.Timers.Timer();
            m_timer.Interval = 50;
            m_timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerTick);

            m_viewerModel.InternalModel.EveModelChanged += InternalModel_EveModelChanged;
        }

        /// <summary>
        /// One-shot flag: the next ApplyKeyFrame uses a transition ratio of zero and then clears
        /// it.
        /// </summary>
        bool m_restoreKeyFrame;
        /// <summary>
        /// disable the transition between two keyframes temporarily.
        /// </summary>
        public void DisableKeyFrameTransition()
        {
            m_restoreKeyFrame = true;
        }

        /// <summary>
        /// event to update the warning label.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void InternalModel_EveModelChanged(object sender, calnera.eve.model.EveModelChangedEventArgs e)
        {
            UpdateWarning();
        }

        /// <summary>
        /// event handler to monitor object loading progress.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ObjectHandler_ObjectLoadingStateChanged(object sender, EventArgs e)
        {
            // While playing, the timer tick already refreshes the slider, so an update is forced
            // only when playback is idle.
            if (!m_timer.Enabled)
            {
                ForceSliderUpdate();
            }
        }

        /// <summary>
        /// Starts the Storyboard Timer.
        /// </summary>
        public void Start()
        {
            // A storyboard that finished at the end restarts from the beginning instead of
            // stopping again on the first tick.
            if (m_slider.Value == m_slider.Maximum)
            {
                m_slider.Value = m_slider.Minimum;
            }

            StartTimer();

            // Resuming from pause keeps the load-tracking state; a fresh start resets it so
            // earlier loads do not cause waiting.
            if (!m_paused)
            {
                m_objectsLoadSinceStart = false;
                m_isLoadingObjects = false;
            }
            m_paused = false;
        }

        /// <summary>
        /// Stops the Storyboard Timer.
        /// </summary>
        public void Stop()
        {
            m_paused = false;
            StopTimer();
            m_slider.Value = m_slider.Minimum;
        }
        /// <summary>
        /// Pauses the Storyboard Timer.
        /// </summary>
        public void Pause()
        {
            m_paused = true;
            StopTimer();
        }

        /// <summary>
        /// gets the slider time / position in the storyboard.
        /// </summary>
        /// <returns></returns>
        public TimeSpan GetSliderTime()
        {
            // Maps the slider value to playback time, e.g. end 20 s, value 250 of maximum 1000
            // gives 5 s.
            return TimeSpan.FromSeconds(GetEndTime().TotalSeconds * m_slider.Value / m_slider.Maximum);
        }

        /// <summary>
        /// Asks the playback for another update on the current slider position.
        /// Works also while the timer is running, but you should avoid calling it then.
        /// </summary>
        public void ForceSliderUpdate()
        {
            if (m_viewerModel.IsDisposed)
            {
                return;
            }
            try
            {
                // Normalises the slider to 0..1 relative to its minimum, e.g. minimum 0, maximum
                // 1000, value 500 gives 0.5.
                double position = (double)(m_slider.Value - m_slider.Minimum) / (double)(m_slider.Maximum - m_slider.Minimum);
                ApplyKeyFrame(position);
                UpdateWarning();
            }
            catch (Exception ex)
            {
                LogManager.GetLogger(typeof(StoryboardPlayer)).Error("Error while playing Storyboard.", ex);
            }
        }

        /// <summary>
        /// method that handles timer tick event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnTimerTick(object sender, ElapsedEventArgs e)
        {
            // With the wait preference on, time does not advance while objects load, so playback
            // holds on the current frame.
            if (m_isLoadingObjects && EvePreferences.WaitForObjectsOnStoryboardPlayback)
            {
                return;
            }

            calnera.BrowserUI.RunUI(() =>
            {
                if (m_timer == null || !m_timer.Enabled)
                {
                    return;
                }
                TimeSpan timePosition = this.GetSliderTime();
                // Each tick moves forward by one timer interval, 50 ms, converted back to a slider
                // value in SetSliderTime.
                timePosition += TimeSpan.FromMilliseconds(m_timer.Interval);

                SetSliderTime(timePosition);
            });
        }

        /// <summary>
        /// event handler to track slider control value change event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnSliderValueChanging(object sender, EventArgs e)
        {
            ForceSliderUpdate();
        }
        /// <summary>
        /// method to handle slider control value change event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnSliderValueChanged(object sender, EventArgs e)
        {
            ForceSliderUpdate();
        }

        /// <summary>
        /// starts interpolation of keyframes on a timer.
        /// </summary>
        void StartTimer()
        {
            // The guard keeps StartInteractiveOperation and EndInteractiveOperation paired one to
            // one.
            if (m_timer.Enabled)
            {
                return;
            }
            m_timer.Start();
            m_viewerModel.InternalModel.StartInteractiveOperation();
        }
        /// <summary>
        /// stops the keyframe interpolation.
        /// </summary>
        void StopTimer()
        {
            if (!m_timer.Enabled)
            {
                return;
            }
            m_timer.Stop();
            m_viewerModel.InternalModel.EndInteractiveOperation();
            // Raises an unspecified change after the interactive operation ends so the final state
            // is refreshed.
            m_viewerModel.InternalModel.RaiseModelChanges(calnera.eve.model.EveModelChanges.Unspecified);
        }

        /// <summary>
        /// determines if metadata sets are loading the objects, if so shows a warning, else clears the warning.
        /// </summary>
        void UpdateWarning()
        {
            m_isLoadingObjects = false;
            // At the start or end of the slider no loading warning is shown.
            if (m_slider.Value > 0 && m_slider.Value < m_slider.Maximum)
            {
                m_isLoadingObjects = m_viewerModel.ObjectHandler.IsObjectJobRunning || m_viewerModel.ViewerStatus.MeshLoadingStatus.IsLoading;
                // Waiting is only reported for loads triggered by this playback and only while the
                // timer runs.
                m_isLoadingObjects &= m_objectsLoadSinceStart;
                m_isLoadingObjects &= m_timer.Enabled;
            }

            // The preference chooses which warning is shown; the other warning is left as it is.
            if (EvePreferences.WaitForObjectsOnStoryboardPlayback)
            {
                m_viewerModel.ShowStoryboardPreviewPausedWarning = m_isLoadingObjects;
            }
            else
            {
                m_viewerModel.ShowStoryboardPreviewWarning = m_isLoadingObjects;
            }
        }

        /// <summary>
        /// method to apply the selected keyframes.
        /// </summary>
        /// <param name="position"></param>
        void ApplyKeyFrame(double position)
        {
            TimeSpan end = this.GetEndTime();

            TimeSpan position2 = TimeSpan.FromSeconds(end.TotalSeconds * position);
            Keyframe current = m_movieInterpolation.GetFrame(position2, EvePreferences.UseSplineInterpolation);
            if (current != null)
            {
                var changes = calnera.eve.model.EveModelChanges.Unspecified;
                try
                {
                    {
                        changes = current.ApplyTo(m_viewerModel, false);

                        //find temp lower / upper keyframes
                        Keyframe f; //current
                        Keyframe t; //next
                        // From and to keyframes bounding the current time are used to blend
                        // visibility between them.
                        m_movieInterpolation.FindCurrentKeyframePair(position2, out f, out t);

                        float transitionRatio;
                        if (m_restoreKeyFrame)
                        {
                            transitionRatio = 0;
                            m_restoreKeyFrame = false;
                        }
                        else
                        {
                            //Calculate the transitionRatio
                            transitionRatio = (float)(position2.TotalMilliseconds - f.StartTime.TotalMilliseconds) / (float)(t.StartTime.TotalMilliseconds - f.StartTime.TotalMilliseconds);
                        }

                        //apply / merge object visibility settings
                        EveObjectSettings os = this.m_viewerModel.ObjectHandler.ObjectSettings;

                        calnera.eveviewer.geometry.objects.ObjectVisibilitySettings osCurrent = f.Bookmark.ObjectProperties.ObjectVisibilitySettings;
                        calnera.eveviewer.geometry.objects.ObjectVisibilitySettings osNext = t.Bookmark.ObjectProperties.ObjectVisibilitySettings;

                        string[] primaryTags = osCurrent.PrimaryTags;
                        string[] secondaryTags = osCurrent.SecondaryTags;
                        long[] secondaryParentIds = osCurrent.SecondaryParentIds;

                        // At a ratio of zero the current keyframe's tags are used unchanged; any
                        // forward progress merges in the next keyframe's tags.
                        if (transitionRatio > 0)
                        {
                            //merge
                            primaryTags = osCurrent.MergePrimary(osNext);
                            secondaryTags = osCurrent.MergeSecondary(osNext);
                            secondaryParentIds = osCurrent.MergeParentIds(osNext);
                        }

                        ObjectFilterSettings primaryObject = ObjectFilterSettings.CopyOrDefault(os.Base.Primary);
                        primaryObject.Tags = primaryTags;

                        ObjectFilterSettings secondaryObject = null;
                        // Without secondary tags the secondary filter is cleared to null rather
                        // than copied from the base settings.
                        if (secondaryTags != null)
                        {
                            secondaryObject = ObjectFilterSettings.CopyOrDefault(os.Base.Secondary);
                            secondaryObject.Tags = secondaryTags;
                            secondaryObject.ParentIds = secondaryParentIds;
                        }

                        //override with merged object filters
                        ObjectViewSettings newObjectMetadataSettings = os.Base;
                        newObjectMetadataSettings.Primary = primaryObject;
                        newObjectMetadataSettings.Secondary = secondaryObject;
                        // Assigns the modified settings back to os.Base so the changes take effect
                        // there.
                        os.Base = newObjectMetadataSettings;

                        //update representations
                        bool objectsLoaded = this.m_viewerModel.ObjectHandler.UpdateObjectSettings(os.Base, true);

                        // Once any tag-based load happens during this run, the flag stays set
                        // until the next fresh Start.
                        m_objectsLoadSinceStart |= objectsLoaded;

                        // When no tag-based load took place, per-object visibility is blended
                        // directly from the two keyframes.
                        if (!objectsLoaded)
                        {
                            //simple visibility settings - not tag based
                            m_viewerModel.ObjectHandler.ObjectStorage.UpdateAll(
                              //update regular object visibility
                              (obj) =>
                              {
                                  geometry.Objects.OfflineObjectHandler.UpdateVisibilitySettings(obj, os, osCurrent, osNext, transitionRatio);
                              },

                              //update measure visibility
                              (measure) =>
                              {
                                  geometry.Objects.OfflineObjectHandler.UpdateVisibilitySettings(measure, os, osCurrent, osNext, transitionRatio);
                              },

                              //update tracks visibility
                              (track) =>
                              {
                                  geometry.Objects.OfflineObjectHandler.UpdateVisibilitySettings(track, os, osCurrent, osNext, transitionRatio);
                              },

                              //update dendrite visibility
                              null
                            );

                            this.m_viewerModel.InternalModel.SceneGeometry.SetAllPropsDirty();

                            //the Viewport's camera center
                            m_viewerModel.EveCore.InteractorProps.SetCenterOfRotation(m_viewerModel.RenderCamera.CalculateVolumeOrigin());
                        }
                    }
                }
                finally
                {
                    // Changes from ApplyTo are raised even if the visibility merge throws.
                    m_viewerModel.InternalModel.RaiseModelChanges(changes);
                }
            }

            UpdatePlayerText(position2, end);
        }

        /// <summary>
        /// method to update the label showing text information clock time /status.
        /// </summary>
        /// <param name="positionTime"></param>
        /// <param name="endTime"></param>
        void UpdatePlayerText(TimeSpan positionTime, TimeSpan endTime)
        {
            calnera.BrowserUI.RunUI(()
            => m_timeLabel.Text = positionTime.ToFormattedString(true) + " / " + endTime.ToFormattedString(true));
        }
        /// <summary>
        /// gets the end time in current metadata set / scene.
        /// </summary>
        /// <returns></returns>
        TimeSpan GetEndTime()
        {
            // With no keyframes the end time is zero, so slider-to-time conversions give zero.
            if (m_keyFrameList.Count == 0)
            {
                return TimeSpan.Zero;
            }
            return m_keyFrameList[m_keyFrameList.Count - 1].StartTime;
        }

        /// <summary>
        /// Set the position of the slider depending on current playtime.
        /// </summary>
        /// <param name="playTime"></param>
        void SetSliderTime(TimeSpan playTime)
        {
            double duration = GetEndTime().TotalSeconds;
            double position = playTime.TotalSeconds;

            // Converts time to a slider value, e.g. 5 s of 20 s with maximum 1000 gives 250.
            int newValue = (int)Math.Ceiling((m_slider.Maximum * (position / duration)));

            // Reaching either end stops the timer before the value is clamped, ending playback.
            if (newValue <= m_slider.Minimum || newValue >= m_slider.Maximum)
                StopTimer();  // At the end of a storyboard we should stop the timer

            // Keeps the value inside the slider range even when the computed time overshoots the
            // end.
            newValue = Math.Max(m_slider.Minimum, Math.Min(m_slider.Maximum, newValue));

            m_slider.Value = newValue;
        }

        #region IDisposable Implementation

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches from the model event so the model does not keep this player alive.
                if (m_viewerModel != null && m_viewerModel.InternalModel != null)
                {
                    m_viewerModel.InternalModel.EveModelChanged -= InternalModel_EveModelChanged;
                }

                if (m_timer != null)
                {
                    m_timer.Dispose();
                    m_timer = null;
                }
            }
        }

        #endregion

        System.Collections.Generic.Dictionary<calnera.eveviewer.geometry.objects.ObjectVisibilitySettings, System.Collections.Generic.Dictionary<long, bool>> visibilityCache =
          new System.Collections.Generic.Dictionary<calnera.eveviewer.geometry.objects.ObjectVisibilitySettings, System.Collections.Generic.Dictionary<long, bool>>();
    }

    /// <summary>
    /// ToolStripButton control specifc to this storyboard.
    /// </summary>
    [DesignerCategory("Generic")]
    class StoryboardToolStripButton : System.Windows.Forms.ToolStripButton
    {
        Storyboard m_storyboard;
        StoryboardAction m_action;

        /// <summary>
        /// provide action to execute on click event.
        /// </summary>
        /// <param name="storyboard">current storyboard set</param>
        /// <param name="action">the action object to execute on click.</param>
        public void SetAction(Storyboard storyboard, StoryboardAction action)
        {
            m_storyboard = storyboard;
            m_action = action;
        }

        /// <summary>
        /// overrides OnClick event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClick(EventArgs e)
        {
            try
            {
                // Does nothing until SetAction has supplied both a storyboard and an action.
                if (m_storyboard != null && m_action != null)
                {
                    m_action.Run(m_storyboard);
                }
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Failed to start movie export. Please ensure you are meeting the minimum requirements.",
                    Browser.Product.GetApplicationName(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
    }
}

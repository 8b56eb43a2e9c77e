using calnera.eve.model;
using calnera.eveviewer.bookmarks;
using calnera.eveviewer.core;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Drawing;

namespace calnera.eveviewer.storyboard
{
    /// <summary>
    /// Every setter raises PropertyChanged only when the value actually changes, so bindings are
    /// not refreshed on no-op assignments.
    /// </summary>
    internal class Keyframe : INotifyPropertyChanged
    {
        public Bookmark Bookmark { get; set; }

        public const string Prop_TransitionRequired = "TransitionRequired";
        public const string Prop_DurationSeconds = "DurationSeconds";
        public const string Prop_StartTime = "StartTime";
        public const string Prop_CameraMode = "CameraMode";
        public const string Prop_UseFlyThroughMode = "UseFlyThroughMode";
        public const string Prop_FrameMode = "FrameMode";
        public const string Prop_OpacityMode = "OpacityMode";
        public const string Prop_SlicesMode = "SlicesMode";
        public const string Prop_Thumbnail = "Thumbnail";

        /// <summary>
        /// Unlike TransitionEnabled, this flag has its own Prop_ name constant.
        /// </summary>
        private bool m_transitionRequired = false; // whether to do a transition (rather than a cut: instant jump) to this keyframe
        private bool m_transitionEnabled = false;
        public bool TransitionEnabled
        {
            get => m_transitionEnabled;
            set
            {
                if (m_transitionEnabled != value)
                {
                    m_transitionEnabled = value;
                    // This name is a literal string rather than a Prop_ constant, so listeners
                    // have to match it exactly.
                    OnPropertyChanged("TransitionEnabled");
                }
            }
        }
        public bool TransitionRequired
        {
            get => m_transitionRequired;
            set
            {
                if (m_transitionRequired != value)
                {
                    m_transitionRequired = value;
                    OnPropertyChanged(Prop_TransitionRequired);
                }
            }
        }
        /// <summary>
        /// Minimum allowed duration in seconds (0.01 s = 10 ms).
        /// </summary>
        public const double MinDurationSeconds = 0.01;

        /// <summary>
        /// Maximum allowed duration in seconds (1 hour).
        /// </summary>
        public const double MaxDurationSeconds = 3600.0;

        /// <summary>
        /// Number of decimal places allowed in the duration input.
        /// </summary>
        public const int MaxDurationDecimalPlaces = 2;

        private double m_durationSeconds = 5.0; // duration in seconds, inclusive of the transition (if enabled)
        public double DurationSeconds
        {
            get => m_durationSeconds;
            set
            {
                // Round to 2dp and clamp to the allowed range
                double clamped = Math.Max(MinDurationSeconds, Math.Min(MaxDurationSeconds,
                                     Math.Round(value, MaxDurationDecimalPlaces)));
                // Because rounding happens before clamping, 0.004 rounds to 0.0 and is raised to
                // 0.01, and 5.678 is stored as 5.68. Comparing against the stored value means
                // setting 5.681 after 5.68 raises no change.
                if (m_durationSeconds != clamped)
                {
                    m_durationSeconds = clamped;
                    OnPropertyChanged(Prop_DurationSeconds);
                }
            }
        }

        private TimeSpan m_startTime = TimeSpan.Zero;

        /// <summary>
        /// Start time is excluded from JSON, so it has to be set again after loading, for example
        /// from the keyframes that come before it.
        /// </summary>
        [JsonIgnore]
        public TimeSpan StartTime
        {
            get => m_startTime;
            set
            {
                if (m_startTime != value)
                {
                    m_startTime = value;
                    OnPropertyChanged(Prop_StartTime);
                }
            }
        }

        /// <summary>
        /// EndTime is derived from StartTime and the stored duration, so it moves whenever either
        /// one changes.
        /// </summary>
        [JsonIgnore]
        public TimeSpan EndTime => m_startTime + TimeSpanDuration;

        [JsonIgnore]
        public TimeSpan TimeSpanDuration => TimeSpan.FromSeconds(m_durationSeconds);
        /// <summary>
        /// Duration has no setter, so only DurationSeconds accepts a new value and the clamp always
        /// applies.
        /// </summary>
        public double Duration => m_durationSeconds; // used for simplified JSON serialisation; the actual duration as seconds

        private InterpolationMode m_cameraMode = InterpolationMode.Linear;
        public InterpolationMode CameraMode
        {
            get => m_cameraMode;
            set
            {
                if (m_cameraMode != value)
                {
                    m_cameraMode = value;
                    OnPropertyChanged(Prop_CameraMode);
                }
            }
        }

        private InterpolationMode m_frameMode = InterpolationMode.Linear;
        public InterpolationMode FrameMode
        {
            get => m_frameMode;
            set
            {
                if (m_frameMode != value)
                {
                    m_frameMode = value;
                    OnPropertyChanged(Prop_FrameMode);
                }
            }
        }

        private InterpolationMode m_opacityMode = InterpolationMode.Linear;
        public InterpolationMode OpacityMode
        {
            get => m_opacityMode;
            set
            {
                if (m_opacityMode != value)
                {
                    m_opacityMode = value;
                    OnPropertyChanged(Prop_OpacityMode);
                }
            }
        }

        private InterpolationMode m_slicesMode = InterpolationMode.Linear;
        public InterpolationMode SlicesMode
        {
            get => m_slicesMode;
            set
            {
                if (m_slicesMode != value)
                {
                    m_slicesMode = value;
                    OnPropertyChanged(Prop_SlicesMode);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Applies the saved view to the given viewer model and returns what changed. Pass
        /// fireChanged as false when the caller batches or raises the changes itself.
        /// </summary>
        public EveModelChanges ApplyTo(EveViewerModel model, bool fireChanged = true)
        {
            // The bookmark carries the saved view, so this throws if Bookmark was never set.
            EveModelChanges changes = Bookmark.ApplyTo(model);

            // We want this so that the Slide holding the relevant view controls gets the memo that they need to update
            // Of course, we _only_ inform the data listeners that OUR model has been changed, not all of the eveviewer models, which would freeze the UI
            if (fireChanged)
            {
                // Passing no rectangle reports the changes without limiting them to a region of
                // the view.
                model.InternalModel.RaiseModelChanges(changes, default(RectangleF?));
            }

            return changes;
        }

        /// <summary>
        /// Overload for a bare model, where the channel mappings are passed through to the
        /// bookmark. Raising is left to the caller through raiseChanges.
        /// </summary>
        public EveModelChanges ApplyTo(EveModel model, ChannelMapping[] channelMappings, bool raiseChanges)
        {
            EveModelChanges changes = Bookmark.ApplyTo(model, channelMappings);

            if (raiseChanges)
            {
                model.RaiseModelChanges(changes, default(RectangleF?));
            }

            return changes;
        }

        /// <summary>
        /// Helper method to raise PropertyChanged event.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new(propertyName));
        }

        internal void RefreshThumbnail(EveViewerModel eveViewModel)
        {
            // The preview is always regenerated at the storyboard's shared thumbnail size, so
            // every keyframe's preview matches.
            Bookmark.RefreshThumbnail(eveViewModel, Storyboard.ThumbSize);
            // Raised by hand because the thumbnail lives on the bookmark, not in a property of
            // this class.
            OnPropertyChanged(Prop_Thumbnail);
        }
    }
}

using System;
using System.Windows.Media;
using Zenlelio.Micro.Imaging.Resources;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Metadata for the FocusAction Event.
    /// </summary>
    public class FocusActionEventMetadata : EventMetadataBase
    {
        #region Fields

        /// <summary>
        /// Name of the event in English, symbolic. For the localized version,
        /// use <see cref="EventMetadataBase.LocalizedEventName" />.
        /// This event has the localized name "FocusActions"
        /// </summary>
        public const string InvariantEventName = "FocusAction";

        /// <summary>
        /// Name of the timeline track to display the event with.
        /// </summary>
        public const string TimelineTrackName = @"FocusActions Track";

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the event. For the localized event name, use
        /// <see cref="EventMetadataBase.LocalizedEventName" />.
        /// </summary>
        public override string EventName
        {
            get
            {
                return InvariantEventName;
            }
        }

        /// <inheritdoc />
        public override string TrackName
        {
            get
            {
                return TimelineTrackName;
            }
        }

        /// <summary>
        /// Gets or sets the FocusAction.
        /// </summary>
        public FocusActionType Action
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the result this FocusAction has.
        /// </summary>
        public FocusActionResult Result
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the result the primary action has.
        /// </summary>
        public FocusActionResult? PrimaryActionResult
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the position where the focus point was before applying this focus action.
        /// </summary>
        public double? StartPosition
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the new position of the focus point after applying this focus action.
        /// This position is absolute, not relative to the start point.
        /// </summary>
        public double? ResultPosition
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the deviation of the focus result in µm.
        /// Negative: the ResultPosition is below the planned focus point. Positive: the ResultPosition is above the planned focus point.
        /// </summary>
        public double? Deviation
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the quality of this focus action.
        /// </summary>
        public double? Quality
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the quality of the primary action.
        /// </summary>
        public double? PrimaryActionQuality
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets an optional (dynamically generated) hint, if the Result is "not success".
        /// </summary>
        public string Hint
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the x coordinate.
        /// </summary>
        public double? X
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the y coordinate.
        /// </summary>
        public double? Y
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the id of the region, where this action was performed (if any).
        /// </summary>
        public long? RegionId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the region, where this action was performed (if any)..
        /// </summary>
        public string RegionName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets X and Y positions as a string.
        /// </summary>
        public string XYPosition
        {
            get
            {
                if (X.HasValue && Y.HasValue)
                {
                    // The value appears only when both X and Y are set, so a half-known position
                    // shows nothing rather than a lone coordinate. The invariant culture keeps the
                    // decimal point fixed, e.g. X 12.5 and Y 3 give "12.5, 3 µm".
                    return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}, {1} µm", X, Y);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the short information.
        /// </summary>
        /// <remarks>
        /// Format is "[action]: [result] [resultPosition]".
        /// </remarks>
        /// <example>
        /// "SoftwareAutofocusRun: 1.234 µm"
        /// </example>
        public string ShortInformation
        {
            get
            {

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append(this.Action.ToString());
                sb.Append(": ");
                // Only a Failure result is written out; Success, SuccessWithLowQuality and Unknown
                // leave the label as the action name alone.
                if (this.Result == FocusActionResult.Failure)
                {
                    sb.Append(' ');
                    sb.Append(this.Result.ToString());
                }
                if (this.ResultPosition.HasValue)
                {
                    sb.Append(' ');
                    // This appends through the current culture with no rounding, unlike the saved
                    // XML, which keeps three decimals.
                    sb.Append(this.ResultPosition);
                    sb.Append(" µm");
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Gets the contents for the TrackEvent.DisplayName.
        /// </summary>
        public override string EventDisplayName
        {
            get
            {
                // This uses the current culture, so the label can differ from XYPosition, which is
                // always formatted with the invariant culture.
                return string.Format("{0}: {1}", this.LocalizedEventName, this.ShortInformation);
            }
        }

        /// <inheritdoc />
        public override Color DisplayColor
        {
            get { return Colors.Gold; }
        }

        /// <summary>
        /// Gets an extended informative string, containing all properties.
        /// </summary>
        /// <value>
        /// The information string.
        /// </value>
        public string DetailedInformation
        {
            get
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append(Action.ToString());
                sb.AppendLine();
                sb.Append("Result: ");
                sb.Append(Result.ToString());
                // A primary result equal to Success is left out as noise, so only a missing or a
                // different primary result changes the text.
                if (PrimaryActionResult.HasValue && PrimaryActionResult.Value != FocusActionEventMetadata.FocusActionResult.Success)
                {
                    sb.Append(", Primary Action Result: ");
                    sb.Append(PrimaryActionResult.ToString());
                }
                if (ResultPosition.HasValue)
                {
                    sb.Append(", Position: ");
                    sb.Append(ResultPosition);
                    sb.Append(" µm");
                }
                if (Quality.HasValue)
                {
                    sb.Append(", Quality: ");
                    sb.Append(Quality);
                }
                if (Deviation.HasValue)
                {
                    sb.Append(", Deviation: ");
                    sb.Append(Deviation);
                    sb.Append(" µm");
                }
                if (StartPosition.HasValue)
                {
                    sb.Append(", Start: ");
                    sb.Append(StartPosition);
                    sb.Append(" µm");
                }
                // The coordinates are shown only as a pair, the same rule XYPosition follows.
                if (X.HasValue && Y.HasValue)
                {
                    sb.Append(", X: ");
                    sb.Append(X);
                    sb.Append(" µm, Y: ");
                    sb.Append(Y);
                    sb.Append(" µm");
                }
                if (!string.IsNullOrEmpty(RegionName))
                {
                    sb.Append(", Region: ");
                    sb.Append(RegionName);
                }
                // The hint goes on its own line after all other fields, so it must stay the last
                // part that is appended.
                if (!string.IsNullOrEmpty(Hint))
                {
                    sb.AppendLine();
                    sb.Append("Hint: ");
                    sb.Append(Hint);
                }

                return sb.ToString();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a clone of this object.
        /// </summary>
        /// <returns>
        /// Returns a clone of this object.
        /// </returns>
        public FocusActionEventMetadata Clone()
        {
            FocusActionEventMetadata notes = new FocusActionEventMetadata();
            // Every field is copied through AddClonedItems, so a new property has to be added
            // there or clones will lose it.
            this.AddClonedItems(notes);

            return notes;
        }

        /// <inheritdoc />
        protected override string GetLocalizedDescription(DateTime time, double duration, DateTime baseTime)
        {
            return this.DetailedInformation;
        }

        /// <inheritdoc />
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            FocusActionEventMetadata data = store as FocusActionEventMetadata;
            if (data != null)
            {
                // Every field here is a value type or a string, so plain assignment gives the copy
                // no shared mutable state.
                data.Action = this.Action;
                data.Result = this.Result;
                data.PrimaryActionResult = this.PrimaryActionResult;
                data.StartPosition = this.StartPosition;
                data.ResultPosition = this.ResultPosition;
                data.Deviation = this.Deviation;
                data.Quality = this.Quality;
                data.PrimaryActionQuality = this.PrimaryActionQuality;
                data.Hint = this.Hint;
                data.X = this.X;
                data.Y = this.Y;
                data.RegionId = this.RegionId;
                data.RegionName = this.RegionName;
            }
        }

        /// <inheritdoc />
        protected override bool LoadSingleElement(IXStorage st1)
        {
            // Elements that the base class knows are handled first, so a name it claims is never
            // read as one of the fields below.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool isLoaded = true;

            switch (st1.Name)
            {
                case "Action":
                    // An unreadable value falls back to Unspecified, and Result falls back to
                    // Unknown, both of which are value 0 in their enums.
                    this.Action = st1.GetConvertedValue(FocusActionType.Unspecified);
                    break;

                case "Result":
                    this.Result = st1.GetConvertedValue(FocusActionResult.Unknown);
                    break;

                case "PrimaryActionResult":
                    // Once this element is present, the nullable property is always set, falling
                    // back to Unknown and never to null.
                    this.PrimaryActionResult = st1.GetConvertedValue(FocusActionResult.Unknown);
                    break;

                case "StartPosition":
                    // Once the element is present, the property always gets a value, 0.0 at worst
                    // and never null. Only a missing element leaves it null, which matches the
                    // save side that writes nothing for a null value.
                    this.StartPosition = (double?)st1.GetValue(0.0);
                    break;

                case "ResultPosition":
                    this.ResultPosition = (double?)st1.GetValue(0.0);
                    break;

                case "Deviation":
                    this.Deviation = (double?)st1.GetValue(0.0);
                    break;

                case "Quality":
                    this.Quality = (double?)st1.GetValue(0.0);
                    break;

                case "PrimaryActionQuality":
                    this.PrimaryActionQuality = (double?)st1.GetValue(0.0);
                    break;

                case "Hint":
                    this.Hint = st1.Value;
                    break;

                case "X":
                    this.X = (double?)st1.GetValue(0.0);
                    break;

                case "Y":
                    this.Y = (double?)st1.GetValue(0.0);
                    break;

                case "RegionId":
                    this.RegionId = (long?)st1.GetValue(0L);
                    break;

                case "RegionName":
                    this.RegionName = st1.Value;
                    break;

                // Returning false tells the caller that the element was not consumed here.
                default:
                    isLoaded = false;
                    break;
            }

            return isLoaded;
        }

        /// <inheritdoc />
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // Action and Result are always written, while the nullable fields below are written
            // only when they hold a value, so a reload gives them back as null.
            st.SetConvertedElementValue("Action", this.Action);
            st.SetConvertedElementValue("Result", this.Result);
            if (this.PrimaryActionResult != null)
            {
                st.SetConvertedElementValue("PrimaryActionResult", (FocusActionResult)this.PrimaryActionResult);
            }
            if (this.StartPosition.HasValue)
            {
                // Positions are written with three decimals, so 1.23456 µm is reloaded as 1.235
                // and a save and load round trip loses precision.
                st.SetFormattedElementValue("StartPosition", (double)this.StartPosition, 3);
            }
            if (this.ResultPosition.HasValue)
            {
                st.SetFormattedElementValue("ResultPosition", (double)this.ResultPosition, 3);
            }
            if (this.Deviation.HasValue)
            {
                st.SetFormattedElementValue("Deviation", (double)this.Deviation, 3);
            }
            if (this.Quality.HasValue)
            {
                st.SetFormattedElementValue("Quality", (double)this.Quality, 3);
            }
            if (this.PrimaryActionQuality.HasValue)
            {
                st.SetFormattedElementValue("PrimaryActionQuality", (double)this.PrimaryActionQuality, 3);
            }
            // An empty hint is not written, so after a reload it comes back as null instead of an
            // empty string.
            if (!String.IsNullOrEmpty(this.Hint))
            {
                st.SetElementValue("Hint", this.Hint);
            }
            if (this.X.HasValue)
            {
                st.SetFormattedElementValue("X", (double)this.X, 3);
            }
            if (this.Y.HasValue)
            {
                st.SetFormattedElementValue("Y", (double)this.Y, 3);
            }
            if (this.RegionId.HasValue)
            {
                st.SetElementValue("RegionId", this.RegionId);
            }
            if (!String.IsNullOrEmpty(this.RegionName))
            {
                st.SetElementValue("RegionName", this.RegionName);
            }
        }

        /// <inheritdoc />
        protected override string[] GetSchemaPath()
        {
            // This element name is part of the stored format, so renaming it breaks old files.
            return new[]
                {
                    "FocusActionEvent"
                };
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Defines the FocusAction type.
        /// </summary>
        public enum FocusActionType
        {
            /// <summary>
            /// Unspecified FocusAction type.
            /// </summary>
            Unspecified = 0,
            /// <summary>
            /// Software autofocus run.
            /// </summary>
            SoftwareAutofocusRun = 1,
            /// <summary>
            /// Hardware autofocus run.
            /// </summary>
            HardwareAutofocusRun = 2,
            /// <summary>
            /// Hardware supported by software autofocus run.
            /// </summary>
            HardwareSupportedBySoftwareAutofocusRun = 3,
            /// <summary>
            /// Definite Focus: Initializzation.
            /// </summary>
            DefiniteFocusInitialize = 4,
            /// <summary>
            /// Definite Focus: Stabilization.
            /// </summary>
            DefiniteFocusStabilize = 5,
            /// <summary>
            /// Definite Focus: Stabilization Periodically.
            /// </summary>
            DefiniteFocusStabilizePeriodically = 6,
            /// <summary>
            /// Definite Focus: Find Surface.
            /// </summary>
            DefiniteFocusFindSurface = 7,
            /// <summary>
            /// Definite Focus: Find Focus.
            /// </summary>
            DefiniteFocusFindFocus = 8,
            /// <summary>
            /// Definite Focus: Determine Focus Position Offset.
            /// </summary>
            DefiniteFocusDetermineFocusPositionOffset = 9
        }

        /// <summary>
        /// Defines the results a FocusAction might have.
        /// </summary>
        public enum FocusActionResult
        {
            /// <summary>
            /// Undefined result.
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Focus OK.
            /// </summary>
            Success = 1,
            /// <summary>
            /// Focus OK, but with quality below the minimum quality.
            /// </summary>
            SuccessWithLowQuality = 2,
            /// <summary>
            /// Focusing failed.
            /// </summary>
            Failure = 3
        }

        #endregion
    }
}

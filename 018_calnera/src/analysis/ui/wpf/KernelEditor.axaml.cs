/*
 * Holds the editable state behind kernel-size and multi-option fields. Kernel values are stored in
 * micrometres and shown either as a length in an automatically chosen unit (SelectedUnit 0) or as
 * whole pixels, checked against optional pixel bounds. Each kernel setter stores the value,
 * re-picks the unit, validates and then raises notifications for the value and its derived
 * strings, so error messages already use the new unit. KernelPropertyModel edits one size and
 * KernelRangePropertyModel a lower/upper pair, both through the base's bounds and pixel
 * conversion. MultipleOptionsPropertyModel<T> keeps an observable selection and recomputes
 * removability, addability, the offered-plus-orphaned list and a single validation error whenever
 * it changes.
 */
using calnera.analysis.ui.wpf.collections;
using calnera.analysis.utils;
using calnera.units;
using calnera.units.text;
using UnitConverter = calnera.units.text.UnitConverter;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System;
using System.Windows.Input;
using Vision.Wpf.Controls;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Shared base for kernel editors: subclasses supply their own largest pixel value (for unit
    /// choice) and their own validation, and the base calls both from every setter that can change
    /// the result.
    /// </summary>
    public abstract class KernelPropertyModelBase : PropertyModelBase
    {
        public const double MaxAccessibleRangePercentage = 0.95;

        private double m_pixelSize = 1.0d;
        /// <summary>
        /// Applied by ToPixels only when the micrometre value is not an exact whole-pixel multiple;
        /// with the default Ceiling, any fractional pixel count rounds up to the next whole pixel.
        /// </summary>
        private Func<double, double> m_rounding = Math.Ceiling;
        /// <summary>
        /// Fraction of the Minimum-to-Maximum span added to the minimum to give
        /// AccessibleMaximumKernelSize; setting it raises no change notification, so dependent
        /// bindings refresh only when another setter fires.
        /// </summary>
        public double AccessibleRangePercentage { get; set; } = 0.50d;
        private int? m_minimumKernelSize = null;
        private int? m_maximumKernelSize = null;
        private double m_unitFactor = 1.0d;
        private string m_unit = string.Empty;
        private int m_selectedUnit = 0;

        /// <summary>The unit selection that shows kernel sizes as pixel counts (selection 0 shows lengths).</summary>
        public const int PixelUnit = 1;

        protected KernelPropertyModelBase()
            : base()
        { }

        protected abstract double GetMaximumKernelSizeValue();
        protected abstract void ValidateValue();

        /// <summary>
        /// Changing the pixel size changes every pixel count derived from the stored micrometre
        /// values, so the unit is re-picked and validation rerun before notifying.
        /// </summary>
        public virtual double PixelSize
        {
            get { return m_pixelSize; }
            set
            {
                if (value == m_pixelSize)
                    return;

                m_pixelSize = value;
                SelectBestUnit();
                ValidateValue();
                OnPropertyChanged(nameof(PixelSize));
                OnPropertyChanged(nameof(AccessibleMaximumKernelSizeInMicroMeters));
                OnPixelSizeBasedPropertiesChanged();
            }
        }

        /// <summary>
        /// Micrometres to pixels with Rounding; a length stored from a whole pixel count reads back
        /// as that count, even when the division lands just above or below it.
        /// </summary>
        protected int ToPixels(double microMeters)
        {
            // With the exactness check, PixelSize 0.1 and a stored 3 * 0.1 read back as 3, whereas
            // Ceiling alone could give 4 if the quotient lands just above 3; values between pixels
            // still go through Rounding.
            double pixels = microMeters / PixelSize;
            double nearest = Math.Round(pixels);
            return (int)(nearest * PixelSize == microMeters ? nearest : Rounding(pixels));
        }

        public Func<double, double> Rounding
        {
            get { return m_rounding; }
            set
            {
                if (value == m_rounding)
                    return;

                m_rounding = value;
                ValidateValue();
                OnPropertyChanged(nameof(Rounding));
                OnPixelSizeBasedPropertiesChanged();
            }
        }

        /// <summary>
        /// Bounds are in pixels; null means that side is unbounded. Both bounds feed HasFullRange
        /// and the accessible maximum, so all those notifications are raised here too.
        /// </summary>
        public int? MinimumKernelSize
        {
            get { return m_minimumKernelSize; }
            set
            {
                if (value == m_minimumKernelSize)
                    return;

                m_minimumKernelSize = value;
                SelectBestUnit();
                ValidateValue();
                OnPropertyChanged(nameof(MinimumKernelSize));
                OnPropertyChanged(nameof(HasFullRange));
                OnPropertyChanged(nameof(AccessibleMaximumKernelSize));
                OnPropertyChanged(nameof(AccessibleMaximumKernelSizeInMicroMeters));
                OnPropertyChanged(nameof(AccessibleMaximumAsString));
                OnPixelSizeBasedPropertiesChanged();
            }
        }

        public int? MaximumKernelSize
        {
            get { return m_maximumKernelSize; }
            set
            {
                if (value == m_maximumKernelSize)
                    return;

                m_maximumKernelSize = value;
                SelectBestUnit();
                ValidateValue();
                OnPropertyChanged(nameof(MaximumKernelSize));
                OnPropertyChanged(nameof(HasFullRange));
                OnPropertyChanged(nameof(AccessibleMaximumKernelSize));
                OnPropertyChanged(nameof(AccessibleMaximumKernelSizeInMicroMeters));
                OnPropertyChanged(nameof(AccessibleMaximumAsString));
                OnPixelSizeBasedPropertiesChanged();
            }
        }

        public bool HasFullRange
        {
            get { return MinimumKernelSize.HasValue && MaximumKernelSize.HasValue; }
        }

        public int? AccessibleMaximumKernelSize
        {
            // Example: Minimum 3, Maximum 21, percentage 0.5 gives 3 + Ceiling(9) = 12; Maximum 22
            // gives 3 + Ceiling(9.5) = 13. It is null unless both bounds are set.
            get { return HasFullRange ? (int)(MinimumKernelSize.Value) + (int)Math.Ceiling(AccessibleRangePercentage * (MaximumKernelSize.Value - MinimumKernelSize.Value)) : default(int?); }
        }

        public double AccessibleMaximumKernelSizeInMicroMeters
        {
            // Reads 0 when either bound is missing, because GetValueOrDefault turns the null
            // accessible maximum into 0.
            get { return AccessibleMaximumKernelSize.GetValueOrDefault() * PixelSize; }
        }

        public double UnitFactor
        {
            get { return m_unitFactor; }
        }

        public string Unit
        {
            get { return m_unit; }
        }

        /// <summary>
        /// Selection 0 shows lengths in Unit, PixelUnit shows pixel counts; only the formatting and
        /// parsing of strings depend on it, so the unit itself is not re-picked here.
        /// </summary>
        public int SelectedUnit
        {
            get { return m_selectedUnit; }
            set
            {
                if (value == m_selectedUnit)
                    return;

                m_selectedUnit = value;
                ValidateValue();
                OnPropertyChanged(nameof(SelectedUnit));
                OnPropertyChanged(nameof(Description));
                OnPixelSizeBasedPropertiesChanged();
            }
        }

        /// <summary>
        /// Runs before ValidateValue in each setter because the error messages embed Unit, and
        /// UnitFactor converts micrometres to that unit.
        /// </summary>
        protected void SelectBestUnit()
        {
            UnitItem unitItem = GetBestUnitItemForRange();

            // Multiplying micrometres by this factor converts to metres (1e-6) and divides by the
            // unit's Factor; a Factor of 1e-3 gives UnitFactor 1e-3, so 2500 micrometres shows as
            // 2.5.
            m_unitFactor = 1e-6 / unitItem.Factor;
            m_unit = unitItem.Symbol;

            OnPropertyChanged(nameof(UnitFactor));
            OnPropertyChanged(nameof(Unit));
        }

        public UnitItem GetBestUnitItem(double valueInMicroMeters)
        {
            // findBestUnitItem receives metres, hence the 1e-6 scaling of the micrometre input.
            return UnitConverter.findBestUnitItem(valueInMicroMeters * 1e-6, KnownMeasureInfos.Length);
        }

        public UnitItem GetBestUnitItemForRange()
        {
            // Takes the largest magnitude, in pixels, among the subclass's current value, the
            // minimum bound and the accessible maximum (not the full maximum), then converts it to
            // micrometres via PixelSize, so all shown numbers share one unit. Example: value 40,
            // minimum 3, accessible maximum 12 with PixelSize 2 picks the unit for 80 micrometres.
            double value = Math.Max(GetMaximumKernelSizeValue(), Math.Max(Math.Abs(MinimumKernelSize.GetValueOrDefault()), Math.Abs(AccessibleMaximumKernelSize.GetValueOrDefault())));

            return GetBestUnitItem(value * PixelSize);
        }

        /// <summary>
        /// Every string built from pixel size, unit or bounds is re-notified together; subclasses
        /// extend this with their own value properties.
        /// </summary>
        protected virtual void OnPixelSizeBasedPropertiesChanged()
        {
            OnPropertyChanged(nameof(ValueAsString));
            OnPropertyChanged(nameof(MinimumAsString));
            OnPropertyChanged(nameof(MaximumAsString));
            OnPropertyChanged(nameof(AccessibleMaximumAsString));
        }

        public string MinimumAsString
        {
            get
            {
                int minKernelSize = MinimumKernelSize.GetValueOrDefault();

                // G3 keeps three significant digits, so the shown bound is approximate, which is
                // why the validation messages prefix it with "~".
                if (m_selectedUnit == 0)
                    return string.Format(CultureInfo.InvariantCulture, "{0:G3}", UnitFactor * PixelSize * minKernelSize);

                return minKernelSize.ToString();
            }
        }

        public string MaximumAsString
        {
            get
            {
                int maxKernelSize = MaximumKernelSize.GetValueOrDefault();

                if (m_selectedUnit == 0)
                    return string.Format(CultureInfo.InvariantCulture, "{0:G3}", UnitFactor * PixelSize * maxKernelSize);

                return maxKernelSize.ToString();
            }
        }

        public string AccessibleMaximumAsString
        {
            get
            {
                int accessibleMaxKernelSize = AccessibleMaximumKernelSize.GetValueOrDefault();

                if (m_selectedUnit == 0)
                    return string.Format(CultureInfo.InvariantCulture, "{0:G3}", UnitFactor * PixelSize * accessibleMaxKernelSize);

                return accessibleMaxKernelSize.ToString();
            }
        }
    }

    /// <summary>
    /// Single kernel size; pixel and string views are derived from the micrometre field.
    /// </summary>
    public class KernelPropertyModel : KernelPropertyModelBase
    {
        private double m_kernelSizeInMicroMeters = 0.0d;
        private SelectionRange m_selectionRange;

        /// <summary>
        /// Setting this re-picks the unit from the new size and revalidates before raising
        /// notifications.
        /// </summary>
        public double KernelSizeInMicroMeters
        {
            get { return m_kernelSizeInMicroMeters; }
            set
            {
                if (value == m_kernelSizeInMicroMeters)
                    return;

                m_kernelSizeInMicroMeters = value;
                SelectBestUnit();
                ValidateValue();
                OnPropertyChanged(nameof(KernelSizeInMicroMeters));
                OnPixelSizeBasedPropertiesChanged();
            }
        }

        /// <summary>
        /// The pixel view is not stored: reading converts through ToPixels and writing multiplies
        /// by the current PixelSize, so a later PixelSize change alters the pixel count rather than
        /// the length.
        /// </summary>
        public int KernelSize
        {
            get { return ToPixels(KernelSizeInMicroMeters); }
            set { KernelSizeInMicroMeters = value * PixelSize; }
        }

        public SelectionRange SelectionRange
        {
            get { return m_selectionRange; }
            set
            {
                // No validation or unit selection depends on the selection range; it only raises
                // its own notification.
                if (value == SelectionRange)
                    return;

                m_selectionRange = value;
                OnPropertyChanged(nameof(SelectionRange));
            }
        }

        protected override double GetMaximumKernelSizeValue()
        {
            return Math.Abs(KernelSize);
        }

        protected override void OnPixelSizeBasedPropertiesChanged()
        {
            base.OnPixelSizeBasedPropertiesChanged();

            OnPropertyChanged(nameof(KernelSize));
        }

        /// <summary>
        /// Only one error is kept for KernelSize: the minimum is checked first, so a value below
        /// the minimum never reports the maximum too; within bounds the error is cleared.
        /// </summary>
        protected override void ValidateValue()
        {
            int kernelSize = KernelSize;

            if (MinimumKernelSize.HasValue && kernelSize < MinimumKernelSize.Value)
            {
                // Pixel mode names "pixels" because MinimumAsString is then the raw pixel count.
                string unit = SelectedUnit == 0 ? Unit : "pixels";

                SetError(nameof(KernelSize), $"Value must be greater than ~{MinimumAsString} {unit}.");
            }
            else if (MaximumKernelSize.HasValue && kernelSize > MaximumKernelSize.Value)
            {
                string unit = SelectedUnit == 0 ? Unit : "pixels";
                string errorMessage = $"Value must be smaller than ~{MaximumAsString} {unit}.";

                SetError(nameof(KernelSize), errorMessage);
            }
            else
                ClearErrors(nameof(KernelSize));
        }

        public override string ValueAsString
        {
            get
            {
                if (SelectedUnit == 0)
                    return string.Format(CultureInfo.InvariantCulture, "{0:G3}", UnitFactor * KernelSizeInMicroMeters);

                return string.Format(CultureInfo.InvariantCulture, "{0:G3}", KernelSize);
            }
            set
            {
                double doubleValue;

                // Unparsable text is ignored without setting an error, leaving the previous value
                // and message.
                if (!DoublePropertyModelBase.TryParse(value, out doubleValue))
                    return;

                // Example: with UnitFactor 1e-3, typing 2.5 stores 2500 micrometres; in pixel mode
                // 2.5 rounds to 2 (banker's rounding) and is multiplied by PixelSize.
                if (SelectedUnit == 0)
                    KernelSizeInMicroMeters = doubleValue / UnitFactor;
                else
                    KernelSize = (int)Math.Round(doubleValue);
            }
        }
    }

    /// <summary>
    /// Kernel range editor: lower and upper sizes are stored separately in micrometres and
    /// validated as a pair.
    /// </summary>
    public class KernelRangePropertyModel : KernelPropertyModelBase
    {
        private double m_lowerKernelSizeInMicroMeters = 0.0d;
        private double m_upperKernelSizeInMicroMeters = 0.0d;

        public double LowerKernelSizeInMicroMeters
        {
            get { return m_lowerKernelSizeInMicroMeters; }
            set
            {
                if (value == m_lowerKernelSizeInMicroMeters)
                    return;

                // ValidateValue checks both ends, so after setting lower then upper the second
                // call re-checks the pair and replaces any ordering error left by the first.
                m_lowerKernelSizeInMicroMeters = value;
                SelectBestUnit();
                ValidateValue();
                OnPropertyChanged(nameof(LowerKernelSizeInMicroMeters));
                OnPixelSizeBasedPropertiesChanged();
            }
        }

        public int LowerKernelSize
        {
            get { return ToPixels(LowerKernelSizeInMicroMeters); }
            set { LowerKernelSizeInMicroMeters = value * PixelSize; }
        }

        public double UpperKernelSizeInMicroMeters
        {
            get { return m_upperKernelSizeInMicroMeters; }
            set
            {
                if (value == m_upperKernelSizeInMicroMeters)
                    return;

                m_upperKernelSizeInMicroMeters = value;
                SelectBestUnit();
                ValidateValue();
                OnPropertyChanged(nameof(UpperKernelSizeInMicroMeters));
                OnPixelSizeBasedPropertiesChanged();
            }
        }

        public int UpperKernelSize
        {
            get { return ToPixels(UpperKernelSizeInMicroMeters); }
            set { UpperKernelSizeInMicroMeters = value * PixelSize; }
        }

        protected override double GetMaximumKernelSizeValue()
        {
            // The larger of the two pixel magnitudes, so the unit suits whichever end is bigger.
            return Math.Max(Math.Abs(LowerKernelSize), Math.Abs(UpperKernelSize));
        }

        protected override void OnPixelSizeBasedPropertiesChanged()
        {
            base.OnPixelSizeBasedPropertiesChanged();

            OnPropertyChanged(nameof(LowerKernelSize));
            OnPropertyChanged(nameof(LowerValueAsString));
            OnPropertyChanged(nameof(UpperKernelSize));
            OnPropertyChanged(nameof(UpperValueAsString));
        }

        /// <summary>
        /// Lower is checked only against the minimum and upper only against the maximum; the
        /// ordering error is attached to the lower field and only when it has no bound error
        /// already. Each field's error is set or cleared independently.
        /// </summary>
        protected override void ValidateValue()
        {
            string lowerKernelSizeErrorMessage = string.Empty;
            string upperKernelSizeErrorMessage = string.Empty;

            if (MinimumKernelSize.HasValue && LowerKernelSize < MinimumKernelSize.Value)
            {
                string unit = SelectedUnit == 0 ? Unit : "pixels";

                lowerKernelSizeErrorMessage = $"Lower value must be greater than ~{MinimumAsString} {unit}.";
            }

            if (MaximumKernelSize.HasValue && UpperKernelSize > MaximumKernelSize.Value)
            {
                string unit = SelectedUnit == 0 ? Unit : "pixels";

                upperKernelSizeErrorMessage = $"Upper value must be smaller than ~{MaximumAsString} {unit}.";
            }

            // Compared in whole pixels, so two lengths rounding to the same pixel count pass even
            // if the lower length is slightly larger.
            if (string.IsNullOrEmpty(lowerKernelSizeErrorMessage) && UpperKernelSize < LowerKernelSize)
                lowerKernelSizeErrorMessage = $"Lower value must be smaller than or equal to upper value.";

            if (string.IsNullOrEmpty(lowerKernelSizeErrorMessage))
                ClearErrors(nameof(LowerKernelSize));
            else
                SetError(nameof(LowerKernelSize), lowerKernelSizeErrorMessage);

            if (string.IsNullOrEmpty(upperKernelSizeErrorMessage))
                ClearErrors(nameof(UpperKernelSize));
            else
                SetError(nameof(UpperKernelSize), upperKernelSizeErrorMessage);
        }

        public string LowerValueAsString
        {
            get
            {
                if (SelectedUnit == 0)
                    return string.Format(CultureInfo.InvariantCulture, "{0:G3}", UnitFactor * LowerKernelSizeInMicroMeters);

                return string.Format(CultureInfo.InvariantCulture, "{0:G3}", LowerKernelSize);
            }
            set
            {
                if (SelectedUnit == 0)
                {
                    double doubleValue;

                    if (!DoublePropertyModelBase.TryParse(value, out doubleValue))
                        return;

                    LowerKernelSizeInMicroMeters = doubleValue / UnitFactor;
                }
                else
                {
                    double doubleValue;

                    if (!DoublePropertyModelBase.TryParse(value, out doubleValue))
                        return;

                    LowerKernelSize = (int)Math.Round(doubleValue);
                }
            }
        }

        public string UpperValueAsString
        {
            get
            {
                if (SelectedUnit == 0)
                    return string.Format(CultureInfo.InvariantCulture, "{0:G3}", UnitFactor * UpperKernelSizeInMicroMeters);

                return string.Format(CultureInfo.InvariantCulture, "{0:G3}", UpperKernelSize);
            }
            set
            {
                if (SelectedUnit == 0)
                {
                    double doubleValue;

                    if (!DoublePropertyModelBase.TryParse(value, out doubleValue))
                        return;

                    UpperKernelSizeInMicroMeters = doubleValue / UnitFactor;
                }
                else
                {
                    double doubleValue;

                    if (!DoublePropertyModelBase.TryParse(value, out doubleValue))
                        return;

                    UpperKernelSize = (int)Math.Round(doubleValue);
                }
            }
        }

        /// <summary>
        /// The getter joins both ends with " - " in the current display mode.
        /// </summary>
        public override string ValueAsString
        {
            get { return LowerValueAsString + " - " + UpperValueAsString; }
            set
            {
                double doubleValueLower;
                double doubleValueUpper;

                // Unparsable text leaves both ends unchanged.
                if (!DoublePropertyModelBase.TryParseRange(value, out doubleValueLower, out doubleValueUpper))
                    return;

                if (SelectedUnit == 0)
                {
                    LowerKernelSizeInMicroMeters = doubleValueLower / UnitFactor;
                    UpperKernelSizeInMicroMeters = doubleValueUpper / UnitFactor;
                }
                else
                {
                    // Floor on the lower end and Ceiling on the upper end widen the range to cover
                    // the typed values: "2.4 - 5.2" in pixel mode stores 2 and 6.
                    LowerKernelSize = (int)Math.Floor(doubleValueLower);
                    UpperKernelSize = (int)Math.Ceiling(doubleValueUpper);
                }
            }
        }
    }

    /// <summary>
    /// Non-generic view of the option model, letting callers add and remove options without knowing
    /// the item type.
    /// </summary>
    public abstract class MultipleOptionsPropertyModel : PropertyModelBase
    {
        public abstract IEnumerable<OptionItem> AvailableOptions { get; }
        public abstract IEnumerable<OptionItem> SelectedOptions { get; }
        public abstract void AddSelectedOption(OptionItem item);
        public abstract void RemoveSelectedOption(IOptionItemModel item);
        public abstract int MaximumNumberOfOptions { get; set; }

        protected MultipleOptionsPropertyModel()
            : base()
        { }
    }

    /// <summary>
    /// Selection state for a list of options of type T, with add/remove commands and count,
    /// duplicate and availability validation.
    /// </summary>
    public class MultipleOptionsPropertyModel<T> : MultipleOptionsPropertyModel
    {
        private bool m_canAddOptions = true;
        private OptionItem<T>[] m_availableOptions = Array.Empty<OptionItem<T>>();
        /// <summary>
        /// Available options followed by selected items no longer offered, so selected entries can
        /// still be displayed.
        /// </summary>
        private OptionItem<T>[] m_availableAndMissingOptions = Array.Empty<OptionItem<T>>();
        private ObservablePropertyChangeCollection<OptionItemModel<T>> m_selectedOptions = null;
        private bool m_allowDuplicates = false;
        private bool m_groupOptions = false;
        private bool m_showLatestSummary = false;
        /// <summary>
        /// Re-entrancy guard: while set, both collection handlers return early, so per-item
        /// CanBeRemoved updates do not trigger recursive notifications.
        /// </summary>
        private bool m_updatingOptions = false;

        private string m_optionType = "option";
        private int m_minimumNumberOfOptions = 1;
        private int m_maximumNumberOfOptions = int.MaxValue;
        private int m_maximumNumberOfVisibleOptions = 10;

        public MultipleOptionsPropertyModel()
            : base()
        {
            // The commands must exist before SelectedTypedOptions is assigned, because that
            // assignment runs OnSelectedOptionsChanged, which reaches AddItemCommand.SetCanExecute
            // through CanAddOptions.
            AddItemCommand = RelayCommand.Create(new Action(AddItem_Execute), null);
            RemoveItemCommand = RelayCommand.Create<IOptionItemModel>(new Action<IOptionItemModel>(RemoveItem_Execute), null);
            SelectedTypedOptions = new ObservablePropertyChangeCollection<OptionItemModel<T>>();

            // With no options selected and the default minimum of 1, this starts the model with
            // the "At least 1" error.
            ValidateValue();
        }

        public IRelayCommand AddItemCommand { get; }
        public ICommand RemoveItemCommand { get; }

        public bool OptionsAvailable { get { return m_availableOptions.Length > 0; } }
        public bool CanAddOptions
        {
            get { return m_canAddOptions; }
            private set
            {
                SetProperty(ref m_canAddOptions, value, nameof(CanAddOptions));
                // Keeps the add command's enabled state in step with the property so bound buttons
                // disable themselves.
                AddItemCommand.SetCanExecute(value);
            }
        }

        private void UpdateCanAddOptions()
        {
            bool canAddOptions = true;

            // Example: with 3 available options, duplicates off and 3 selected, adding is disabled
            // even below the maximum count.
            if (m_selectedOptions.Count >= MaximumNumberOfOptions)
                canAddOptions = false;

            if (!AllowDuplicates && m_selectedOptions.Count >= m_availableOptions.Length)
                canAddOptions = false;

            CanAddOptions = canAddOptions;
        }

        public override IEnumerable<OptionItem> AvailableOptions
        {
            get { return m_availableOptions; }
        }

        public OptionItem<T>[] AvailableTypedOptions
        {
            get { return m_availableOptions; }
            set
            {
                if (value == null)
                    value = Array.Empty<OptionItem<T>>();

                // An equal sequence is ignored, avoiding revalidation and notifications when the
                // same options are reassigned.
                if (value.SequenceEqual(m_availableOptions))
                    return;

                m_availableOptions = value;
                UpdateCanAddOptions();
                ValidateValue();
                UpdateAvailableAndMissingOptions();
                OnPropertyChanged(nameof(AvailableTypedOptions));
                OnPropertyChanged(nameof(AvailableOptions));
                OnPropertyChanged(nameof(OptionsAvailable));
            }
        }

        public OptionItem<T>[] AvailableAndMissingOptions
        {
            get { return m_availableAndMissingOptions; }
            set
            {
                if (value == null)
                    value = Array.Empty<OptionItem<T>>();

                if (value.SequenceEqual(m_availableAndMissingOptions))
                    return;

                m_availableAndMissingOptions = value;
                OnPropertyChanged(nameof(AvailableAndMissingOptions));
            }
        }

        public override IEnumerable<OptionItem> SelectedOptions
        {
            get { return m_selectedOptions.Select(model => model.Item); }
        }

        public ObservablePropertyChangeCollection<OptionItemModel<T>> SelectedTypedOptions
        {
            get { return m_selectedOptions; }
            set
            {
                if (value == null)
                    value = new ObservablePropertyChangeCollection<OptionItemModel<T>>();

                // An equal-data collection keeps the current instance. Otherwise the old
                // collection is unhooked before being cleared, so the clear does not run this
                // model's handlers, and the caller's old collection ends up empty.
                if (m_selectedOptions != null)
                {
                    if (value.SequenceEqualsAccordingToData(m_selectedOptions))
                        return;

                    m_selectedOptions.CollectionChanged -= OnSelectedOptionsChanged;
                    m_selectedOptions.ItemPropertyChanged -= OnSelectedOptionsItemChanged;
                    m_selectedOptions.Clear();
                }

                m_selectedOptions = value;
                m_selectedOptions.CollectionChanged += OnSelectedOptionsChanged;
                m_selectedOptions.ItemPropertyChanged += OnSelectedOptionsItemChanged;

                UpdateAvailableAndMissingOptions();

                // When reached during handler updates, only notifications are raised; otherwise
                // the Reset path recomputes removability, addability and validation.
                if (!m_updatingOptions)
                    OnSelectedOptionsChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                else
                {
                    OnPropertyChanged(nameof(SelectedTypedOptions));
                    OnPropertyChanged(nameof(SelectedOptions));
                    OnPropertyChanged(nameof(ValueAsString));
                }
            }
        }

        public override void AddSelectedOption(OptionItem item)
        {
            // Items of other types, including null, are silently ignored; adding fires
            // CollectionChanged and so revalidates.
            if (item is OptionItem<T>)
            {
                OptionItemModel<T> itemModel = new OptionItemModel<T>()
                {
                    Item = item as OptionItem<T>
                };

                SelectedTypedOptions.Add(itemModel);
            }
        }

        public override void RemoveSelectedOption(IOptionItemModel item)
        {
            OptionItemModel<T> itemModel = item as OptionItemModel<T>;

            if (itemModel != null)
                SelectedTypedOptions.Remove(itemModel);
        }

        private void UpdateAvailableAndMissingOptions()
        {
            // Example: available [A, B] and selected [C, A] give [A, B, C]; order is available
            // first, then missing selections in selection order.
            List<OptionItem<T>> managedOptions = new List<OptionItem<T>>(AvailableTypedOptions);

            foreach (OptionItemModel<T> model in SelectedTypedOptions)
            {
                if (!managedOptions.Contains(model.Item))
                    managedOptions.Add(model.Item);
            }

            AvailableAndMissingOptions = managedOptions.ToArray();
        }

        private void OnSelectedOptionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (m_updatingOptions)
                return;

            m_updatingOptions = true;
            // An option can be removed only while more than the minimum are selected: with minimum
            // 1 and one selection, its remove button is disabled.
            bool canBeRemoved = m_selectedOptions.Count > MinimumNumberOfOptions;

            for (int index = 0; index < m_selectedOptions.Count; ++index)
                m_selectedOptions[index].CanBeRemoved = canBeRemoved;

            m_updatingOptions = false;
            UpdateCanAddOptions();
            ValidateValue();
            UpdateAvailableAndMissingOptions();
            OnPropertyChanged(nameof(SelectedTypedOptions));
            OnPropertyChanged(nameof(SelectedOptions));
            OnPropertyChanged(nameof(ValueAsString));
        }

        private void OnSelectedOptionsItemChanged(object sender, PropertyChangedEventArgs e)
        {
            // Item edits can make an option invalid or duplicate, so validation reruns, but counts
            // and removability are not recomputed.
            if (m_updatingOptions)
                return;

            OnPropertyChanged(nameof(SelectedTypedOptions));
            OnPropertyChanged(nameof(SelectedOptions));
            OnPropertyChanged(nameof(ValueAsString));
            ValidateValue();
        }

        public bool GroupOptions
        {
            get { return m_groupOptions; }
            set
            {
                if (value == m_groupOptions)
                    return;

                m_groupOptions = value;
                OnPropertyChanged(nameof(GroupOptions));
            }
        }

        public bool ShowLatestSummary
        {
            get { return m_showLatestSummary; }
            set
            {
                if (value == m_showLatestSummary)
                    return;

                m_showLatestSummary = value;
                OnPropertyChanged(nameof(ShowLatestSummary));
            }
        }

        public string OptionType
        {
            get { return m_optionType; }
            set
            {
                if (value == m_optionType)
                    return;

                m_optionType = value;
                OnPropertyChanged(nameof(OptionType));
            }
        }

        public int MinimumNumberOfOptions
        {
            get { return m_minimumNumberOfOptions; }
            set
            {
                if (value == m_minimumNumberOfOptions)
                    return;

                m_minimumNumberOfOptions = value;
                // Reuses the Reset handler to recompute CanBeRemoved for every selected item under
                // the new minimum.
                OnSelectedOptionsChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                UpdateCanAddOptions();
                ValidateValue();
                OnPropertyChanged(nameof(MinimumNumberOfOptions));
            }
        }

        public override int MaximumNumberOfOptions
        {
            get { return m_maximumNumberOfOptions; }
            set
            {
                if (value == m_maximumNumberOfOptions)
                    return;

                m_maximumNumberOfOptions = value;
                UpdateCanAddOptions();
                ValidateValue();
                OnPropertyChanged(nameof(MaximumNumberOfOptions));
            }
        }

        public int MaximumNumberOfVisibleOptions
        {
            get { return m_maximumNumberOfVisibleOptions; }
            set { SetProperty(ref m_maximumNumberOfVisibleOptions, value, nameof(MaximumNumberOfVisibleOptions)); }
        }

        public bool AllowDuplicates
        {
            get { return m_allowDuplicates; }
            set
            {
                if (value == m_allowDuplicates)
                    return;

                m_allowDuplicates = value;
                UpdateCanAddOptions();
                ValidateValue();
                OnPropertyChanged(nameof(AllowDuplicates));
            }
        }

        public override string ValueAsString
        {
            // Names are joined with commas; a missing item contributes an empty entry. The setter
            // ignores input, so the text is display-only.
            get { return string.Join(",", m_selectedOptions.Select(item => item.Item?.Name)); }
            set { }
        }

        /// <summary>
        /// Only the first failing rule is reported, in order: too few, too many, duplicates
        /// (compared by Item), then null or invalid items.
        /// </summary>
        private void ValidateValue()
        {
            if (SelectedTypedOptions.Count < MinimumNumberOfOptions)
                SetError(nameof(SelectedTypedOptions), $"At least {MinimumNumberOfOptions} {OptionType}(s) must be selected.");
            else if (SelectedTypedOptions.Count > MaximumNumberOfOptions)
                SetError(nameof(SelectedTypedOptions), $"At most {MaximumNumberOfOptions} {OptionType}(s) can be selected.");
            else if (!AllowDuplicates && SelectedTypedOptions.DistinctBy(o => o.Item).Count() < SelectedTypedOptions.Count)
                SetError(nameof(SelectedTypedOptions), $"Duplicate {OptionType}(s) are not allowed.");
            else if (SelectedTypedOptions.Any(o => o?.Item == null || !o.Item.IsValid))
                SetError(nameof(SelectedTypedOptions), $"One or more selected {OptionType}(s) are not available.");
            else
                ClearErrors(nameof(SelectedTypedOptions));
        }

        private void AddItem_Execute()
        {
            if (AvailableOptions == null)
                return;

            if (SelectedOptions != null)
            {
                // Prefers the first available option not yet selected, compared by reference; if
                // all are selected it falls through and adds the first available again, which
                // ValidateValue flags when duplicates are off.
                OptionItem availableItemToAdd = AvailableOptions.FirstOrDefault(availableItem => SelectedOptions.All(selected => selected != availableItem));

                if (availableItemToAdd != null)
                {
                    AddSelectedOption(availableItemToAdd);
                    return;
                }
            }

            // With no available options FirstOrDefault yields null, which AddSelectedOption
            // ignores.
            AddSelectedOption(AvailableOptions.FirstOrDefault());
        }

        private void RemoveItem_Execute(IOptionItemModel itemModel)
        {
            if (itemModel != null)
                RemoveSelectedOption(itemModel);
        }
    }
}

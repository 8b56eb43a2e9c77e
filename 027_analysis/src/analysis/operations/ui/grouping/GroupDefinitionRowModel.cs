/*
 * Holds one editable row of a grouping definition: a group name plus start and end values, each a
 * UnitValue in the row's measure. Setters for the name, the value texts and the unit symbols
 * update the backing values and raise PropertyChanged. They then raise RowChanged with a change
 * event tagged with the row's Index. Start and end changes are raised only when the value parses
 * as valid, and they carry the numeric base value rather than the typed text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.analysisoperations.grouping;
using calnera.units;
using Vision.Wpf.Controls;

namespace analysis.operations.ui.grouping
{
    public class GroupDefinitionRowModel : PropertyChangedModel
    {
        #region Fields

        private string m_groupName;
        private readonly UnitValue m_startValue;
        private readonly UnitValue m_endValue;
        /// <summary>
        /// Starts true so the first ValidateName in the constructor raises a change only when the
        /// name is blank.
        /// </summary>
        private bool m_isNameValid = true;

        #endregion Fields

        #region Ctor

        public GroupDefinitionRowModel(int index, FeatureGroupingDefinition definition, MeasureInfo measure, string startSymbol = null, string endSymbol = null)
        {
            Index = index;
            Measure = measure;

            // Keeps only non-blank symbols; a null measure or item list gives an empty array.
            AvailableUnitSymbols = Measure?.Items?.Where(unit => !string.IsNullOrWhiteSpace(unit.Symbol)).Select(unit => unit.Symbol).ToArray() ?? Array.Empty<string>();
            // A row shows units only for a measure other than unitless that has at least one
            // symbol.
            HasUnit = Measure != null && Measure.Name != KnownMeasureInfos.Unitless.Name && AvailableUnitSymbols.Count > 0;

            IsFirst = Index == 0;

            m_groupName = definition.GroupName ?? string.Empty;
            ValidateName();

            // NaN bounds default to 0.0 for the start and 1.0 for the end.
            double startValue = double.IsNaN(definition.Start) ? 0.0 : definition.Start;
            double endValue = double.IsNaN(definition.End) ? 1.0 : definition.End;
            m_startValue = new UnitValue(startValue, Measure);
            m_endValue = new UnitValue(endValue, Measure);

            // A caller's symbol is applied only when the value is exactly 0.0, which includes a
            // NaN start that was defaulted to 0.0.
            if (startValue == 0.0 && !string.IsNullOrEmpty(startSymbol))
            {
                m_startValue.Symbol = startSymbol;
            }

            if (endValue == 0.0 && !string.IsNullOrEmpty(endSymbol))
            {
                m_endValue.Symbol = endSymbol;
            }
        }

        #endregion Ctor

        #region Properties

        public IReadOnlyList<string> AvailableUnitSymbols { get; init; }

        public bool HasUnit { get; init; }

        /// <summary>
        /// Set by the constructor from Index, but as an init property it can be overridden in an
        /// object initializer; IsLast is set only that way.
        /// </summary>
        public bool IsFirst { get; init; }

        public bool IsLast { get; init; }

        public int Index { get; }

        public MeasureInfo Measure { get; }

        public string GroupName
        {
            get => m_groupName;
            set
            {
                if (SetProperty(ref m_groupName, value))
                {
                    ValidateName();
                    // The name event is raised even when the new name is blank; only IsNameValid
                    // reflects that.
                    RowChanged?.Invoke(this, GroupChangedEventArgs.CreateGroupChange(Index, m_groupName));
                }
            }
        }

        public string StartValueText
        {
            get => m_startValue.FormatedNumericValue;
            set
            {
                // The typed number has the current symbol appended before comparing. Typing "5"
                // with symbol "m" yields "5m", and nothing is raised if StringValue already equals
                // that.
                string e = value + m_startValue.Symbol;
                if (!m_startValue.StringValue.Equals(e))
                    {
                        m_startValue.StringValue = e;
                        OnPropertyChanged(nameof(StartValueText));
                        NotifyStartChanged();
                    }
            }
        }

        public string SelectedStartUnitSymbol
        {
            get => m_startValue.Symbol ?? string.Empty;
            set
            {
                // Changing the symbol alone also counts as a start change, so listeners get the
                // value re-expressed in base units.
                if (m_startValue.Symbol != value)
                {
                    m_startValue.Symbol = value;
                    OnPropertyChanged(nameof(SelectedStartUnitSymbol));
                    NotifyStartChanged();
                }
            }
        }

        public string EndValueText
        {
            get => m_endValue.FormatedNumericValue;
            set
            {
                string e = value + m_endValue.Symbol;
                if (!m_endValue.StringValue.Equals(e))
                    {
                        m_endValue.StringValue = e;
                        OnPropertyChanged(nameof(EndValueText));
                        NotifyEndChanged();
                    }
            }
        }

        public string SelectedEndUnitSymbol
        {
            get => m_endValue.Symbol ?? string.Empty;
            set
            {
                if (m_endValue.Symbol != value)
                {
                    m_endValue.Symbol = value;
                    OnPropertyChanged(nameof(SelectedEndUnitSymbol));
                    NotifyEndChanged();
                }
            }
        }

        public bool IsNameValid
        {
            get => m_isNameValid;
            private set
            {
                if (SetProperty(ref m_isNameValid, value))
                {
                    // IsValid depends on this flag, so its change is announced too.
                    OnPropertyChanged(nameof(IsValid));
                }
            }
        }

        public bool IsValid => m_startValue.IsValid && m_endValue.IsValid && IsNameValid;

        #endregion Properties

        #region Events

        public event EventHandler<GroupChangedEventArgs> RowChanged;

        #endregion Events

        #region Methods

        private void ValidateName()
        {
            IsNameValid = !string.IsNullOrWhiteSpace(m_groupName);
        }

        /// <summary>
        /// IsValid is announced on every edit, but RowChanged fires only for a parsable start.
        /// Invalid text updates the row without reaching listeners.
        /// </summary>
        private void NotifyStartChanged()
        {
            OnPropertyChanged(nameof(IsValid));
            if (m_startValue.IsValid)
            {
                RowChanged?.Invoke(this, GroupChangedEventArgs.CreateStartChange(Index, m_startValue.NumericBaseValue));
            }
        }

        private void NotifyEndChanged()
        {
            OnPropertyChanged(nameof(IsValid));
            if (m_endValue.IsValid)
            {
                // Sends the value in the measure's base unit, so rows with different symbols
                // compare on one scale.
                RowChanged?.Invoke(this, GroupChangedEventArgs.CreateEndChange(Index, m_endValue.NumericBaseValue));
            }
        }

        #endregion Methods
    }
}

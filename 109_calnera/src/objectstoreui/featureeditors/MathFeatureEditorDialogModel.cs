/*
 * View model for a dialog that defines a formula-based feature: the user supplies a name and an
 * NCalc formula, maps each formula parameter to a feature member, and chooses or derives the
 * result's measure and length/time dimensions. Editing the formula runs ValidateFeatureFormula,
 * which rebuilds Parameters through SetParameters, checks them in ValidateParameters and
 * recomputes the unit in UpdateUnit. SetFeature stores each mapping in m_mappedParameters by
 * parameter name, so mappings survive every rebuild of the parameter array. Errors live in the
 * base class's per-property store, and the computed *Error/Has*Error properties are raised by hand
 * after each validation.
 */
using calnera.objectstore.features;
using calnera.objectstore.features.impl;
using calnera.objectstoreui.features;
using calnera.units;
using calnera.units.dimensions;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Vision.Wpf.Controls;

namespace calnera.objectstoreui.featureeditors
{
    public class MathFeatureEditorDialogModel : DataErrorInfoModel
    {
        private string m_featureName;
        private string m_formula;
        private MeasureInfo[] m_measureInfos;
        private MathFeatureParameterModel[] m_parameters;
        private bool m_autoSetUnit;
        private bool m_hasUnitWarning;
        private string m_selectedMeasure;
        private bool m_isCustomMeasure;
        private int m_dimensionLength;
        private int m_dimensionTime;

        /// <summary>
        /// Parameter name to chosen feature member. It is kept apart from the Parameters array so
        /// SetParameters can re-attach a mapping when the formula changes and the parameter models
        /// are recreated; entries are removed only by SetFeature with null.
        /// </summary>
        private Dictionary<string, FeatureMemberItem> m_mappedParameters;

        /// <summary>
        /// Extra entry appended to the measure list. Selecting it lets the user type
        /// DimensionLength/DimensionTime directly, because the SelectedMeasure setter copies
        /// dimensions only from non-custom measures.
        /// </summary>
        private static MeasureInfo CustomMeasureInfo = new MeasureInfo(
            "Custom",
            new[] { new UnitItem("", "", 1) },
            0,
            0,
            KnownBaseDimensions.Dimensionless
            );
        /// <summary>
        /// Defaults must be assigned before the two validators run at the end, since they read
        /// FeatureName, Formula, Parameters and m_mappedParameters.
        /// </summary>
        public MathFeatureEditorDialogModel()
        {
            m_featureName = "Example Formula-based Feature: Percentage";
            m_formula = "100 * A / B";
            // Known measures first, Custom last; Measures and the SelectedMeasure setter both look
            // names up in this array.
            m_measureInfos = [.. KnownMeasureInfos.GetAll(), CustomMeasureInfo];
            m_parameters = [];
            m_autoSetUnit = true;
            m_selectedMeasure = KnownMeasureInfos.Unitless.Name;
            m_mappedParameters = [];

            // None of these presets carries feature mappings, so Apply's mapping loop does nothing
            // for them. Dimension values matter only when AutoUnit is false: "Distance", for
            // instance, asks KnownMeasureInfos.Find for length 1, time 0.
            Presets =
            [
                new("Ratio", true, new MathFeatureParameter
                {
                    Formula = "A / B",
                    Features = [],
                    DimensionLength = 0,
                    DimensionTime = 0
                }),
                new("Percentage", false, new MathFeatureParameter
                {
                    Formula = "100 * A / B",
                    Features = [],
                    DimensionLength = 0,
                    DimensionTime = 0
                }),
                new("Parent Percentage", false, new MathFeatureParameter
                {
                    Formula = "100 * (A / Parent(A))",
                    Features = [],
                    DimensionLength = 0,
                    DimensionTime = 0
                }),
                new("Angle", false, new MathFeatureParameter
                {
                    Formula = "Degrees(Atan2(Y, X))",
                    Features = [],
                    DimensionLength = 0,
                    DimensionTime = 0
                }),
                new("Distance", false, new MathFeatureParameter
                {
                    Formula = "Sqrt(Pow(X1-X2, 2) + Pow(Y1-Y2, 2) + Pow(Z1-Z2, 2))",
                    Features = [],
                    DimensionLength = 1,
                    DimensionTime = 0
                }),
                new("Distance to other object", false, new MathFeatureParameter
                {
                    Formula = "Sqrt(Pow(Reference(Id,X1)-X1, 2) + Pow(Reference(Id,Y1)-Y1, 2) + Pow(Reference(Id,Z1)-Z1, 2))",
                    Features = [],
                    DimensionLength = 1,
                    DimensionTime = 0
                })
            ];

            // Menu tree for inserting formula syntax: group nodes have a null Syntax and hold
            // children in SubMenu, while leaves give the text to insert, whether it is an
            // operator, and placeholder argument names. Some Syntax strings carry surrounding
            // spaces, and "Parent"/"Child" each appear twice with different argument lists.
            FunctionCategories =
            [
                new("Constants", null, true, [],
                [
                    new("PI", "PI", true, [], []),
                    new("Euler Number", "e", true, [], []),
                    new("Gravity", "g", true, [], []),
                    new("true", "true", true, [], []),
                    new("false", "false", true, [], []),
                ]),
                new("Operators", null, true, [],
                [
                    new("Numerical", null, true, [],
                    [
                        new("+", "+", true, ["A", "B"], []),
                        new("-", "-", true, ["A", "B"], []),
                        new("*", "*", true, ["A", "B"], []),
                        new("/", "/", true, ["A", "B"], []),
                        new("modulo", "%", true, ["A", "B"], []),
                        new("exponent", "**", true, ["A", "B"], []),
                    ]),
                    new("Comparison", null, true, [],
                    [
                        new("=", "=", true, ["A", "B"], []),
                        new("<>", "<>", true, ["A", "B"], []),
                        new("<", "<", true, ["A", "B"], []),
                        new("<=", "<=", true, ["A", "B"], []),
                        new(">=", ">=", true, ["A", "B"], []),
                        new(">", ">", true, ["A", "B"], []),
                    ]),
                    new("Boolean", null, true, [],
                    [
                        new("NOT", "NOT ", true, ["A"], []),
                        new("AND", " AND ", true, ["A", "B"], []),
                        new("OR", " OR ", true, ["A", "B"], [])
                    ]),
                    new("String", null, true, [],
                    [
                        new("LIKE", " LIKE ", true, ["A", "B"], []),
                        new("NOT LIKE", "NOT LIKE", true, ["A", "B"], []),
                    ]),
                ]),
                new("Functions", null, false, [],
                [
                    new("Basic", null, false, [], [
                        new("Abs", "Abs", false, ["A"], []),
                        new("Exponential", "Exp", false, ["A"], []),
                        new("Logarithmus Naturales", "Ln", false, ["A"], []),
                        new("Logarithmus", "Log", false, ["A", "Base"], []),
                        new("Logarithmus Base 10", "Log10", false, ["A"], []),
                        new("Minimum", "Min", false, ["A", "B"], []),
                        new("Maximum", "Max", false, ["A", "B"], []),
                        new("Power", "Pow", false, ["A", "B"], []),
                        new("Square Root", "Sqrt", false, ["A"], []),
                        new("Sign", "Sign", false, ["A"], []),
                    ]),
                    new("Rounding", null, false, [], [
                        new("Ceiling", "Ceiling", false, ["A"], []),
                        new("Floor", "Floor", false, ["A"], []),
                        new("Round", "Round", false, ["A", "Digits"], []),
                        new("Truncate", "Truncate", false, ["A"], []),
                    ]),
                    new("Trigonometric", null, false, [], [
                        new("Acos", "Acos", false, ["A"], []),
                        new("Acosh", "Acosh", false, ["A"], []),
                        new("Asin", "Asin", false, ["A"], []),
                        new("Asinh", "Asinh", false, ["A"], []),
                        new("Atan", "Atan", false, ["A"], []),
                        new("Atanh", "Atanh", false, ["A"], []),
                        new("Atan2", "Atan2", false, ["Y", "X"], []),
                        new("Cos", "Cos", false, ["A"], []),
                        new("Cosh", "Cosh", false, ["A"], []),
                        new("Sin", "Sin", false, ["A"], []),
                        new("Sinh", "Sinh", false, ["A"], []),
                        new("Tan", "Tan", false, ["A"], []),
                        new("Tanh", "Tanh", false, ["A"], []),
                        new("From Radians to Degrees", "Degrees", false, ["Radians"], []),
                        new("From Degrees to Radians", "Radians", false, ["Degrees"], []),
                    ]),
                    new("Relational", null, false, [], [
                        new("First Parent", "Parent", false, ["A"], []),
                        new("Parent", "Parent", false, ["A", "\"Tag\"", "Index"], []),
                        new("First Child", "Child", false, ["A"], []),
                        new("Child", "Child", false, ["A", "\"Tag\"", "Index"], []),
                        new("Reference", "Reference", false, ["Id", "A"], []),
                    ]),
                    new("Conditional", null, false, [], [
                        new("if", "if", false, ["Condition", "TrueValue", "FalseValue"], []),
                        new("ifs", "ifs", false, ["Condition1", "True1Value", "Condition2", "True2Value", "FalseValue"], []),
                    ]),
                ])
            ];

            // The command parameter is passed straight to Apply, which ignores anything that is
            // not a MathPreset.
            ApplyPresetCommand = new RelayCommand<object>(Apply!);

            ValidateFeatureName();
            ValidateFeatureFormula();
        }

        public MathPreset[] Presets { get; }

        public ICommand ApplyPresetCommand { get; }
        
        /// <summary>
        /// Order matters: AutoSetUnit is set before SelectedMeasure so the IsCustomMeasure check in
        /// that setter sees the new mode; Formula is set afterwards so its validation rebuilds
        /// Parameters; mappings come last because they look up the rebuilt Parameters.
        /// </summary>
        private void Apply(object presetObject)
        {
            if (presetObject is not MathPreset preset)
                return;
            FeatureName = "Example Math Feature: " + preset.Name;
            AutoSetUnit = preset.AutoUnit;
            if (preset.AutoUnit)
            {
                SelectedMeasure = KnownMeasureInfos.Unitless.Name;
            }
            else
            {
                // For a fixed-unit preset, a known measure with the same dimensions is preferred.
                // Otherwise Custom is chosen and the dimensions are written explicitly, since
                // selecting Custom leaves the current dimensions as they were.
                MeasureInfo? measure = KnownMeasureInfos.Find(new(preset.Parameter.DimensionLength, preset.Parameter.DimensionTime));
                if (measure is not null)
                {
                    SelectedMeasure = measure.Name;
                }
                else
                {
                    SelectedMeasure = CustomMeasureInfo.Name;
                    DimensionLength = preset.Parameter.DimensionLength;
                    DimensionTime = preset.Parameter.DimensionTime;
                }
            }
            Formula = preset.Parameter.Formula;
            foreach (var param in preset.Parameter.Features)
            {
                // Mappings for parameters the formula does not use, or for descriptors the
                // registry cannot resolve, are skipped silently.
                var paramModel = Parameters.FirstOrDefault(p => p.ParameterLabel == param.Parameter);
                if (paramModel is null)
                    continue;
                var feature = FeatureRegistry.Instance.GetFeatureDescriptor(param.FeatureDescriptorId);
                if (feature is null)
                    continue;
                SetFeature(paramModel, new()
                {
                    Feature = feature,
                    MemberName = param.FeatureMemberName
                });
            }
        }

        public FormulaMenu[] FunctionCategories { get; }

        public string FeatureName
        {
            get => m_featureName;
            set => SetProperty(ref m_featureName, value, () => ValidateFeatureName());
        }
        /// <summary>
        /// Computed from the base error store, so the validators raise change notifications for it
        /// and its Has* companion.
        /// </summary>
        public string? FeatureNameError => GetErrors(nameof(FeatureName)).OfType<string>().FirstOrDefault();
        public bool HasFeatureNameError => !string.IsNullOrEmpty(FeatureNameError);

        public string Formula
        {
            get => m_formula;
            set => SetProperty(ref m_formula, value, () => ValidateFeatureFormula());
        }
        public string? FormulaError => GetErrors(nameof(Formula)).OfType<string>().FirstOrDefault();
        public bool HasFormulaError => !string.IsNullOrEmpty(FormulaError);

        public MathFeatureParameterModel[] Parameters
        {
            get => m_parameters;
            // Only SetParameters replaces this array.
            private set => SetProperty(ref m_parameters, value);
        }
        public string? ParametersError => GetErrors(nameof(Parameters)).OfType<string>().FirstOrDefault();
        public bool HasParametersError => !string.IsNullOrEmpty(ParametersError);

        public bool AutoSetUnit
        {
            get => m_autoSetUnit;
            // Turning auto mode on recomputes dimensions from the mapped features; turning it off
            // only clears the warning. Custom input is editable only in manual mode with Custom
            // selected.
            set => SetProperty(ref m_autoSetUnit, value, () =>
            {
                UpdateUnit();
                IsCustomMeasure = !m_autoSetUnit && m_selectedMeasure == CustomMeasureInfo.Name;
            });
        }
        public bool HasUnitWarning
        {
            get => m_hasUnitWarning;
            set => SetProperty(ref m_hasUnitWarning, value);
        }
        public string UnitWarning => ResourceStrings.MathFeatureEditor_UnitWarning;
        /// <summary>
        /// Rebuilt on each read from m_measureInfos.
        /// </summary>
        public string[] Measures => [.. m_measureInfos.Select(m => m.Name)];
        public string SelectedMeasure
        {
            get => m_selectedMeasure;
            // A known measure overwrites both dimensions with its own. Custom keeps whatever
            // dimensions are set, so values from Apply or from user input are preserved.
            // UpdateUnit then runs, and in auto mode it may select a measure again.
            set => SetProperty(ref m_selectedMeasure, value, () =>
            {
                if (m_selectedMeasure != CustomMeasureInfo.Name)
                {
                    var measure = m_measureInfos.FirstOrDefault(m => m.Name == m_selectedMeasure);
                    DimensionLength = measure.Dimensions.Length;
                    DimensionTime = measure.Dimensions.Time;
                }

                IsCustomMeasure = !m_autoSetUnit && m_selectedMeasure == CustomMeasureInfo.Name;
                UpdateUnit();
            });
        }
        public bool IsCustomMeasure
        {
            get => m_isCustomMeasure;
            set => SetProperty(ref m_isCustomMeasure, value);
        }
        public int DimensionLength
        {
            get => m_dimensionLength;
            // Also notifies the string form bound to the text input, so both views stay in step.
            set => SetProperty(ref m_dimensionLength, value, () => OnPropertyChanged(nameof(DimensionLengthString)));
        }
        public string DimensionLengthString
        {
            get => m_dimensionLength.ToString();
            // Text that does not parse as an int is ignored and the previous value stays; a parsed
            // value is stored in the same field, with DimensionLengthString passed as the property
            // name.
            set
            {
                if (int.TryParse(value, out int newValue))
                {
                    SetProperty(ref m_dimensionLength, newValue, nameof(DimensionLengthString));
                }
            }
        }
        public int DimensionTime
        {
            get => m_dimensionTime;
            set => SetProperty(ref m_dimensionTime, value, () => OnPropertyChanged(nameof(DimensionTimeString)));
        }
        public string DimensionTimeString
        {
            get => m_dimensionTime.ToString();
            // Same rule as DimensionLengthString: input that cannot be parsed is dropped and the
            // value is unchanged.
            set
            {
                if (int.TryParse(value, out int newValue))
                {
                    SetProperty(ref m_dimensionTime, newValue, nameof(DimensionTimeString));
                }
            }
        }

        /// <summary>
        /// Parameter's dimension values are read by Apply only when AutoUnit is false.
        /// </summary>
        public record MathPreset(string Name, bool AutoUnit, MathFeatureParameter Parameter);

        public record FormulaMenu(string? Header, string? Syntax, bool IsOperator, string[] Parameters, FormulaMenu[] SubMenu);

        /// <summary>
        /// An empty name is checked before duplicates. The duplicate check compares with == against
        /// every registered feature name, so it is case-sensitive.
        /// </summary>
        private void ValidateFeatureName()
        {
            if (string.IsNullOrEmpty(FeatureName))
            {
                SetError(nameof(FeatureName), ResourceStrings.FeatureEditor_InvalidFeatureName);
            }
            else if (FeatureRegistry.Instance.Features.Any(x=>x.Name == FeatureName))
            {
                SetError(nameof(FeatureName), ResourceStrings.FeatureEditor_FeatureNameAlreadyExists);
            }
            else
            {
                ClearErrors(nameof(FeatureName));
            }

            OnPropertyChanged(nameof(HasFeatureNameError));
            OnPropertyChanged(nameof(FeatureNameError));
        }

        /// <summary>
        /// An empty errorMessage means the formula is valid. Unknown function names are collected
        /// first, and test evaluation runs only when all names are known. Parameters and unit are
        /// still refreshed in that case, because SetParameters and UpdateUnit run regardless of the
        /// missing-function message.
        /// </summary>
        private void ValidateFeatureFormula()
        {
            string errorMessage = "";
            try
            {
                NCalc.Expression expression = new(Formula);
                var functions = expression.GetFunctionNames().Where(f => !MathHelper.ContainsFunction(f)).ToArray();
                if (functions.Any())
                    errorMessage = $"{ResourceStrings.MathFeatureEditor_FormulaMissingFunctions} {string.Join(", ", functions)}";

                if (string.IsNullOrEmpty(errorMessage))
                    MathHelper.TestEvaluate(expression);
                SetParameters(MathHelper.GetParameterTypes(expression));
                // Inside the try-catch block, because this can cause an exception, too
                UpdateUnit();
            }
            catch (NCalc.Exceptions.NCalcEvaluationException ex)
            {
                errorMessage = ex.Message;
            }
            catch
            {
                errorMessage = ResourceStrings.MathFeatureEditor_InvalidFormula;
            }

            if (string.IsNullOrEmpty(errorMessage))
            {
                ClearErrors(nameof(Formula));
            }
            else
            {
                SetError(nameof(Formula), errorMessage);
            }
            OnPropertyChanged(nameof(FormulaError));
            OnPropertyChanged(nameof(HasFormulaError));
        }

        /// <summary>
        /// Compares the current models with the incoming names and types sorted by key. When both
        /// lists match, it returns early so the existing models and their mappings are left
        /// untouched.
        /// </summary>
        public void SetParameters(Dictionary<string, ParameterType> parameters)
        {
            var newParameters = parameters
                .OrderBy(p => p.Key)
                .ToArray();
            if (Parameters.Select(p => (p.Parameter, p.Type)).SequenceEqual(newParameters.Select(p => (p.Key, p.Value))))
                return;
            // Each new model gets back any earlier mapping by name. Editing "A / B" to "A / C"
            // keeps A's feature and leaves C unmapped; B's entry stays in m_mappedParameters and
            // reappears if B returns.
            Parameters = [.. parameters.Select(p =>
            {
                var model = new MathFeatureParameterModel
                {
                    Parameter = p.Key,
                    Type = p.Value,
                };
                if (m_mappedParameters.TryGetValue(p.Key, out var info))
                {
                    model.SetFeature(info.Feature, info.MemberName);
                }
                return model;
            })];
            ValidateParameters();
        }
        /// <summary>
        /// In manual mode only the warning is cleared. With any parameter unmapped, dimensions
        /// reset to 0/0 and the measure and warning are left as they are. Otherwise the formula's
        /// dimensions are derived from each mapped member's measure.
        /// </summary>
        private void UpdateUnit()
        {
            if (!AutoSetUnit)
            {
                HasUnitWarning = false;
                return;
            }
            if (Parameters.Any(p => p.Feature is null))
            {
                DimensionLength = 0;
                DimensionTime = 0;
                return;
            }
            // A member without a measure contributes a default Dimensions value.
            var unit = new NCalc.Expression(Formula).GetDimensions(Parameters.ToDictionary(p => p.Parameter, p => p.Feature!.GetFeatureInfoForFeatureMember(p.Member).MeasureInfo?.Dimensions ?? new Dimensions()));
            // A null result is treated as dimensions that cannot be combined: the result falls
            // back to Unitless with 0/0 and raises the warning.
            if (unit is null)
            {
                SelectedMeasure = KnownMeasureInfos.Unitless.Name;
                DimensionLength = 0;
                DimensionTime = 0;
                HasUnitWarning = true;
            }
            else
            {
                HasUnitWarning = false;
                DimensionLength = unit.Value.Length;
                DimensionTime = unit.Value.Time;
                var measureInfo = KnownMeasureInfos.Find(unit.Value);
                // When Find returns null, Contains(null) is false, so the derived dimensions are
                // kept under the Custom entry.
                if (Measures.Contains(measureInfo?.Name))
                {
                    SelectedMeasure = measureInfo!.Name;
                }
                else
                {
                    SelectedMeasure = CustomMeasureInfo.Name;
                }
            }
        }

        /// <summary>
        /// Passing null unmaps the parameter and forgets the stored mapping. Otherwise the mapping
        /// is recorded by parameter name for later rebuilds. Both paths then revalidate and
        /// recompute the unit.
        /// </summary>
        public void SetFeature(MathFeatureParameterModel model, FeatureMemberItem? feature)
        {
            if (feature is null)
            {
                m_mappedParameters.Remove(model.Parameter);
                model.SetFeature(null, null);
            }
            else
            {
                m_mappedParameters[model.Parameter] = feature;
                model.SetFeature(feature.Feature, feature.MemberName);
            }
            ValidateParameters();
            UpdateUnit();
        }

        /// <summary>
        /// Missing features are reported before type mismatches. With no parameters at all, Any is
        /// false and All is true, so the error is cleared.
        /// </summary>
        private void ValidateParameters()
        {
            if (Parameters.Any(p => p.Feature is null))
                SetError(nameof(Parameters), ResourceStrings.MathFeatureEditor_MissingFeature);
            else if (!Parameters.All(p => MatchesType(p.Feature!, p.Member!, p.Type)))
                SetError(nameof(Parameters), ResourceStrings.MathFeatureEditor_FeatureTypeMismatch);
            else
                ClearErrors(nameof(Parameters));
            OnPropertyChanged(nameof(ParametersError));
            OnPropertyChanged(nameof(HasParametersError));
        }
        /// <summary>
        /// Checks whether the member's value data type is compatible with the type the formula
        /// expects for this parameter.
        /// </summary>
        private bool MatchesType(IFeatureDescriptor<IFeature> feature, string? member, ParameterType type)
        {
            var info = feature.GetFeatureInfoForFeatureMember(member);
            return type.IsCompatible(info.ValueDataType);
        }
    }
}

/*
 * Exposes two static script functions under the type name "calnera.Viewer" that open and close the
 * analysis panel for a given viewer. It also provides an internal converter between .NET setting
 * values and script-side values. ConvertToPython turns enums into names and InputIds into id
 * strings. It turns unit values into [number, symbol] JSON arrays, unit ranges into [lower, upper,
 * symbol] arrays and feature filter parts into JSON objects. ConvertFromPython parses these same
 * shapes back and also reads colors. Any other JToken goes through Json.NET deserialization, and
 * all remaining values are returned unchanged.
 */
using static calnera.BrowserUI;
using calnera.analysis.ui;
using calnera.analysisui;
using calnera.analysisui.actions;
using calnera.browser.scripting;
using TeltaTec.Scripting;
using System.Linq;
using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using calnera.analysis.core;
using calnera.units;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.analysisoperations.filter;
using calnera.objectstore.features;
using System.Collections.Generic;
using System.Drawing;

namespace calnera.browser.analysis.scripting
{
    /// <summary>
    /// Both methods receive the viewer explicitly as their first parameter and return silently when
    /// it has no viewer context.
    /// </summary>
    [ScriptingType("calnera.Viewer")]
    public class PyViewerExtension
    {
        [ScriptingDoc("Opens the analysis panel.")]
        public static void open_analysis(PyViewer viewer)
        {
            ViewerContext viewerContext = viewer.GetViewerContext();
            if (viewerContext == null)
                return;

            // The analysis panel is shown through the action manager, so the call is logged with
            // "scripting" as its source.
            calnera.BrowserUI.ActionManager.runActionWithLogging(AnalysisActions.ShowAnalysis, viewerContext, null, "scripting");
        }

        [ScriptingDoc("Closes the analysis panel.")]
        public static void close_analysis(PyViewer viewer)
        {
            ViewerContext viewerContext = viewer.GetViewerContext();
            if (viewerContext == null)
                return;

            // With an experiment adapter the analysis UI is closed through it with the Scripting
            // reason; without one, only the view panel carrying the analysis panel id is hidden.
            IExperimentAdapter experimentAdapter = PipelineService.GetExperimentAdapter(viewerContext.getDocument());
            if (experimentAdapter != null)
                experimentAdapter.CloseAnalysisUI(AnalysisCloseReason.Scripting);
            else
                BrowserUI.ViewerManager.HideViewPanel(viewerContext, AnalysisViewPanelDescriptor.VIEWPANEL_ID);
        }
    }

    internal static class TypeConverter
    {
        /// <summary>
        /// Checks run in order and the first matching type wins; values of any unmatched type reach
        /// the script unchanged.
        /// </summary>
        internal static object ConvertToPython(object value)
        {
            // enums
            if (value is Enum)
                return value.ToString();
            // input ids
            if (value is InputId)
                return ((InputId)value).Id;
            // An InputId array becomes a plain array of id strings, one per element.
            if (value is InputId[])
                return ((InputId[])value).Select(c => c.Id).ToArray();
            // unit values
            if (value is UnitValue)
                return Convert((UnitValue)value);
            // unit ranges
            if (value is UnitRangeSetting)
                return Convert((UnitRangeSetting)value);
            // feature filter
            if (value is FeatureFilterPart[])
                return ((FeatureFilterPart[])value).Select(part => Convert(part)).ToArray();

            return value;
        }

        /// <summary>
        /// Produces a two-element array, e.g. a value of 2.5 with symbol "mm" becomes [2.5, "mm"].
        /// </summary>
        private static JToken Convert(UnitValue unit)
        {
            JArray unitValue = new JArray();
            unitValue.Add(JToken.FromObject(unit.NumericValue));
            unitValue.Add(JToken.FromObject(unit.Symbol));
            return unitValue;
        }

        /// <summary>
        /// Both bounds are expressed in the upper value's unit so the result needs a single symbol.
        /// </summary>
        private static JToken Convert(UnitRangeSetting unitRange)
        {
            UnitValue lowerUnit = UnitConverter.AsUnitValue(unitRange.Type, unitRange.LowerValue);
            UnitValue upperUnit = UnitConverter.AsUnitValue(unitRange.Type, unitRange.UpperValue);

            // LINQ First throws if no item of the measure uses the symbol, so each bound's symbol
            // must belong to its own measure.
            UnitItem lowerUnitItem = lowerUnit.MeasureInfo.Items.First(item => item.UsesSymbol(lowerUnit.Symbol));
            UnitItem upperUnitItem = upperUnit.MeasureInfo.Items.First(item => item.UsesSymbol(upperUnit.Symbol));

            // Rescales through the factors: a lower 500 with factor 0.001 and an upper factor of 1
            // gives 500 * 0.001 / 1 = 0.5.
            double convertedLowerValue = (lowerUnit.NumericValue * lowerUnitItem.Factor) / upperUnitItem.Factor;
            double currentUpperValue = upperUnit.NumericValue;

            // we use the unit of the upper value
            JArray unitRangeValue = new JArray();
            unitRangeValue.Add(JToken.FromObject(convertedLowerValue));
            unitRangeValue.Add(JToken.FromObject(currentUpperValue));
            unitRangeValue.Add(JToken.FromObject(upperUnit.Symbol));
            return unitRangeValue;
        }

        /// <summary>
        /// Keys for each feature operand are written only when that operand is set; mode,
        /// comparison and the three compare values are always written.
        /// </summary>
        private static JToken Convert(FeatureFilterPart part)
        {
            JObject obj = new JObject();
            obj.Add("Mode", JToken.FromObject(part.Mode.ToString()));
            if (part.Feature1 != null)
            {
                obj.Add("Feature1Id", JToken.FromObject(part.Feature1.Descriptor.Id));
                obj.Add("Feature1Value", JToken.FromObject(part.Feature1.ValueIndex));
            }
            if (part.Feature2 != null)
            {
                obj.Add("Feature2Id", JToken.FromObject(part.Feature2.Descriptor.Id));
                obj.Add("Feature2Value", JToken.FromObject(part.Feature2.ValueIndex));
            }
            obj.Add("Comparison", JToken.FromObject(part.Comparison.ToString()));
            obj.Add("CompareValue1", JToken.FromObject(part.CompareValue1));
            obj.Add("CompareValue2", JToken.FromObject(part.CompareValue2));
            obj.Add("CompareString", JToken.FromObject(part.CompareString));
            return obj;
        }

        /// <summary>
        /// A null value is returned before any type check, so null passes through for every target
        /// type.
        /// </summary>
        internal static object ConvertFromPython(Type type, object property_value)
        {
            if (property_value == null)
                return property_value;

            // The unboxing cast expects the script integer to arrive boxed as a long; any other
            // boxed type throws InvalidCastException.
            if (type == typeof(int))
                return (int)(long)property_value;

            // enums
            if (type.IsEnum)
                return Enum.Parse(type, property_value.ToString());

            // input ids
            if (type == typeof(InputId))
                return new InputId(property_value.ToString(), null);
            // Each element is turned into a string with ToString and wrapped in an InputId whose
            // second argument is null.
            if (type == typeof(InputId[]))
                return (property_value as IEnumerable).OfType<object>().Select(x => new InputId(x.ToString(), null)).ToArray();

            // System.Drawing.Color
            if (type == typeof(Color))
                return ConvertToColor(property_value);

            // unit values (bounds)
            if (type == typeof(UnitValue))
                return ConvertUnitValue(property_value);

            // unit ranges
            if (type == typeof(UnitRangeSetting))
                return ConvertUnitRangeSetting(property_value);

            // feature filter
            if (type == typeof(FeatureFilterPart[]))
                return (property_value as IEnumerable).OfType<object>()
                    .Select(part => ConvertFeatureFilterPart(part))
                    .ToArray();

            // Any other JSON token is deserialized to the requested type; non-token values are
            // returned as they are.
            if (property_value is JToken token)
                return token.ToObject(type);

            return property_value;
        }

        /// <summary>
        /// A string containing commas is read as "r,g,b" with fully opaque alpha, e.g. "255,0,0"
        /// gives red. Parts beyond the third are ignored, and int.Parse throws on a non-integer
        /// part. A string without commas is treated as a color name.
        /// </summary>
        private static object ConvertToColor(object property_value)
        {
            string colorString = property_value.ToString();
            if (colorString.Contains(","))
            {
                string[] colorValues = property_value.ToString().Split(',');
                return Color.FromArgb(int.Parse(colorValues[0]), int.Parse(colorValues[1]), int.Parse(colorValues[2]));
            }
            return Color.FromName(colorString);
        }

        private static object ConvertUnitValue(object property_value)
        {
            // Only a JSON array of exactly two elements, [number, symbol], is accepted; anything
            // else throws ArgumentException.
            if (!(property_value is JArray unitValue) || unitValue.Count != 2)
            {
                throw new ArgumentException("Value could not be parsed.");
            }
            double value = (double)unitValue[0];
            string unit = unitValue[1].ToString().Trim();
            // The measure type comes from the symbol alone; an unrecognized symbol yields the
            // unitless measure.
            MeasureInfo unitType = GetMeasureInfo(unit);

            // unit to all consumers (i.e. analysis ops) is Units.UnitValue
            return new UnitValue(value, unit, unitType);
        }

        private static object ConvertUnitRangeSetting(object property_value)
        {
            // Expects [lower, upper, symbol]: both bounds share the one unit, matching the shape
            // that ConvertToPython emits.
            if (!(property_value is JArray unitRangeValue) || unitRangeValue.Count != 3)
            {
                throw new ArgumentException("Value could not be parsed.");
            }
            double lowerValue = (double)unitRangeValue[0];
            double upperValue = (double)unitRangeValue[1];
            string unit = unitRangeValue[2].ToString().Trim();
            MeasureInfo unitType = GetMeasureInfo(unit);

            // Each bound is converted to a setting separately; the range keeps the values of both
            // and takes its type from the upper setting.
            UnitSetting lower = UnitConverter.AsUnitSetting(new UnitValue(lowerValue, unit, unitType));
            UnitSetting upper = UnitConverter.AsUnitSetting(new UnitValue(upperValue, unit, unitType));

            return new UnitRangeSetting() { LowerValue = lower.Value, UpperValue = upper.Value, Type = upper.Type };
        }

        private static FeatureFilterPart ConvertFeatureFilterPart(object property_value)
        {
            // Mode, Comparison, CompareValue1, CompareValue2 and CompareString must be present;
            // the feature operands are optional and are read only when their id key exists.
            JObject feature_json = (JObject)property_value;

            FeatureFilterPart part = new FeatureFilterPart();
            part.Mode = (FeatureFilterMode)Enum.Parse(typeof(FeatureFilterMode), feature_json.GetValue("Mode").ToString());

            if (feature_json.TryGetValue("Feature1Id", out JToken feature1Id))
            {
                string id = feature1Id.ToString();
                IFeatureDescriptor<IFeature> descriptor = FeatureRegistry.Instance.GetFeatureDescriptor(id);
                // The token is converted to long and then narrowed to int, so the value index must
                // be a whole number.
                int valueIndex = (int)(long)feature_json.GetValue("Feature1Value");
                part.Feature1 = new FeatureFilterOperand(descriptor, valueIndex);
            }
            if (feature_json.TryGetValue("Feature2Id", out JToken feature2Id))
            {
                string id = feature2Id.ToString();
                IFeatureDescriptor<IFeature> descriptor = FeatureRegistry.Instance.GetFeatureDescriptor(id);
                int valueIndex = (int)(long)feature_json.GetValue("Feature2Value");
                part.Feature2 = new FeatureFilterOperand(descriptor, valueIndex);
            }
            part.Comparison = (ComparisonMode)Enum.Parse(typeof(ComparisonMode), feature_json.GetValue("Comparison").ToString());
            part.CompareValue1 = (double)feature_json.GetValue("CompareValue1");
            part.CompareValue2 = (double)feature_json.GetValue("CompareValue2");
            part.CompareString = feature_json.GetValue("CompareString").ToString();

            return part;
        }

        /// <summary>
        /// Measures are searched in the order listed, and the first one with an item using the
        /// symbol wins. A symbol matching none of them falls back to unitless.
        /// </summary>
        private static MeasureInfo GetMeasureInfo(string symbol)
        {
            MeasureInfo[] knownMeasures = new MeasureInfo[] {
              KnownMeasureInfos.Length,
              KnownMeasureInfos.Area,
              KnownMeasureInfos.Volume,
              KnownMeasureInfos.Time,
              KnownMeasureInfos.Speed,
          };

            foreach (var measure in knownMeasures)
            {
                foreach (var item in measure.Items)
                {
                    if (item.UsesSymbol(symbol))
                        return measure;
                }
            }
            return KnownMeasureInfos.Unitless;
        }
    }
}

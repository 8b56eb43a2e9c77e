/*
 * Turns storage objects into styles by running the context's rules in order, and computes the
 * colours that colouring options ask for. The ResolveStyle and ResolveStyles overloads take either
 * objects or ids. The id variants first fetch each object through context.Commands, and every
 * overload returns an empty style or map when the context has no store. GetColor picks a colour by
 * colouring mode. Feature-value colouring goes through a FeatureColorData prepared beforehand, and
 * parent colouring through the style that the context returns for a matching parent.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.styles;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace calnera.objectstore.styles.intern {
    static class ObjectStyleRuleResolver {
        public static ObjectStyle ResolveStyle(RuleContext context, StorageObject storageObject, CancellationToken token) {
            // A null object or a missing store yields a default style, with no rule applied.
            if (storageObject == null || context.Store == null) {
                return new ObjectStyle();
            }
            ObjectStyle result = new ObjectStyle();

            // Rules run in list order on the same result style; the first rule whose Apply returns
            // true stops the loop, so later rules never see this object.
            foreach (var rule in context.Rules) {
                if (rule.Apply(context, storageObject, result, token)) {
                    break;
                }
            }
            return result;
        }

        public static IObjectStyleMap ResolveStyles(RuleContext context, IEnumerable<StorageObject> objs, CancellationToken token) {
            if (context.Store == null) {
                return new ObjectStyleMap();
            }

            ObjectStyleMap result = new ObjectStyleMap();
            // A duplicate id overwrites the earlier entry. Cancellation is checked after each
            // object, so the current style is finished before OperationCanceledException is
            // thrown, and the partial map is never returned.
            foreach (var obj in objs) {
                result[obj.Id] = ResolveStyle(context, obj, token);
                token.ThrowIfCancellationRequested();
            }
            return result;
        }

        public static ObjectStyle ResolveStyle(RuleContext context, long id, CancellationToken token) {
            if (context.Store == null) {
                return new ObjectStyle();
            }
            // Unlike the list overload, a missing object here is passed on as null and so yields a
            // default style instead of being left out.
            var storageObject = context.Commands.GetObject(id);
            return ResolveStyle(context, storageObject, token);
        }

        public static IObjectStyleMap ResolveStyles(RuleContext context, IEnumerable<long> ids, CancellationToken token) {
            if (context.Store == null) {
                return new ObjectStyleMap();
            }
            ObjectStyleMap result = new ObjectStyleMap();
            foreach (var id in ids) {
                var obj = context.Commands.GetObject(id);
                // Ids with no stored object get no entry in the returned map.
                if (obj != null) {
                    result[id] = ResolveStyle(context, obj, token);
                }
                token.ThrowIfCancellationRequested();
            }
            return result;
        }

        // internals

        internal static StyleColor GetColor(RuleContext context, DynamicColoringOptions coloring, FeatureColorData featureColorData, StorageObject storageObject, CancellationToken token) {
            // Track modes require a TrackObject and trace modes a TraceObject; any other object,
            // the None mode and unknown modes all yield StyleColor.Invalid.
            switch (coloring.Mode) {
                case ObjectColoringMode.None:
                    return StyleColor.Invalid;
                case ObjectColoringMode.FixedColor:
                    return new StyleColor(ObjectColor.GetColor(storageObject.Id, coloring.FixedColor));
                case ObjectColoringMode.ObjectId:
                    return new StyleColor(ObjectColor.GetColor(storageObject.Id));
                case ObjectColoringMode.TrackStartNodeColored:
                    if (!(storageObject is TrackObject)) return StyleColor.Invalid;
                    return new StyleColor(StyleColorKind.TrackStartNodeColored);
                case ObjectColoringMode.TrackEndNodeColored:
                    if (!(storageObject is TrackObject)) return StyleColor.Invalid;
                    return new StyleColor(StyleColorKind.TrackEndNodeColored);
                case ObjectColoringMode.TraceDepthBased:
                    if (!(storageObject is TraceObject)) return StyleColor.Invalid;
                    return new StyleColor(StyleColorKind.TraceDepthBased);
                case ObjectColoringMode.TraceLevelBased:
                    if (!(storageObject is TraceObject)) return StyleColor.Invalid;
                    return new StyleColor(StyleColorKind.TraceLevelBased);
                case ObjectColoringMode.TraceComponentBased:
                    if (!(storageObject is TraceObject)) return StyleColor.Invalid;
                    return new StyleColor(StyleColorKind.TraceComponentBased);
                case ObjectColoringMode.TraceStructureBased:
                    if (!(storageObject is TraceObject)) return StyleColor.Invalid;
                    return new StyleColor(StyleColorKind.TraceStructureBased);
                case ObjectColoringMode.FeatureValue:
                    return GetFeatureColor(context, coloring, featureColorData, storageObject, token);
                case ObjectColoringMode.ParentValue:
                    return GetParentColor(context, coloring, storageObject, token);
                default:
                    return StyleColor.Invalid;
            }
        }

        static StyleColor GetFeatureColor(RuleContext context, DynamicColoringOptions coloring, FeatureColorData featureColorData, StorageObject obj, CancellationToken token) {
            // Options that failed the checks in FeatureColorData.Create never evaluate the
            // feature.
            if (featureColorData.Invalid) {
                return StyleColor.Invalid;
            }

            // The parts the feature needs are loaded, and the object is set as current on the
            // shared feature context, before the instance is created for it.
            context.LoadParts(obj, featureColorData.FeatureDescriptor.GetRequiredParts());
            featureColorData.FeatureContext.SetCurrentObject(obj);

            var featureInstance = featureColorData.FeatureDescriptor.CreateInstance(featureColorData.FeatureContext, obj.Id, token);
            if (featureInstance == null) {
                return StyleColor.Invalid;
            }

            // The value is placed on the gradient at (value - MinValue) / range, clamped to 0..1:
            // with MinValue 10, MaxValue 50 and value 30 the position is 0.5, while a value of 70
            // clamps to 1.
            var value = featureInstance.GetDoubleValue(coloring.ValueIndex);
            if (Double.IsNaN(value) || Double.IsInfinity(value)) {
                return StyleColor.Invalid;
            }
            var valuePos = Math.Max(0.0, Math.Min(1.0, (value - coloring.MinValue) / featureColorData.FeatureRange));
            return new StyleColor(featureColorData.GradientDescriptor.Gradient.GetRgbValue((float)valuePos).ToArgb());
        }

        static StyleColor GetParentColor(RuleContext context, DynamicColoringOptions coloring, StorageObject obj, CancellationToken token) {
            // Only the first parent that matches the type, name filter and tags is used.
            var userObj = ObjectStoreHelper.FindParents(context.Commands, new[] { obj.Id }, coloring.ParentType, coloring.ParentNameFilter, coloring.ParentTags).FirstOrDefault();
            if (userObj == null) {
                return StyleColor.Invalid;
            }

            var userStyle = context.GetStyle(userObj, token);
            // A parent colour of the track start-node or end-node kind is not inherited; Invalid
            // is returned instead.
            if (userStyle.Color.Kind == StyleColorKind.TrackStartNodeColored ||
                userStyle.Color.Kind == StyleColorKind.TrackEndNodeColored) {
                return StyleColor.Invalid;
            }
            return userStyle.Color;
        }
    }
}

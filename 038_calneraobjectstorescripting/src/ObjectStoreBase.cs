/*
 * Exposes a document's object store to scripts: feature descriptors and per-object feature values,
 * object styles, and style rules. Each public method is published under the name in its
 * ScriptingName attribute, or through the Python body in ScriptingCustomCode. The constructor
 * binds one document, one image and a store choice, then resolves the store factory and the
 * image's scope ID once, and later calls reuse them. Feature reads go through FeatureRegistry and
 * a feature context built per call, while writes to features, styles and rules are wrapped in
 * document commands run by executeCommand. The analysis-store flag both selects the store and
 * keeps those commands out of the document history.
 */
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore.commands;
// using calnera.objectstore.docking; (not in this code base; nothing of it is used here)
// using calnera.objectstore.feature; (not in this code base; nothing of it is used here)
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.scripting.calnera_objects;
using calnera.objectstore.styles;
using calnera.objectstore.styles.commands;
// using calnera.TeltaTec.CS; (not in this code base; nothing of it is used here)
using calnera.units;
using TeltaTec.Scripting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;


namespace calnera.objectstore.scripting
{
    public class ObjectStoreBase
    {
        protected readonly Document m_document;
        protected readonly IImage5D m_image;
        /// <summary>
        /// When true, the analysis-side store is used, and every write command built below runs
        /// with PutIntoHistory false, so script changes there are not added to the document
        /// history.
        /// </summary>
        protected readonly bool m_useAnalysisStore;
        protected readonly IObjectStoreFactory m_factory;
        /// <summary>
        /// Scope of m_image in the store, fetched once in the constructor; every style-rule read
        /// and write below is confined to it.
        /// </summary>
        protected readonly ScopeID m_scopeID;

        /// <summary>
        /// Maps stored feature descriptors to database features and builds the per-value set
        /// commands used by both SetFeatureForObject overloads.
        /// </summary>
        private readonly StoredFeatureHelper m_featureHelper;

        public ObjectStoreBase(Document document, IImage5D image, bool useAnalysisStore)
        {
            m_document = document;
            m_image = image;
            m_useAnalysisStore = useAnalysisStore;
            // The factory must be resolved before the scope lookup below, which opens its commands
            // from it.
            m_factory = DocumentObjectStore.GetStore(m_document, useAnalysisStore);
            m_featureHelper = new StoredFeatureHelper(this);
            // This commands object is opened only for the scope lookup and disposed right after;
            // later methods open their own.
            using (var commands = m_factory.CreateCommands())
            {
                m_scopeID = commands.GetScopeID(image);
            }
        }

        /// <summary>
        /// Builds a schema-only PyFeature with no values. For each of the descriptor's ValueCount
        /// values, it stores the type, the unit name and the value name, keyed by that name. A
        /// value without a measure gets an empty unit string, so values "Area" (measured) and
        /// "Label" (no measure) yield the measure's name and "" as units. Used only by
        /// GetFeatureDescriptors.
        /// </summary>
        private PyFeature CreatePyFeature(IFeatureDescriptor<IFeature> descriptor)
        {
            PyFeature ret = new PyFeature();
            ret.name = descriptor.Name;
            for (var i = 0; i < descriptor.ValueCount; i++ )
            {
                var type = descriptor.GetValueType(i);
                StoredFeatureParameterValue value = new StoredFeatureParameterValue();
                value.DataType = type;
                var m = descriptor.GetValueMeasure(i);
                value.Unit = m !=null ? m.Name : "";
                var name = descriptor.GetValueName(i);
                value.Name = name;
                ret.FeatureDescriptor[name] = value;
            }
            return ret;
        }

        [ScriptingDoc("Returns a feature descriptor."
             + "@@param feature_name: The feature's name."
             + "@@return: Feature descriptor")]
        [ScriptingName("get_feature_descriptor")]
        public PyFeatureDescriptor GetFeatureDescriptor(string feature_name)
        {

            // The lookup's index output is discarded. A name not in the registry gives null, which
            // createPyFeatureDescriptor passes straight back to the script.
            var featureDescriptor = FeatureRegistry.Instance.FindFeatureByName(feature_name, out _);
            return createPyFeatureDescriptor(featureDescriptor);
        }


        /// <summary>
        /// Copies the id, the name and each value's name, type and measure into a
        /// PyFeatureDescriptor, in value-index order. A null descriptor yields null rather than
        /// throwing, which is how unknown names reach scripts.
        /// </summary>
        private PyFeatureDescriptor createPyFeatureDescriptor(IFeatureDescriptor<IFeature> descriptor)
        {
            if (descriptor == null)
            {
                return null;
            }

            var result = new PyFeatureDescriptor();
            result.set_id(descriptor.Id);
            result.set_name(descriptor.Name);

            for (var i = 0; i < descriptor.ValueCount; i++)
            {
                var valueName = descriptor.GetValueName(i);
                var valueMeasure = descriptor.GetValueMeasure(i);
                var valueType = descriptor.GetValueType(i);
                var valueDescriptor = new PyValueDescriptor(valueName, valueType, valueMeasure);
                result.add_value(valueDescriptor);
            }
            return result;
        }

        /// <summary>
        /// Exposed to scripts as get_feature_descriptors, while GetFeatureDescriptors below is
        /// get_all_features. The array is sized from the registry's Count and filled in enumeration
        /// order, with one full descriptor per feature.
        /// </summary>
        [ScriptingDoc("Returns a list of all feature descriptors."
                + "@@return: List of feature descriptors")]
        [ScriptingName("get_feature_descriptors")]
        public PyFeatureDescriptor[] GetFeatureDescriptorsOld()
        {
            var features = FeatureRegistry.Instance.Features;
            var ret = new PyFeatureDescriptor[features.Count];
            int i = 0;
            foreach (var feature in features)
            {
                ret[i] = createPyFeatureDescriptor(feature);
                i++;
            }
            return ret;
        }

        [ScriptingDoc("Returns a feature's value for a specific object."
              + "@@param descriptor: The feature descriptor"
              + "@@param storage_object: The object for which to retrieve the feature value."
              + "@@return: The feature's value for the specified object.")]
        [ScriptingName("get_feature_for_object")]
        public PyFeature GetFeatureForObject(PyFeatureDescriptor descriptor, PyStorageObject storage_object)
        {
            // The descriptor is matched by name, not by id, and the registry's own entry is used.
            // Values come back as bare numbers or strings with no type or unit, unlike the tuple
            // form of get_feature_for_object_new, and this method sets no name on the result.
            long id = storage_object.GetId();
            var innerDescriptor = FeatureRegistry.Instance.FindFeatureByName(descriptor.get_name(), out _);
        
            if (innerDescriptor == null)
            {
                return null;
            }

            // The context is built for this single descriptor and disposed before returning, so
            // the feature must be created and read inside it.
            using (var context = FeatureContextFactory.ForDocument(m_document, m_useAnalysisStore, new[] { innerDescriptor }))
            {
                var feature = innerDescriptor.CreateInstance(context, id, CancellationToken.None);
                if (feature == null)
                {
                    return null;
                }
                else
                {
                    var ret = new PyFeature();
                    for (int i = 0; i < innerDescriptor.ValueCount; i++)
                    {
                        // Id, Int32 and Int64 are all read through GetInt64Value, and String,
                        // Color, Other and Undefined are read as strings. Any other type gets no
                        // entry, so the result can hold fewer keys than ValueCount.
                        switch (innerDescriptor.GetValueType(i))
                        {
                            case ValueDataType.Id:
                            case ValueDataType.Int32:
                            case ValueDataType.Int64:
                                ret[innerDescriptor.GetValueName(i)] = feature.GetInt64Value(i);
                                break;
                            case ValueDataType.Double:
                                ret[innerDescriptor.GetValueName(i)] = feature.GetDoubleValue(i);
                                break;
                            case ValueDataType.String:
                            case ValueDataType.Color:
                            case ValueDataType.Other:
                            case ValueDataType.Undefined:
                                ret[innerDescriptor.GetValueName(i)] = feature.GetStringValue(i);
                                break;
                            default:
                                break;
                        }
                    }

                    return ret;
                }
            }
        }

        [ScriptingDoc("Sets feature values for a specified object."
           + "@@param feature: Feature containing new values"
           + "@@param descriptor: Feature descriptor, describing which value belongs to which feature"
           + "@@param storage_object: The object for which to set the new feature values.")]
        [ScriptingName("set_feature_for_object")]
        public void SetFeatureForObject(PyFeature feature, PyFeatureDescriptor descriptor, PyStorageObject storage_object)
        {
            // Matched by id. A descriptor that isn't a StoredFeatureDescriptor, including none
            // found, throws, so only stored features can be written here.
            var desc = FeatureRegistry.Instance.GetFeatureDescriptor(descriptor.get_id()) as StoredFeatureDescriptor;
            if (desc == null)
            {
                throw new Exception("The feature to be set is not a stored feature. Only stored features are allowed to be overridden.");
            }
            var dbFeature = m_featureHelper.GetDbFeature(desc);

            // Each key/value pair of the script's feature becomes its own set command, built
            // against the stored database feature and executed one at a time.
            foreach (KeyValuePair<string, object> entry in feature.Values)
            {
                var cmd = m_featureHelper.GetSetValueCommand(m_document, dbFeature, storage_object.GetId(), entry.Key, entry.Value);
                cmd.UseAnalysisStore = m_useAnalysisStore;
                // Commands on the analysis store stay out of the document history.
                cmd.PutIntoHistory = !m_useAnalysisStore;
                m_document.executeCommand(cmd);
             }
        }

        /// <summary>
        /// Script name get_all_features. Returns one value-less PyFeature per registered feature,
        /// in registry enumeration order, each built by CreatePyFeature.
        /// </summary>
        [ScriptingDoc("Returns a list of all features.\r\n\r\n@return: List of features")]
        [ScriptingName("get_all_features")]
        public PyFeature[] GetFeatureDescriptors()
        {
            var features = FeatureRegistry.Instance.Features;
            var ret = new PyFeature[features.Count];
            int i = 0;
            foreach (var feature in features)
            {
                ret[i] = CreatePyFeature(feature);
                i++;
            }
            return ret;
        }

        [ScriptingDoc("Returns all features for a specific object.\r\n\r\n@@param feature_names: The features to retrieve\r\n@@param object_id: The object id of the object.\r\n@@return: A list of features")]
        [ScriptingName("get_features_for_object")]
        public PyFeature[] GetFeaturesForObject(string[] feature_names, PyStorageObject storage_object)
        {
            // Descriptors are collected first, so one context covers every requested feature.
            var switchToStore = new List<IFeatureDescriptor<IFeature>>();
            var ret = new List<PyFeature>();
            long id = storage_object.GetId();

            var featureRegitry = FeatureRegistry.Instance;
            foreach (var feature in feature_names)
            {
                int index;
                var descriptor = featureRegitry.FindFeatureByName(feature, out index);
                // One unknown name makes the whole call return null before any context is opened,
                // even if the other names were valid.
                if (descriptor == null)
                {
                    return null;
                }
                switchToStore.Add(descriptor);
            }

            using (var context = FeatureContextFactory.ForDocument(m_document, m_useAnalysisStore, switchToStore.ToArray()))
            {
                foreach (var virtualFeatureDescriptor in switchToStore)
                {
                    var feature = virtualFeatureDescriptor.CreateInstance(context, id, CancellationToken.None);
                    var pyFeature = new PyFeature();
                    pyFeature.name = virtualFeatureDescriptor.Name;
                    // A feature that can't be created for this object still yields an entry with
                    // every value set to null. The result therefore has one PyFeature per
                    // requested name, in request order: for names ["A","B"] where B has no
                    // instance, B comes back with null values.
                    if (feature == null)
                    {
                        for (int j = 0; j < virtualFeatureDescriptor.ValueCount; j++)
                        {
                            pyFeature[virtualFeatureDescriptor.GetValueName(j)] = null;
                        }
                    }else
                    {
                        for (int j = 0; j < virtualFeatureDescriptor.ValueCount; j++)
                        {
                            switch (virtualFeatureDescriptor.GetValueType(j))
                            {
                                case ValueDataType.Id:
                                case ValueDataType.Int32:
                                case ValueDataType.Int64:
                                    // Each value is a (value, type, measure) tuple, so the script
                                    // side gets the unit along with the number; all integer kinds
                                    // are widened to long?.
                                    pyFeature[virtualFeatureDescriptor.GetValueName(j)] = Tuple.Create<long?, ValueDataType, MeasureInfo>(feature.GetInt64Value(j),
                                        virtualFeatureDescriptor.GetValueType(j), virtualFeatureDescriptor.GetValueMeasure(j));
                                    break;
                                case ValueDataType.Double:
                                    pyFeature[virtualFeatureDescriptor.GetValueName(j)] = Tuple.Create<double, ValueDataType, MeasureInfo>(feature.GetDoubleValue(j),
                                        virtualFeatureDescriptor.GetValueType(j), virtualFeatureDescriptor.GetValueMeasure(j));
                                    break;
                                case ValueDataType.String:
                                case ValueDataType.Color:
                                case ValueDataType.Other:
                                case ValueDataType.Undefined:
                                    pyFeature[virtualFeatureDescriptor.GetValueName(j)] = Tuple.Create<string, ValueDataType, MeasureInfo>(feature.GetStringValue(j),
                                        virtualFeatureDescriptor.GetValueType(j), virtualFeatureDescriptor.GetValueMeasure(j));
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    ret.Add(pyFeature);
                }
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Returns a feature for a specific object.
        /// </summary>
        /// <param name="feature_name">The feature's name.</param>
        /// <param name="storage_object">The object for which to retrieve the feature value.</param>
        /// <returns>The feature with all values.</returns>
        [ScriptingDoc("Returns a feature for a specific object.\r\n\r\n@@param feature_name: The feature's name\r\n@@param storage_object: The object for which to retrieve the feature value.\r\n@@return: The feature with all values")]
        [ScriptingName("get_feature_for_object_new")]
        public PyFeature GetFeatureForObject(string feature_name, PyStorageObject storage_object)
        {
            // Same lookup by name as the overload above, but the result's name comes from the
            // argument, a missing instance yields null values instead of a null return, and values
            // are tuples as in GetFeaturesForObject.
            long id = storage_object.GetId();
            var innerDescriptor = FeatureRegistry.Instance.FindFeatureByName(feature_name, out _);

            if (innerDescriptor == null)
            {
                return null;
            }

            using (var context = FeatureContextFactory.ForDocument(m_document, m_useAnalysisStore, new[] { innerDescriptor }))
            {
                var pyFeature = new PyFeature();
                pyFeature.name = feature_name;
                var feature = innerDescriptor.CreateInstance(context, id, CancellationToken.None);
                if (feature == null)
                {
                    for (int i = 0; i < innerDescriptor.ValueCount; i++)
                    {
                        pyFeature[innerDescriptor.GetValueName(i)] = null;
                    }
                }
                else
                {
                    for (int i = 0; i < innerDescriptor.ValueCount; i++)
                    {
                        switch (innerDescriptor.GetValueType(i))
                        {
                            case ValueDataType.Id:
                            case ValueDataType.Int32:
                            case ValueDataType.Int64:
                                pyFeature[innerDescriptor.GetValueName(i)] = Tuple.Create<long?, ValueDataType, MeasureInfo>(feature.GetInt64Value(i),
                                    innerDescriptor.GetValueType(i), innerDescriptor.GetValueMeasure(i));
                                break;
                            case ValueDataType.Double:
                                pyFeature[innerDescriptor.GetValueName(i)] = Tuple.Create<double, ValueDataType, MeasureInfo>(feature.GetDoubleValue(i),
                                    innerDescriptor.GetValueType(i), innerDescriptor.GetValueMeasure(i));
                                break;
                            case ValueDataType.String:
                            case ValueDataType.Color:
                            case ValueDataType.Other:
                            case ValueDataType.Undefined:
                                pyFeature[innerDescriptor.GetValueName(i)] = Tuple.Create<string, ValueDataType, MeasureInfo>(feature.GetStringValue(i),
                                    innerDescriptor.GetValueType(i), innerDescriptor.GetValueMeasure(i));
                                break;
                            default:
                                break;
                        }
                    }
                }

                return pyFeature;
            }
        }

        [ScriptingDoc("Sets feature values for a specified object.\r\n\r\n@@param feature: Feature containing new values\r\n@@param storage_object: The object for which to set the new feature values.")]
        [ScriptingName("set_feature_for_object_new")]
        public void SetFeatureForObject(PyFeature feature, PyStorageObject storage_object)
        {

            // The as cast gives null both when no feature has this name and when the name belongs
            // to a non-stored feature. In either case, a new stored descriptor is built from the
            // PyFeature and registered before any value is written.
            var desc = FeatureRegistry.Instance.FindFeatureByName(feature.name, out _) as StoredFeatureDescriptor;

            if (desc == null)
            {
                desc = new StoredFeatureDescriptor(feature.ToParameter());
                FeatureRegistry.Instance.AddCustomFeature(desc);
            }

            var dbFeature = m_featureHelper.GetDbFeature(desc);


            // A PyFeature with more values than the stored feature defines is rejected before any
            // command runs: 3 values against a stored feature of 2 throws, while 2 or fewer
            // proceed.
            if (feature.Values.Count > dbFeature.Values.Count) {
                throw new Exception("Malformed feature.");
            }


            // As in the other overload, each value is written by its own command.
            foreach (KeyValuePair<string, object> entry in feature.Values)
            {
                var cmd = m_featureHelper.GetSetValueCommand(m_document, dbFeature, storage_object.GetId(), entry.Key, entry.Value);
                cmd.UseAnalysisStore = m_useAnalysisStore;
                cmd.PutIntoHistory = !m_useAnalysisStore;
                m_document.executeCommand(cmd);
            }
        }

        [ScriptingDoc("Removes a stored custom feature."
                        + "@@param feature_name: The name of the feature to be removed."
                        + "@@return: True if feature was removed, False otherwise")]
        public bool remove_feature(string feature_name)
        {

            // Returns false for unknown names, for non-stored features, and for features the
            // registry won't allow to be removed; otherwise it returns RemoveCustomFeature's own
            // result. This method carries no ScriptingName attribute.
            FeatureRegistry featureRegistry = FeatureRegistry.Instance;
            var featureDescriptor = featureRegistry.FindFeatureByName(feature_name, out _) as StoredFeatureDescriptor;
            if (featureDescriptor != null && featureRegistry.CanRemoveCustomFeature(featureDescriptor))
            {
                return featureRegistry.RemoveCustomFeature(featureDescriptor);
            }

            return false;
        }

        [ScriptingDoc("Creates and adds a custom feature to the store."
               + "@@param feature: The new feature to add"
               + "@@return: True if feature was added successfully, False if a feature with the same ID already exists.")]
        [ScriptingName("create_stored_feature")]
        public bool CreateStoredFeature(PyFeatureDescriptor feature)
        {

            // The id check runs first, so a feature whose id already exists returns false even if
            // it has no values; only a new id with zero values throws.
            if (FeatureRegistry.Instance.GetFeatureDescriptor(feature.get_id()) != null)
            {
                return false;
            }

            if (feature.get_values().Length == 0) {
                throw new Exception("Not allowed to create a feature without values.");
            }

            var newFeature = new StoredFeatureDescriptor(feature.ToParameter());
            FeatureRegistry.Instance.AddCustomFeature(newFeature);
            return true;
        }

        [ScriptingDoc("Removes a stored custom feature."
               + "@@param feature: The feature to be removed"
               + "@@return: True if feature was removed, False otherwise")]
        [ScriptingName("remove_stored_feature")]
        public bool RemoveStoreFeature(PyFeatureDescriptor feature)
        {
            // Looked up by id; any removable custom descriptor qualifies, not only stored ones.
            // Returns true once RemoveCustomFeature has been called.
            var descriptor = FeatureRegistry.Instance.GetFeatureDescriptor(feature.get_id());
            if (descriptor != null )
            {
                var customDescriptor = descriptor as ICustomFeatureDescriptor<IFeature>;
                if (customDescriptor != null && FeatureRegistry.Instance.CanRemoveCustomFeature(customDescriptor))
                {
                    FeatureRegistry.Instance.RemoveCustomFeature(customDescriptor);
                    return true;
                }
               
            }

            return false;
        }

        [ScriptingDoc("Returns a list of object styles as json strings for the objects with the given IDs. A single style for each object or None if it doesn't have a style."
                + "@@param object_ids: A list of object IDs"
                + "@@return: List of styles for the requested objects")]
        [ScriptingName("get_objects_style")]
        public string[] GetObjectsStyle(long[] object_ids)
        {
            // Adds one string per entry GetObjectStyles yields, with null where an entry is null,
            // in the order the entries come back.
            using (var commands = m_factory.CreateCommands())
            {
                var ret = new List<string>();
                foreach (var objectStyle in commands.GetObjectStyles(object_ids))
                {
                    ret.Add(objectStyle?.Style);
                }
                return ret.ToArray();
            }
        }

        [ScriptingDoc("Returns a list of effective styles for the objects with the given IDs. One single style per object. "
            + "An effective style is the resulting style by applying all styles for that object according to their order."
            + "@@param object_ids: List of object IDs"
            + "@@return: The effective styles for the requested objects.")]
        [ScriptingName("get_effective_style")]
        public string[] GetEffectiveStyle(long[] object_ids)
        {
            var cancellationToken = CancellationToken.None;
            var ret = new string[object_ids.Length];
            // A fresh style engine is set up per call against this document, image and store.
            // Styles for all ids are fetched in one GetStyles call and then read back by id, so
            // ret[i] matches object_ids[i].
            var styleEngine = ObjectStyleEngineFactory.Create();
            styleEngine.SetSource(m_document, m_image, m_useAnalysisStore);
            using (var context = styleEngine.CreateContext())
            {
                var styleMap = context.GetStyles(object_ids, cancellationToken);
                for (var i = 0; i < object_ids.Length; i++)
                {
                    ret[i] = styleMap[object_ids[i]].ToJson();
                }
            }
            return ret;
        }


        [ScriptingDoc("Sets one single style for all objects with the given IDs."
             + "@@param object_ids: List of object IDs"
             + "@@param object_style: The custom style to be set")]
        [ScriptingName("set_objects_style")]
        public void SetObjectsStyle(long[] object_ids, string object_style)
        {
            // Applies one style string to all the ids in a single command. A false result from
            // executeCommand becomes an exception.
            var cmd = new SetStyleCommand(m_document);
            cmd.SetObjectIds(object_ids);
            cmd.Style = object_style;
            cmd.UseAnalysisStore = m_useAnalysisStore;
            cmd.PutIntoHistory = !m_useAnalysisStore;
            if (!m_document.executeCommand(cmd))
            {
                throw new Exception("Couldn't set the object style.");
            }
        }

        [ScriptingDoc("Deletes any style for the objects with the given IDs from the object store."
            + "@@param object_ids: List of object IDs to be deleted")]
        [ScriptingName("delete_objects_style")]
        public void DeleteObjectsStyle(long[] object_ids)
        {
            // Same command as SetObjectsStyle; setting Style to null is what makes it a delete.
            var cmd = new SetStyleCommand(m_document);
            cmd.SetObjectIds(object_ids);
            cmd.Style = null;
            cmd.UseAnalysisStore = m_useAnalysisStore;
            cmd.PutIntoHistory = !m_useAnalysisStore;
            if (!m_document.executeCommand(cmd))
            {
                throw new Exception("Couldn't delete the object style.");
            }
        }

        /// <summary>
        /// Scripts run the Python in ScriptingCustomCode, not this empty C# body. That Python
        /// requires an int, calls get_style_rules with a one-item list, and returns the first
        /// element or None.
        /// </summary>
        [ScriptingDoc("Returns the style rule with the given ID."
             + "@@param style_id: int; The ID of style rule."
             + "@@return: calnera_objects.StyleRule; The requested style rule")]
        [ScriptingCustomCode("def get_style_rule(self, style_id: int) -> calnera_objects.StyleRule:", @"          
    if type(style_id) is not int:
        raise Exception('Invalid type for style_id. It must be an int value.')

    output = self.get_style_rules([style_id])
    
    if not output:
        return None
    else:
        return output[0]

")]
        public void get_style_rule(long style_id)
        {

        }

        /// <summary>
        /// The Python wrapper turns a range into a list and None into an empty list, rejects other
        /// types, and maps each returned record's Id, Order, TagName and Style onto a
        /// calnera_objects.StyleRule.
        /// </summary>
        [ScriptingDoc("Returns a list of all style rules in this store."
             + "@@param style_rule_ids: Union[None, list, range]; List of ids of style rules"
             + "@@return: list[StyleRule]; List of all style rules")]
        [ScriptingCustomCode("def get_style_rules(self, style_rule_ids: Union[None, list, range] = None) -> [calnera_objects.StyleRule]:", @"            
    if isinstance(style_rule_ids, range):
        ids = list(style_rule_ids)
    elif isinstance(style_rule_ids, list):
        ids = style_rule_ids
    elif style_rule_ids is None:
        ids = []
    else:
        raise Exception(""Invalid style_rule_ids type!"")

    output = CallRemote.call_on_object(self.instance_id, self.TYPENAME, ""get_style_rules"",
                                [ids], check_return_type = list)

    from calnera_objects import StyleRule
    def applyMap(input):
        result = StyleRule()
        result.id = input['Id']
        result.order = input['Order']
        result.tag = input['TagName']
        result.style = input['Style']
        return result
    return list(map(applyMap, output))

")]
        public PyStyleRule[] get_style_rules(long[] ids)
        {
            using (var commands = m_factory.CreateCommands())
            {
                var output = commands.GetScopeStyleRules(m_scopeID).ToArray();
                // An empty id list returns every rule of this image's scope. A non-empty list
                // replaces that with the rules for those ids, dropping null results, so ids [5,
                // 99] where 99 has no rule yield one rule.
                if (ids.Any())
                {
                    output = commands.GetStyleRules(ids).Where(x => x != null).ToArray();
                }
                var result = new PyStyleRule[output.Length];
                for (int i = 0; i < output.Length; i++)
                {
                    // A rule without a tag gets a null TagName.
                    result[i] = new PyStyleRule
                    {
                        Id = output[i].Id,
                        Order = output[i].Order,
                        TagName = output[i].Tag?.Name,
                        Style = output[i].Style,
                    };
                }
                return result;
            }
        }

        /// <summary>
        /// As with get_style_rule, the Python body does the work: it checks the type, calls
        /// add_style_rules with a one-item list, and returns the first id or None.
        /// </summary>
        [ScriptingDoc("Adds a new style rule to the object store for the objects with the specific tags and returns the ID for the newly created style rule."
             + "@@param style_rule: StyleRule; The style rule to be added"
             + "@@return: int; The id of the newly created style rule")]
        [ScriptingCustomCode("def add_style_rule(self, style_rule: calnera_objects.StyleRule) -> int:", @"          
    if not isinstance(style_rule, calnera_objects.StyleRule):
        raise Exception('Invalid type for style_rule. It must be an calnera_objects.StyleRule object.')

    output = self.add_style_rules([style_rule])
  
    if not output:
        return None
    else:
        return output[0]

")]
        public void add_style_rule(PyStyleRule style_rule)
        {

        }

        [ScriptingDoc("Adds new style rules to the object store for objects with the specific tags and returns the list of IDs for the newly created style rules."
            + "@@param style_rules: List of style rules to be added"
            + "@@return: List of IDs for the newly created style rules")]
        [ScriptingName("add_style_rules")]
        public long[] AddStyleRules(PyStyleRule[] style_rules)
        {
            // Each rule is converted with id 0, that is as a new rule in this scope, and wrapped
            // as a create-or-update entry. The returned ids are read from these entries after the
            // command has run, in input order.
            var ruleEntries = style_rules.Select(x => UpdateRuleEntry.CreateOrUpdate(x.ToStyleRule(m_scopeID, 0))).ToArray();
            var cmd = new UpdateRuleCommand(m_document, m_scopeID, ruleEntries, false);
            cmd.UseAnalysisStore = m_useAnalysisStore;
            cmd.PutIntoHistory = !m_useAnalysisStore;

            // All rules go through one command; if it fails, an exception is raised and no ids are
            // returned.
            if (!m_document.executeCommand(cmd))
            {
                throw new Exception("Couldn't add style rules.");
            }
            return ruleEntries.Select(x => x.Rule.Id).ToArray();
        }

        [ScriptingDoc("Updates an existing style rule with a new/modified style or raises and error if it fails."
             + "@@param style_rule: The style rule to be updated.")]
        [ScriptingName("update_style_rule")]
        public void UpdateStyleRule(PyStyleRule style_rule)
        {
            // Wraps the single rule in an array, so it takes the same command path as a batch
            // update.
            var cmd = new PyStyleRule[] { style_rule };
            UpdateStyleRules(cmd);
        }

        [ScriptingDoc("Updates a list of existing style rules with a new/modified style, order or tag, or raises an error if it fails."
            + "@@param style_rules: List of style rules to be updated")]
        [ScriptingName("update_style_rules")]
        public void UpdateStyleRules(PyStyleRule[] style_rules)
        {
            // Unlike AddStyleRules, each rule keeps its own Id, so the entry targets that rule
            // within this image's scope.
            var ruleEntries = style_rules.Select(x => UpdateRuleEntry.CreateOrUpdate(x.ToStyleRule(m_scopeID, x.Id))).ToArray();
            var cmd = new UpdateRuleCommand(m_document, m_scopeID, ruleEntries, false);
            cmd.UseAnalysisStore = m_useAnalysisStore;
            cmd.PutIntoHistory = !m_useAnalysisStore;

            if (!m_document.executeCommand(cmd))
            {
                throw new Exception("Couldn't update style rules.");
            }
        }

        [ScriptingDoc("Deletes the style rule with the given ID from the object store."
             + "@@param style_rule_id: The ID of the style rule to be removed.")]
        [ScriptingName("delete_style_rule")]
        public void RemoveStyleRule(long style_rule_id)
        {
            // Deletion is a single Remove entry in the same UpdateRuleCommand used for adds and
            // updates.
            var ruleEntries = new UpdateRuleEntry[] { UpdateRuleEntry.Remove(style_rule_id) };
            var cmd = new UpdateRuleCommand(m_document, m_scopeID, ruleEntries, false);
            cmd.UseAnalysisStore = m_useAnalysisStore;
            cmd.PutIntoHistory = !m_useAnalysisStore;

            if (!m_document.executeCommand(cmd))
            {
                throw new Exception("Couldn't delete syle rules.");
            }
        }

        /// <summary>
        /// Each call asks the constructor's factory for a store; this class keeps no reference to
        /// it.
        /// </summary>
        internal IObjectStore CreateObjectStore()
        {
            return m_factory.CreateStore();
        }

        /// <summary>
        /// Loads one object through the caller's open commands, which the caller disposes, and
        /// wraps it for scripts; returns null if no object has this id. Tags are always loaded,
        /// geometries only when withGeometry is true, and track and trace objects also get their
        /// layouts. All of this is attached before wrapping, so the script object is created from
        /// the fully loaded storage object.
        /// </summary>
        protected PyStorageObject InternalGetObject(IObjectStoreCommands commands, long id, bool withGeometry)
        {
            var storageObject = commands.GetObject(id);
            if (storageObject == null)
            {
                return null;
            }
            storageObject.Tags = commands.GetTags(storageObject.Id).ToList();
            if (withGeometry)
            {
                storageObject.Geometries = commands.GetGeometry(storageObject.Id).ToList();
            }
            var t = storageObject as TrackObject;
            if (t != null)
            {
                t.Layout = commands.GetTrackLayout(t.Id);
            }
            var to = storageObject as TraceObject;
            if (to != null)
            {
                to.Layout = commands.GetTraceLayout(to.Id);
            }
            var ret = PythonObjectFactory.CreateScriptObject(storageObject);

            // A wrapper that is a ScriptTrack gets Cleanup called right after it is created.
            var trackObj = ret as ScriptTrack;
            if (trackObj != null)
            {
                trackObj.Cleanup();
            }

            // Child ids are fetched only for wrappers that allow children, and they are looked up
            // by the id argument.
            if (ret.ChildrenAllowed)
            {
                var children = commands.GetChildrenIds(id).ToArray();
                ret.InternalSetChildren(children);
            }

            return ret;
        }
    }
}

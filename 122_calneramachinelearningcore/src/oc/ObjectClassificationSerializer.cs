/*
 * Converts object-classification configurations to and from XML, and saves or loads feature-set
 * and bundle lists in data-path files. A configuration is an oc_training element whose attributes
 * hold scalar settings and whose children hold the classes, a feature-set bundle and the
 * classifier's own state. Reading takes the classes, then the bundle (or a bare feature_config
 * matched against bundles.xml), then hands oc_config to the configuration, while writing follows
 * the same order but always emits a bundle. Templates expand through the global FeatureRegistry by
 * channel count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using calnera.objectstore.features;

namespace calnera.machinelearning.core.oc;

public class ObjectClassificationSerializer : ISerializer
{
    public static readonly string METADATA_CLASSIFIER_TAG = "ObjectClassificationConfiguration";
    public static readonly string METADATA_ACTIVE_TAG = "ObjectClassificationCurrentConfiguration";
    public string ClassifierTag => METADATA_CLASSIFIER_TAG;

    public string ActiveClassifierTag => METADATA_ACTIVE_TAG;

    public IConfiguration GetConfiguration(XmlDocument xmlDocument) => DeserializeConfiguration(xmlDocument);

    public static ObjectClassificationConfiguration DeserializeConfiguration(XmlDocument xmlDocument)
    {
        try
        {
            // Only the first oc_training element anywhere in the document is read; with none, the
            // as-cast gives null and the internal reader returns null, and a null document throws
            // inside the try and also ends as null.
            return DeserializeConfigurationInternal(xmlDocument.GetElementsByTagName("oc_training").Item(0) as XmlElement);
        }
        catch
        {
            // Every failure, such as an unparsable object id or a missing classes_config, surfaces
            // only as null, so callers cannot tell an absent configuration from a broken one.
            return null;
        }
    }

    public static ObjectClassificationConfiguration DeserializeConfiguration(XmlElement training)
    {
        try
        {
            return DeserializeConfigurationInternal(training);
        }
        catch
        {
            return null;
        }
    }

    private static ObjectClassificationConfiguration DeserializeConfigurationInternal(XmlElement training)
    {
        ObjectClassificationConfiguration config = new();
        if (training == null)
        {
            return null;
        }
        config.Name = training.GetAttribute("name");
        config.FailureProbability = training.GetAttribute("failure_probability");
        config.ImageSet = training.GetAttribute("imageset");
        // If channel_count is missing or not an integer, ChannelCount keeps its default and the
        // local channelCount is 0, which is still passed on, so templates then expand to nothing
        // through Take(0).
        if (int.TryParse(training.GetAttribute("channel_count"), out int channelCount))
        {
            config.ChannelCount = channelCount;
        }
        if (bool.TryParse(training.GetAttribute("trained"), out bool trained))
        {
            config.IsTrained = trained;
        }
        // classes_config is effectively required: when it is absent, the null node throws inside
        // DeserializeObjectClassificationClasses and the entry points return null.
        XmlNode classesNode = training.GetElementsByTagName("classes_config").Item(0);
        config.ObjectClassificationClasses = DeserializeObjectClassificationClasses(classesNode);

        XmlElement bundleNode = training.GetElementsByTagName("bundle").Item(0) as XmlElement;
        XmlElement featureNode = training.GetElementsByTagName("feature_config").Item(0) as XmlElement;
        // An embedded bundle takes precedence over feature_config; with neither, the configuration
        // is rejected as null.
        if (bundleNode != null)
        {
            config.Bundle = DeserializeBundle(bundleNode, channelCount);
        }
        else if (featureNode != null)
        {
            // For a lone feature set, look for a same-named bundle in bundles.xml, read with this
            // channel count so its templates expand the same way.
            var definedBundles = LoadBundlesFromXML("bundles.xml", channelCount);
            var featureSet = DeserializeFeatureSet(featureNode, channelCount);
            if (definedBundles.Any(b => b.Name == featureSet.Name))
            {
                // The first name match wins; it is a fresh instance read from the file, so the
                // changes below do not alter bundles.xml.
                config.Bundle = definedBundles.First(b => b.Name == featureSet.Name);
                // For the Custom bundle, the file's feature sets are replaced by the single set
                // stored in this configuration.
                if (featureSet.Name == "Custom")
                {
                    config.Bundle.FeatureSets.Clear();
                    config.Bundle.FeatureSets.Add(featureSet);
                }
            }
            else
            {
                // An unknown name gets a new bundle around the feature set, with a Guid that
                // differs on every load until the configuration is saved with a bundle element.
                config.Bundle = new FeatureSetBundle(Guid.NewGuid())
                {
                    Name = featureSet.Name,
                };
                config.Bundle.FeatureSets.Add(featureSet);
            }
        }
        else
        {
            return null;
        }

        XmlNode ocConfigNode = training.GetElementsByTagName("oc_config").Item(0);
        // The classifier state is rebuilt last by the configuration itself; an absent or
        // non-element oc_config is passed as null.
        config.ObjectClassification = config.Deserialize(ocConfigNode as XmlElement);
        return config;
    }

    private static List<ObjectClass> DeserializeObjectClassificationClasses(XmlNode node)
    {
        List<ObjectClass> retval = [];
        foreach (XmlElement classNode in node.SelectNodes("descendant::class"))
        {
            // A missing or malformed id gets a fresh Guid, so that class has a different id on
            // each load.
            ObjectClass objectClass = new ObjectClass(Guid.TryParse(classNode.GetAttribute("id"), out var guid) ? guid : Guid.NewGuid());
            objectClass.Name = classNode.GetAttribute("name");
            if (int.TryParse(classNode.GetAttribute("color"), out int color))
            {
                objectClass.Color = color;
            }
            if (bool.TryParse(classNode.GetAttribute("isActive"), out bool isActive))
            {
                objectClass.IsActive = isActive;
            }

            Dictionary<string, List<long>> objectsByImageSet = [];
            foreach (XmlElement imageSetNode in classNode.SelectNodes("descendant::imageset"))
            {
                string imageSetName = imageSetNode.GetAttribute("name");
                List<long> objects = [];
                foreach (XmlElement objNode in imageSetNode.SelectNodes("descendant::object"))
                {
                    // long.Parse throws on empty or non-numeric text, which aborts the whole
                    // configuration load through the outer catch.
                    objects.Add(long.Parse(objNode.InnerText));
                }
                // Image sets repeating a name overwrite each other, so only the last list is kept.
                objectsByImageSet[imageSetName] = objects;
            }
            objectClass.Objects = objectsByImageSet;

            retval.Add(objectClass);
        }
        return retval;
    }

    /// <summary>
    /// Unlike DeserializeConfiguration, this public method lets exceptions propagate; feature_set
    /// elements are gathered at any depth in document order.
    /// </summary>
    public static FeatureSetBundle DeserializeBundle(XmlElement node, int channelCount)
    {
        FeatureSetBundle bundle = new FeatureSetBundle(Guid.TryParse(node.GetAttribute("id"), out var guid) ? guid : Guid.NewGuid());
        bundle.Name = node.GetAttribute("name");
        foreach (XmlElement featureSetNode in node.GetElementsByTagName("feature_set"))
        {
            bundle.FeatureSets.Add(DeserializeFeatureSet(featureSetNode, channelCount));
        }
        return bundle;
    }

    private static FeatureSet DeserializeFeatureSet(XmlElement node, int channelCount)
    {
        FeatureSet featureSet = new FeatureSet(node.GetAttribute("name"));
        List<Feature> newFeatures = [];
        foreach (XmlElement featureNode in node.SelectNodes("descendant::feature"))
        {
            newFeatures.Add(DeserializeFeature(featureNode));
        }
        // Templates are expanded for the current channel count
        foreach (XmlElement featureNode in node.SelectNodes("descendant::template"))
        {
            string id = featureNode.GetAttribute("id");
            if (int.TryParse(featureNode.GetAttribute("value_index"), out int index))
            {
                // Substring match on descriptor ids in registry order, capped by channel count:
                // with channelCount 3 and five matches, only the first three become features, all
                // sharing the template's value_index.
                var descriptors = FeatureRegistry.Instance.Features.Where(f => f.Id.Contains(id)).Take(channelCount);
                foreach (var descriptor in descriptors)
                {
                    // Expanded features set only FeatureDescriptor, and SerializeFeatureSet writes
                    // the descriptor's id, so a saved set lists them as plain feature elements, no
                    // longer as a template.
                    var feature = new Feature
                    {
                        FeatureDescriptor = descriptor,
                        ValueIndex = index,
                    };
                    newFeatures.Add(feature);
                }
            }
        }
        featureSet.Features = newFeatures;
        return featureSet;
    }

    private static Feature DeserializeFeature(XmlElement node)
    {
        Feature feature = new Feature();
        if (int.TryParse(node.GetAttribute("value_index"), out int index))
        {
            feature.ValueIndex = index;
        }
        // The raw id is kept even when the lookup finds no descriptor, so SerializeFeatureSet can
        // still write it back.
        feature.Id = node.GetAttribute("id");
        feature.FeatureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(feature.Id);
        return feature;
    }

    public static XmlDocument SerializeConfiguration(ObjectClassificationConfiguration config)
    {
        XmlDocument document = new();
        XmlElement trainingNode = document.CreateElement("oc_training");
        document.AppendChild(trainingNode);

        SerializeConfiguration(trainingNode, config);

        return document;
    }

    /// <summary>
    /// Uses the names the reader expects, always as a bundle element, so a configuration loaded
    /// from feature_config is saved in bundle form; Bundle, ObjectClassificationClasses and
    /// ObjectClassification must be non-null, as nothing here catches.
    /// </summary>
    public static void SerializeConfiguration(XmlElement parent, ObjectClassificationConfiguration config)
    {
        parent.SetAttribute("name", config.Name);
        parent.SetAttribute("failure_probability", config.FailureProbability);
        parent.SetAttribute("imageset", config.ImageSet);
        parent.SetAttribute("trained", config.IsTrained.ToString());
        parent.SetAttribute("channel_count", config.ChannelCount.ToString());

        XmlElement classesNode = parent.OwnerDocument.CreateElement("classes_config");
        SerializeObjectClassificationClasses(classesNode, config.ObjectClassificationClasses);
        parent.AppendChild(classesNode);

        XmlElement bundleNode = parent.OwnerDocument.CreateElement("bundle");
        SerializeBundle(bundleNode, config.Bundle);
        parent.AppendChild(bundleNode);

        XmlElement ocConfigNode = parent.OwnerDocument.CreateElement("oc_config");
        // The classifier writes its own state into oc_config; on load the configuration's
        // Deserialize reads that element.
        config.ObjectClassification.Serialize(ocConfigNode);
        parent.AppendChild(ocConfigNode);
    }

    private static void SerializeObjectClassificationClasses(XmlElement node, List<ObjectClass> classes)
    {
        // Each class becomes class, imageset and object elements, the nesting the reader's
        // descendant queries walk.
        foreach (ObjectClass objectClass in classes)
        {
            XmlElement classNode = node.OwnerDocument.CreateElement("class");
            classNode.SetAttribute("id", objectClass.Id.ToString());
            classNode.SetAttribute("name", objectClass.Name);
            classNode.SetAttribute("color", objectClass.Color.ToString());
            classNode.SetAttribute("isActive", objectClass.IsActive.ToString());
            // Store objects by imageset
            foreach (KeyValuePair<string,List<long>> imageSetSegments in objectClass.Objects)
            {
                XmlElement imageSetNode = node.OwnerDocument.CreateElement("imageset");
                imageSetNode.SetAttribute("name", imageSetSegments.Key);
                foreach (long obj in imageSetSegments.Value)
                {
                    XmlElement objNode = node.OwnerDocument.CreateElement("object");
                    objNode.InnerText = obj.ToString();
                    imageSetNode.AppendChild(objNode);
                }
                classNode.AppendChild(imageSetNode);
            }

            node.AppendChild(classNode);
        }
    }

    public static void SerializeBundle(XmlElement node, FeatureSetBundle bundle)
    {
        node.SetAttribute("id", bundle.Id.ToString());
        node.SetAttribute("name", bundle.Name);
        node.SetAttribute("type", bundle.LegacyObjectType().ToString());

        foreach (FeatureSet featureSet in bundle.FeatureSets)
        {
            XmlElement featureSetNode = node.OwnerDocument.CreateElement("feature_set");
            SerializeFeatureSet(featureSetNode, featureSet);
            node.AppendChild(featureSetNode);
        }
    }

    private static void SerializeFeatureSet(XmlElement node, FeatureSet featureSet)
    {
        node.SetAttribute("name", featureSet.Name);
        node.SetAttribute("object_type", featureSet.LegacyObjectType().ToString());
        foreach (Feature feature in featureSet.Features)
        {
            XmlElement featureNode = node.OwnerDocument.CreateElement("feature");
            // Falls back to the stored Id when no descriptor was resolved, so unresolved features
            // survive a load and save.
            featureNode.SetAttribute("id", feature.FeatureDescriptor?.Id ?? feature.Id);
            featureNode.SetAttribute("value_index", feature.ValueIndex.ToString());
            node.AppendChild(featureNode);
        }
    }

    /// <summary>
    /// Appends one feature_set, creating the file with a feature_sets root if absent; an existing
    /// file must have feature_sets as its root, or root is null and AppendChild throws, and
    /// repeated calls add duplicates.
    /// </summary>
    public static void AddFeatureSetToXML(string path, FeatureSet featureSet)
    {
        path = Browser.LocationService.ResolveDataPath(path);
        XmlDocument document = new();
        XmlNode root;
        if (System.IO.File.Exists(path))
        {
            document.Load(path);
            root = document.SelectSingleNode("feature_sets");
        }
        else
        {
            root = document.CreateElement("feature_sets");
            document.AppendChild(root);
        }
        XmlElement node = document.CreateElement("feature_set");
        SerializeFeatureSet(node, featureSet);
        root.AppendChild(node);
        document.Save(path);
    }

    /// <summary>
    /// Replaces the whole file with exactly the given sets; an empty sequence writes an empty root.
    /// </summary>
    public static void SaveFeatureSetsToXML(string path, IEnumerable<FeatureSet> featureSets)
    {
        path = Browser.LocationService.ResolveDataPath(path);
        XmlDocument document = new();
        XmlElement root = document.CreateElement("feature_sets");
        document.AppendChild(root);

        foreach (FeatureSet featureSet in featureSets)
        {
            XmlElement node = document.CreateElement("feature_set");
            SerializeFeatureSet(node, featureSet);
            root.AppendChild(node);
        }

        document.Save(path);
    }

    public static void SaveBundlesToXML(string path, IEnumerable<FeatureSetBundle> bundles)
    {
        path = Browser.LocationService.ResolveDataPath(path);
        XmlDocument document = new();
        XmlElement root = document.CreateElement("bundles");
        document.AppendChild(root);

        foreach (FeatureSetBundle bundle in bundles)
        {
            XmlElement node = document.CreateElement("bundle");
            SerializeBundle(node, bundle);
            root.AppendChild(node);
        }

        document.Save(path);
    }

    /// <summary>
    /// Unlike the other loaders, this takes XML text rather than a path.
    /// </summary>
    public static List<FeatureSet> LoadFeatureSetsFromXML(string xml, int channelCount)
    {
        List<FeatureSet> retval = [];

        XmlDocument document = new();
        document.LoadXml(xml);
        // Every child of feature_sets must be an element, since foreach casts each node to
        // XmlElement and a comment node there throws.
        foreach (XmlElement featureSetNode in document.SelectSingleNode("feature_sets").ChildNodes)
        {
            retval.Add(DeserializeFeatureSet(featureSetNode, channelCount));
        }
        return retval;
    }

    public static IEnumerable<FeatureSetBundle> LoadBundlesFromXML(string path, int channelCount)
    {
        path = Browser.LocationService.ResolveDataPath(path);
        List<FeatureSetBundle> retval = [];

        // A missing file yields an empty list, which in the configuration fallback means no name
        // matches and a new bundle is built.
        if (System.IO.File.Exists(path))
        {
            XmlDocument document = new();
            document.Load(path);
            foreach (XmlElement bundleNode in document.SelectSingleNode("bundles").ChildNodes)
            {
                retval.Add(DeserializeBundle(bundleNode, channelCount));
            }
        }
        return retval;
    }
}

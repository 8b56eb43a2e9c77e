/*
 * Decides whether a pipeline needs a given minimum reader version. GetVersion walks the pipeline
 * items in order and returns the subclass's fixed version at the first item the subclass's
 * RequiresReadVersion accepts, or null if none does. Subclasses reuse two helpers. ContainsFeature
 * checks whether an operation references feature members listed in three tables: exact feature
 * ids, id patterns, and factory ids of custom features. GetOperationSettings pulls an operation's
 * JSON settings out of the pipeline XML. A null member set in any table means every member of that
 * feature matches.
 */
using calnera.analysis.core;
using calnera.objectstore.features;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace calnera.analysis.xml.readversions
{
    internal abstract class ReadVersionExtractorBase : IReadVersionExtractor
    {
        private readonly Version m_requiredReadVersion;

        protected abstract bool RequiresReadVersion(OperationAdapter adapter, XmlElement pipelineElement);

        protected ReadVersionExtractorBase(Version requiredReadVersion)
        {
            m_requiredReadVersion = requiredReadVersion;
        }

        /// <summary>
        /// A null result means this extractor sets no requirement, and the loop stops at the first
        /// item that needs the version.
        /// </summary>
        public virtual Version GetVersion(Pipeline pipeline, XmlElement pipelineElement)
        {
            foreach (var item in pipeline.Items)
            {
                if (RequiresReadVersion(item, pipelineElement))
                    return m_requiredReadVersion;
            }
            return null;
        }

        /// <summary>
        /// Only operations implementing one of the two reference interfaces are inspected; all
        /// others return false. Because of the else-if, an operation implementing both has only its
        /// value references examined.
        /// </summary>
        protected static bool ContainsFeature(Operation operation,
            Dictionary<string, ISet<string>> newObjectFeatures,
            Dictionary<Regex, ISet<string>> newParametrizedObjectFeatures,
            Dictionary<string, ISet<string>> newFactoryBasedObjectFeatures)
        {
            if (operation is IFeatureValueReferenceOperation featureValueReferenceContainer)
            {
                foreach (var featureValueReference in featureValueReferenceContainer.GetFeatureReferences())
                {
                    var descriptor = FeatureRegistry.Instance.GetFeatureDescriptor(featureValueReference.FeatureId);
                    // Unknown feature ids and value indexes outside 0 to ValueCount-1 are skipped
                    // rather than raising. With ValueCount 3, only indexes 0, 1 and 2 are turned
                    // into member names.
                    if (descriptor != null && featureValueReference.ValueIndex >= 0 && featureValueReference.ValueIndex < descriptor.ValueCount)
                    {
                        var memberName = descriptor.GetMemberName(featureValueReference.ValueIndex);
                        if (ContainsFeature(descriptor, memberName, newObjectFeatures, newParametrizedObjectFeatures, newFactoryBasedObjectFeatures))
                            return true;
                    }
                }
            }
            else if (operation is IFeatureMemberReferenceOperation featureMemberReferenceContainer)
            {
                foreach (var memberReference in featureMemberReferenceContainer.GetFeatureMemberReferences())
                {
                    var feature = FeatureRegistry.Instance.GetFeatureDescriptor(memberReference.FeatureDescriptorId);
                    if (feature != null && ContainsFeature(feature, memberReference.FeatureMemberName, newObjectFeatures, newParametrizedObjectFeatures, newFactoryBasedObjectFeatures))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The checks run in order: exact id, then each pattern, then the factory id for custom
        /// descriptors, then recursion into member dependencies. A derived feature therefore counts
        /// as new when any member it depends on is new. A null set accepts any member name. For
        /// example, holes/Percentage matches an entry holding {"Percentage"}, but holes/Area
        /// matches only through a pattern or a dependency.
        /// </summary>
        protected static bool ContainsFeature(IFeatureDescriptor<IFeature> feature, string memberName,
            Dictionary<string, ISet<string>> newObjectFeatures,
            Dictionary<Regex, ISet<string>> newParametrizedObjectFeatures,
            Dictionary<string, ISet<string>> newFactoryBasedObjectFeatures)
        {
            if (newObjectFeatures.TryGetValue(feature.Id, out var dictFeatureMemberNames))
            {
                if (dictFeatureMemberNames == null || dictFeatureMemberNames.Contains(memberName))
                    return true;
            }

            foreach (var kvp in newParametrizedObjectFeatures)
            {
                var regex = kvp.Key;
                var regExFeatureMemberNames = kvp.Value;
                // IsMatch finds a match anywhere in the id unless the pattern is anchored.
                if (regex.IsMatch(feature.Id))
                {
                    if (regExFeatureMemberNames == null || regExFeatureMemberNames.Contains(memberName))
                        return true;
                }
            }

            if (feature is ICustomFeatureDescriptor<IFeature> customFeature &&
                newFactoryBasedObjectFeatures.TryGetValue(customFeature.FactoryID, out var factoryFeatureMemberNames))
            {
                if (factoryFeatureMemberNames == null || factoryFeatureMemberNames.Contains(memberName))
                    return true;
            }

            if (feature is IDependentFeatureDescriptor<IFeature> dependentFeature)
            {
                foreach (var (dependencyDescriptor, dependencyMemberName) in dependentFeature.MemberDependencies)
                {
                    if (ContainsFeature(dependencyDescriptor, dependencyMemberName, newObjectFeatures, newParametrizedObjectFeatures, newFactoryBasedObjectFeatures))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Looks up the operation element whose id attribute equals id and parses the text of its
        /// settings child. A missing element, a missing settings node or unparsable text all yield
        /// an empty JObject, so callers can index it directly and get null for absent keys. The id
        /// is placed between double quotes inside the XPath.
        /// </summary>
        protected static JObject GetOperationSettings(XmlElement pipelineElement, string id)
        {
            var xmlNode = pipelineElement.SelectSingleNode($"operations/operation[@id=\"{id}\"]")?.SelectSingleNode("settings");
            JObject operationSettings = null;
            if (xmlNode != null)
            {
                try
                {
                    operationSettings = JObject.Parse(xmlNode.InnerText);
                }
                catch
                {
                    // can ignore 
                }
            }
            return operationSettings ?? new JObject();
        }
    }
}

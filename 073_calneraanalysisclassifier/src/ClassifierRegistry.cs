/*
 * Keeps one process-wide table of classifier feature descriptors, keyed by identifier and filled
 * when the class is first used. The private constructor passes each built-in feature type through
 * RegisterClassifierFeature(Type). That overload checks the type, turns it into a descriptor via
 * ClassifierFeatureDescriptor.CreateFromType and hands it to the descriptor overload, which stores
 * it. Callers look features up by identifier, or by group. A group that is a key of
 * SingleFeatureGroups also pulls in the one feature named there.
 */
using System;
using System.Collections.Generic;
using calnera.ImageAbstraction;

namespace calnera.analysis.classifier
{
	public class ClassifierRegistry
	{
		/// <summary>
		/// Created eagerly with the class, so all built-in features are registered before Instance
		/// is first read.
		/// </summary>
		private static ClassifierRegistry m_instance = new ClassifierRegistry();

		private Dictionary<string, ClassifierFeatureDescriptor> m_classifierFeatureMap;

		public static ClassifierRegistry Instance
		{ 
			get { return m_instance; }
		}

		public System.Collections.Generic.ICollection<ClassifierFeatureDescriptor> ClassifierFeatures
		{
			// Returns the dictionary's live value collection, so features registered later also
			// appear in a collection already handed out.
			get { return m_classifierFeatureMap.Values; }
		}

		public ClassifierFeatureDescriptor GetClassifierFeatureDescriptor(string name)
		{

			// An unknown name gives null rather than an exception; a null name makes TryGetValue
			// throw ArgumentNullException.
			if (m_classifierFeatureMap.TryGetValue(name, out ClassifierFeatureDescriptor descriptor))
			{
				return descriptor;
			}
			return null;
		}

		/// <summary>
		/// The groups that name one feature each, and the identifier of that feature.
		/// </summary>
		private static readonly Dictionary<ClassifierFeatureGroup, string> SingleFeatureGroups = new Dictionary<ClassifierFeatureGroup, string>
		{
			{ ClassifierFeatureGroup.GaussianSmoothing, "calnera.analysis.classifier.GaussianSmoothing" },
			{ ClassifierFeatureGroup.HessianOfGaussianEigenvalues, "calnera.analysis.classifier.HessianOfGaussianEigenvalues" },
			{ ClassifierFeatureGroup.GaussianGradientMagnitude, "calnera.analysis.classifier.GaussianGradientMagnitude" },
			{ ClassifierFeatureGroup.DifferenceOfGaussian, "calnera.analysis.classifier.DifferenceOfGaussians" },
		};

		public System.Collections.Generic.ICollection<ClassifierFeatureDescriptor> GetClassifierFeaturesByGroup(ClassifierFeatureGroup group)
		{
			List<ClassifierFeatureDescriptor> opDescriptors = new List<ClassifierFeatureDescriptor>();
			foreach (ClassifierFeatureDescriptor descriptor in ClassifierFeatures)
			{
				// A descriptor matches either by its own Group or, when the requested group is a
				// key of SingleFeatureGroups, by carrying that key's identifier. For example,
				// asking for DifferenceOfGaussian also returns the descriptor registered as
				// "calnera.analysis.classifier.DifferenceOfGaussians".
				if (descriptor.Group == group || (SingleFeatureGroups.TryGetValue(group, out string identifier) && descriptor.Identifier == identifier))
				{
					opDescriptors.Add(descriptor);
				}
			}
			return opDescriptors;
		}

		public void RegisterClassifierFeature(ClassifierFeatureDescriptor descriptor)
		{
			if (descriptor == null)
			{
				return;
			}
			// Indexer assignment replaces any descriptor already stored under the same identifier
			// instead of throwing on the duplicate.
			m_classifierFeatureMap[descriptor.Identifier] = descriptor;
		}

		public void RegisterClassifierFeature(Type type)
		{
			// Only proper subclasses pass; ClassifierFeature itself fails IsSubclassOf, as does
			// any unrelated type.
			if( type == null || !type.IsSubclassOf( typeof(ClassifierFeature) ) )
				throw new ArgumentException("invalid operation type");

			RegisterClassifierFeature( ClassifierFeatureDescriptor.CreateFromType(type));
		}

		private ClassifierRegistry()
		{
			m_classifierFeatureMap = new Dictionary<string, ClassifierFeatureDescriptor>();
			
			RegisterClassifierFeature(typeof(DifferenceOfGaussianFeature));
			RegisterClassifierFeature(typeof(GaussianGradientMagnitudeFeature));
			RegisterClassifierFeature(typeof(GaussianSmoothingFeature));
			RegisterClassifierFeature(typeof(HessianOfGaussianEigenvaluesFeature));
			RegisterClassifierFeature(typeof(HessianOfGaussianFeature));
			RegisterClassifierFeature(typeof(LaplacianOfGaussianFeature));
			RegisterClassifierFeature(typeof(StructureTensorEigenvaluesFeature));
			RegisterClassifierFeature(typeof(StructureTensorFeature));		
		}
	}

}

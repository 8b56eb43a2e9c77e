/*
 * Registers the neuron and spine feature descriptors with a feature registry, creating one new
 * descriptor instance for each of the ten features.
 */
using calnera.objectstore.features;
using System;
using System.Linq;
using calnera.units;
using calnera.objectstore.trace;
using calnera.analysis.features.neuron;

namespace calnera.objectstore.featureprovider
{
    internal static class NeuronFeatures
    {
        /// <summary>
        /// Each call creates fresh descriptors, so calling it twice on the same registry hands it a
        /// second instance of every descriptor; how duplicates are treated is up to the registry.
        /// </summary>
        public static void RegisterAll( FeatureRegistry featureRegistry )
        {
            featureRegistry.RegisterFeature( new NeuronComponentsFeatureDescriptor() );
            featureRegistry.RegisterFeature( new NeuronComponentsAdvancedFeatureDescriptor() );


            featureRegistry.RegisterFeature( new NeuronStructureFeatureDescriptor() );
            featureRegistry.RegisterFeature( new NeuronVolumeFeatureDescriptor() );
            featureRegistry.RegisterFeature( new NeuronCenterFeatureDescriptor() );

            featureRegistry.RegisterFeature( new SpineCountFeatureDescriptor() );
            featureRegistry.RegisterFeature( new SpineLengthFeatureDescriptor() );
            featureRegistry.RegisterFeature( new SpineNeckStatisticsFeatureDescriptor() );
            featureRegistry.RegisterFeature( new SpineHeadStatisticsFeatureDescriptor() );
            featureRegistry.RegisterFeature( new SpineGeometricHeadStatisticsFeatureDescriptor() );

        }

    }
}

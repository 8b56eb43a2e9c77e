/*
 * Holds what classification needs: the feature bundle, the class list, channel count, training
 * state and the classifier, wrapped in a private adapter over the vigra-backed
 * ObjectClassification. The copy constructor keeps the source's settings but starts untrained with
 * a fresh classifier and an empty FailureProbability. Deserialize builds a classifier from XML and
 * returns it without assigning it to this configuration.
 */
using System.Xml;
using System.Collections.Generic;
using calnera.ml_vigra;


namespace calnera.machinelearning.core.oc
{
    public class ObjectClassificationConfiguration : IConfiguration
    {
        public ObjectClassificationConfiguration() { }

        public string Name { get; set; }

        public FeatureSetBundle Bundle { get; set; }

        public List<ObjectClass> ObjectClassificationClasses { get; set; }

        public IObjectClassification ObjectClassification { get; set; }

        public string ImageSet { get; set; }

        public int ChannelCount { get; set; }

        public string FailureProbability { get; set; }

        public bool IsTrained { get; set; }

        public IObjectClass[] Classes {
            get {
                // Returns null when no class list is set. The array's order is the order in which
                // the runner maps the classifier's label index to a class.
                IObjectClass[] result = ObjectClassificationClasses?.ToArray();
                return result;
            }
        }


        public ObjectClassificationConfiguration(ObjectClassificationConfiguration other) : this()
        {
            ImageSet = other.ImageSet;
            // Copies the list itself but shares the ObjectClass instances and the bundle with the
            // source.
            ObjectClassificationClasses = new List<ObjectClass>(other.ObjectClassificationClasses);
            Bundle = other.Bundle;
            FailureProbability = "";
            Name = other.Name;
            ChannelCount = other.ChannelCount;
            IsTrained = false;
            ObjectClassification = new ObjectClassificationAdapter(new ObjectClassification());
        }

        public virtual IObjectClassification Deserialize (XmlElement element) {

            var result = new ObjectClassification();

            result.Deserialize(element);

            return new ObjectClassificationAdapter(result);
        }

        public void ResetObjectClassification()
        {
            ObjectClassification = new ObjectClassificationAdapter(new ObjectClassification());
        }

        /// <summary>
        /// Turns the raw list of doubles into a FeatureStruct for GetLabels, and forwards Train and
        /// Serialize unchanged.
        /// </summary>
        private class ObjectClassificationAdapter: IObjectClassification
        {
            private readonly ObjectClassification ab;

            public ObjectClassificationAdapter(ObjectClassification core)
            {
                ab = core;
            }

            public System.Tuple<int, double>[] GetLabels(List<double> featureValues)
            {
                return ab.GetLabels(new FeatureStruct(featureValues));
            }

            public double Train(FeatureStruct trainingData, int[] labels)
            {
                return ab.Train(trainingData, labels);
            }

            public void Serialize(XmlElement element)
            {
                ab.Serialize(element);
            }
        }
    }
}

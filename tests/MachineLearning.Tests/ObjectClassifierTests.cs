using System;
using System.Collections.Generic;
using System.Xml;
using calnera.machinelearning.core.oc;
using calnera.ml_vigra;
using Xunit;

namespace MachineLearning.Tests
{
    /// <summary>
    /// The object classifier job: train on labelled object features, classify new objects, and
    /// keep the trained forest through the XML the serializer stores in the document.
    /// </summary>
    public class ObjectClassifierTests
    {
        [Fact]
        public void TrainedClassifierLabelsObjectsAndSurvivesXmlRoundTrip()
        {
            var config = new ObjectClassificationConfiguration();
            config.ResetObjectClassification();

            // Class 1: small bright objects (area, mean intensity); class 2: large dim ones.
            var random = new Random(3);
            var samples = new List<List<float>>();
            var labels = new List<int>();
            for (int i = 0; i < 40; i++)
            {
                bool isSmall = i % 2 == 0;
                samples.Add(new List<float>
                {
                    (isSmall ? 10f : 50f) + (float)random.NextDouble() * 8,
                    (isSmall ? 100f : 20f) + (float)random.NextDouble() * 10,
                });
                labels.Add(isSmall ? 1 : 2);
            }

            double oob = config.ObjectClassification.Train(new FeatureStruct(samples), labels.ToArray());
            Assert.InRange(oob, 0.0, 0.1);

            var small = config.ObjectClassification.GetLabels(new List<double> { 12, 104 })[0];
            Assert.Equal(1, small.Item1);
            Assert.True(small.Item2 > 0.8);

            var document = new XmlDocument();
            var element = document.CreateElement("ObjectClassificationConfiguration");
            document.AppendChild(element);
            config.ObjectClassification.Serialize(element);

            var reloaded = config.Deserialize(element);
            Assert.Equal(2, reloaded.GetLabels(new List<double> { 53, 24 })[0].Item1);
            Assert.Equal(1, reloaded.GetLabels(new List<double> { 12, 104 })[0].Item1);
        }

        [Fact]
        public void UntrainedClassifierRefusesToLabel()
        {
            var config = new ObjectClassificationConfiguration();
            config.ResetObjectClassification();
            Assert.Throws<InvalidOperationException>(() => config.ObjectClassification.GetLabels(new List<double> { 1, 2 }));
        }
    }
}

/*
 * A classifier that trains on feature data and integer labels, scores one feature vector, and
 * writes itself to XML.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace calnera.machinelearning.core.oc;

public interface IObjectClassification
{
    Tuple<int, double>[] GetLabels(List<double> featureValues);

    double Train(ml_vigra.FeatureStruct trainingData, int[] labels);

    void Serialize(XmlElement element);
}

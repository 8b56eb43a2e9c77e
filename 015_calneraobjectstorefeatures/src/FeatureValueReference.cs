/*
 * Mutable pointer to one value slot of a feature, given by feature ID and index, so it can be
 * rewritten in place.
 */
namespace calnera.objectstore.features
{
  public class FeatureValueReference
  {
    public string FeatureId { get; set; }
    public int ValueIndex { get; set; }

    public FeatureValueReference(string featureId, int valueIndex)
    {
      FeatureId = featureId;
      ValueIndex = valueIndex;
    }
  }
}

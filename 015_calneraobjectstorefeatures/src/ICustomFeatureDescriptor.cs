namespace calnera.objectstore.features
{
  public interface ICustomFeatureDescriptor<out T> : IFeatureDescriptor<T> where T : IFeature
  {
    string FactoryID { get; }
    bool CanRename { get; }
    CustomFeatureParameter Parameter { get; }
    void Rename(string name);
  }

  public static class CustomFeatureDescriptorExtensions
  {
    /// <summary>
    /// One serialization for all descriptors, so equality checks by JSON, as in
    /// GetOrCreateFeatureDescriptor, compare like with like.
    /// </summary>
    public static string SerializeParameter<T>(this ICustomFeatureDescriptor<T> descriptor) where T : IFeature
    {
      return descriptor.Parameter.ToJSON();
    }
  }
}

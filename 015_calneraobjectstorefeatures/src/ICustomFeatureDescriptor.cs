namespace calnera.objectstore.features
{
  public interface ICustomFeatureDescriptor<out T> : IFeatureDescriptor<T> where T : IFeature
  {
    string FactoryID { get; }
    bool CanRename { get; }
    CustomFeatureParameter Parameter { get; }
    void Rename(string name);

    /// <summary>
    /// Sealed default so equality checks by JSON, as in GetOrCreateFeatureDescriptor, use one
    /// serialization.
    /// </summary>
    public sealed string SerializeParameter()
    {
      return Parameter.ToJSON();
    }
  }
}

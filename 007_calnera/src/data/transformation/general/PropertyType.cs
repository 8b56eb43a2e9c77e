namespace calnera.data.transformation.general
{
  /// <summary>
  /// Property ids of properties that are told apart by their position in the property array,
  /// not by an id of their own.
  /// </summary>
  internal static class PropertyType
  {
    public const int UNKNOWN = -1;
  }
}

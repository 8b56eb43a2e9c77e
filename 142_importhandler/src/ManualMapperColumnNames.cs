/*
 * Column names of the manual mapping table: in_ columns describe the source region of each row,
 * and out_ columns hold where it lands in the result.
 */
namespace importhandler
{
  class ManualMapperColumnNames
  {
    public const string Index = "index";
    public const string File = "file";

    public const string InX = "in_x";
    public const string InY = "in_y";
    public const string InWidth = "in_width";
    public const string InHeight = "in_height";
    public const string InC = "in_c";
    public const string InZ = "in_z";
    public const string InT = "in_t";
    public const string InScope = "in_scope";
    public const string InLocator = "in_locator";

    /// <summary>
    /// PatternResult.Apply fills these out_ columns from matched filename numbers, reading the
    /// channel list from in_c.
    /// </summary>
    public const string OutX = "out_x";
    public const string OutY = "out_y";
    public const string OutC = "out_c";
    public const string OutZ = "out_z";
    public const string OutT = "out_t";
    public const string OutScope = "out_scope";

    public const string Transform = "transform";
  }
}

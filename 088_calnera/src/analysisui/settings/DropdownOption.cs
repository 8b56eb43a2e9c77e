/*
 * Pairs display text with a value; ToString returns the value, not the text.
 */
namespace calnera.analysisui.settings
{
  internal class DropdownOption
  {
    public string Text { get; init; }
    public string Value { get; init; }

    /// <summary>
    /// Returns <see cref="Value"/>.
    /// </summary>
    public override string ToString() => Value;
  }
}

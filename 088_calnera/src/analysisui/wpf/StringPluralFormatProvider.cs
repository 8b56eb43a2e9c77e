using System;
using TeltaTec.CS;

namespace calnera.analysisui.wpf
{
  class StringPluralFormatProvider : IFormatProvider, ICustomFormatter
  {
    /// <summary>
    /// The same instance serves as both format provider and custom formatter for any requested
    /// type.
    /// </summary>
    public object GetFormat(Type formatType)
    {
      return this;
    }
  }
}

/*
 * Pairs a document with a 5D image scope as one mutable value that can be reset.
 */
using calnera.ImageAbstraction;

namespace calnera.browser
{
  public struct ScopeDescriptor
  {
    public ScopeDescriptor(Document doc, IImage5D scope)
    {
      Document = doc;
      Scope = scope;
    }

    public Document Document { get; set; }
    public IImage5D Scope { get; set; }
    
    /// <summary>
    /// As a struct method, this nulls only the variable it is called on, not other copies.
    /// </summary>
    public void clear()
    {
      Document = null;
      Scope = null;
    }
  }
}

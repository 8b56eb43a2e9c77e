/*
 * Holds one output's locator, the stack structure computed for it, and its writer.
 */
using calnera.browser.importexport;
using calnera.ImageAbstraction;
namespace importcore.intern
{
  internal class ImportRunnerOutput
  {
    public OutputImageLocator Locator;
    public calnera.ImageAbstraction.StackDescription Structure;
    public SisDocumentWriter Writer;
  }
}

/*
 * Static access point for the shared alignment logger and for the registry, which is created on
 * the first read of AlignmentRegistry and reused afterwards.
 */
using System.Windows.Forms;
using System.Runtime.CompilerServices;

using Microsoft.Extensions.Logging;

namespace calnera.alignment.core
{ 
  public static class AlignmentCore
  {
    private static ILogger s_alignmentLogger = LogManager.GetLogger("calnera.browser.alignment");

    private static AlignmentRegistry m_instance = null;

    public static AlignmentRegistry AlignmentRegistry
    {
      get
      {
        if (m_instance == null)
        {
          m_instance = new AlignmentRegistryImpl();
        }
        return m_instance;
      }
    }

    public static ILogger Log
    {
      get { return s_alignmentLogger; }
    }
  } 
}

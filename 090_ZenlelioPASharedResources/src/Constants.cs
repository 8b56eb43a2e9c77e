/*
 * Groups shared constant values into nested classes: two thumbprint strings under Communication, a
 * fixed server GUID, and the agent service name with two exit code values.
 */
using System;

namespace Zenlelio.PA.Shared.Resources
{
  public class Constants
  {
    public class Communication
    {
      public const string ClientThumbPrint = "5df117e396c3f7834efd8605497132cd6b49c974";
      public const string ServerThumbPrint = "af241d4dc34b66aaf5e52b3d3ffdd5104fb0fe53";
    }

    public class Certificate
    {
      public readonly static Guid ServerId = new Guid(
        "7120B8A2-B39B-4456-B92A-B3921A426DCA");
    }

    public class AgentControl
    {
      public const string ServiceName = "ZenlelioPredictiveServiceAgent";
      /// <summary>
      /// Zero marks success; one marks an environment error.
      /// </summary>
      public const int ExitCodeOk = 0;
      public const int ExitCodeErrorEnvironment = 1;
    }
  }
}

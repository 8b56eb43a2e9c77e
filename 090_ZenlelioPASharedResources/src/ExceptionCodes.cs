/*
 * Holds shared error values: the Win32 error number for a cancelled UAC prompt and a platform
 * connection failure message.
 */
namespace Zenlelio.PA.Shared.Resources
{
  public class ExceptionCodes
  {
    public class Win32Exception
    {
      public const int UserAccessControlCancelled = 1223;
    }

    public class QuararexException
    {
      public const string COULD_NOT_CONNECT_TO_PLATFORM_EXCEPTION_MSG = "Could not get a client to connect to Platform";
    }
  }
}

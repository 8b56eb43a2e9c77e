using NLog;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Zenlelio.PA.TWX.Shared.Helpers
{
    /// <summary>
    /// Finds the Windows identity of the interactive desktop user from a service context by
    /// borrowing the token of a running explorer process.
    /// </summary>
    public class ImpersonateHelper
    {
        private static readonly ILogger Log = LogManager.GetLogger("ImpersonateHelper");
        public const int TOKEN_ALL_ACCESS = 983551;
        public const int TOKEN_EXECUTE = 131072;
        public const int TOKEN_READ = 131080;
        public const int TOKEN_IMPERSONATE = 4;




        #region DllImport Session Enumeration

        // We need the declarations, since we do not use the standard .NET namespace functions
#pragma warning disable IDE1006 // Benennungsstile

        [DllImport("advapi32", SetLastError = true), System.Security.SuppressUnmanagedCodeSecurity]
        static extern int OpenProcessToken(
            IntPtr ProcessHandle, // handle to process
            int DesiredAccess, // desired access to process
            ref IntPtr TokenHandle // handle to open access token
            );
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int DuplicateToken(
            IntPtr hToken,
            int impersonationLevel, //0 > anonymous level; 1 > identity level; 2 > impersonation level; 3 > delegation level
            ref IntPtr hNewToken
            );
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool RevertToSelf();

        [DllImport("advapi32", SetLastError = true)]
        static extern bool OpenProcessToken(IntPtr ProcessHandle, TokenAccessLevels DesiredAccess, out IntPtr TokenHandle);
        #endregion

        [DllImport("kernel32.dll")]
        static extern uint GetLastError();
        struct LUID
        {
            uint lp;
            int hp;
            public uint LowPart { get => lp; set => lp = value; }
            public int HighPart { get => hp; set => hp = value; }
        }

        struct LUID_AND_ATTRIBUTES
        {
            LUID luid;
            uint attributes;
            public LUID LUID { get => luid; set => luid = value; }
            public uint Attributes { get => attributes; set => attributes = value; }
        }

#pragma warning restore IDE1006 // Benennungsstile

        public static WindowsIdentity SystemUser { get;set; }

        /// <summary>
        /// Remembers the identity of the calling process in SystemUser on first read, then scans
        /// processes again on every read, so each access costs a full process enumeration and may
        /// return a different user.
        /// </summary>
        public static WindowsIdentity LoggedOnUser
        {
            get
            {
                if(SystemUser == null)
                {
                    SystemUser = WindowsIdentity.GetCurrent();
                }
                return GetCurrentlyLoggedOnWindowsIdentity(); 
            }

             
        }

        private static WindowsIdentity GetCurrentlyLoggedOnWindowsIdentity()
        {
            WindowsIdentity loggedInUser = null;
            // The first explorer or testhost process whose duplicated token yields an identity
            // wins; with several users signed in, which one is returned depends on process
            // enumeration order.
            foreach (var process in Process.GetProcesses())
            {
                if (process == null)
                {
                    continue;
                }

                if (string.IsNullOrEmpty(process.ProcessName))
                {
                    continue;
                }

                // Match is exact and case-sensitive on "explorer"; the testhost prefix lets the
                // lookup succeed when running under the test runner, where no desktop shell may
                // exist.
                if (string.Compare("explorer", process.ProcessName) == 0 || process.ProcessName.StartsWith("testhost"))
                {
                    IntPtr token = IntPtr.Zero;
                    OpenProcessToken(process.Handle, TOKEN_ALL_ACCESS, ref token);
                  
                    IntPtr tokenDuplicate = IntPtr.Zero;
                    // Level 2 asks for an impersonation-level token, which WindowsIdentity can
                    // wrap.
                    DuplicateToken(token, 2, ref tokenDuplicate);
                    try
                    {
                        loggedInUser = new WindowsIdentity(tokenDuplicate);
                    }
                    catch(Exception ex)
                    {
                        if(tokenDuplicate.ToInt64() == 0)
                        {
                            Log.Error(ex, "duplicate token null or zero");
                        }
                        Log.Error(ex, "Cannot get currently logged on user for process {ProcessName}. Last Error: {Error}", process.ProcessName, GetLastError());
                        // A failing process is skipped so another matching process can still
                        // supply the user.
                        continue;
                    }
              
                    break;
                }
            }

            // Throws rather than returning null, so callers must handle the exception when no
            // desktop session exists.
            if(loggedInUser == null)
            {
                Log.Error("Did not find currently logged on user!");
                throw new Exception("Did not find currently logged on user!");
            }

            return loggedInUser;
        }
    }
}

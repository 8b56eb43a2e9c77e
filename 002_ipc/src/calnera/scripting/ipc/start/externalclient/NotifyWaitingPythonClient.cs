using System;
using System.Runtime.InteropServices;

using Microsoft.Extensions.Logging;

namespace calnera.scripting.ipc.start.externalclient
{
    /// <summary>
    /// Responsible for sending a request to a Python scripting client to process a waiting request.
    /// </summary>
    internal static class NotifyWaitingPythonClient
    {
        #region LogClass

        private static readonly ILogger Log = LogManager.GetLogger(typeof(NotifyWaitingPythonClient));

        #endregion


        /// <summary>
        /// Definiton of message for <see cref="SendMessageTimeout(IntPtr, uint, IntPtr, ref CopyData, SendMessageTimeoutFlags, uint, out UIntPtr)"/>.
        /// </summary>

        public const int WM_COPYDATA = 74;

        /// <summary>
        /// Definition of Winows method for message passing
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="Msg"></param>
        /// <param name="wParam"></param>
        /// <param name="target"></param>
        /// <param name="fuFlags"></param>
        /// <param name="uTimeout"></param>
        /// <param name="lpdwResult"></param>
        /// <returns></returns>
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Winapi)]
        private static extern IntPtr SendMessageTimeout(
    IntPtr hWnd,
    uint Msg,
    IntPtr wParam,
    ref CopyData target,
    SendMessageTimeoutFlags fuFlags,
    uint uTimeout,
    out UIntPtr lpdwResult);

        /// <summary>
        /// See https://learn.microsoft.com/en-us/windows/win32/winmsg/sendmessagetimeout
        /// </summary>
        [Flags]
        private enum SendMessageTimeoutFlags : uint
        {
            /// <summary>
            /// Only SMTO_NORMAL is used; the others are listed for completeness.
            /// </summary>
            SMTO_NORMAL = 0x0,
            SMTO_BLOCK = 0x1,
            SMTO_ABORTIFHUNG = 0x2,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x8
            // there are other flags, but right now I don't care about them
        }


        /// <summary>
        /// Com wrapper for a string send
        /// </summary>
        public struct CopyData : IDisposable
        {
            /// <summary>
            /// Field order and types must match the native COPYDATASTRUCT, because the struct is
            /// passed by reference to the native call.
            /// </summary>
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;

            /// <summary>
            /// Returns false when the target does not answer within timeoutMs or the call fails;
            /// the native buffer is freed in both cases.
            /// </summary>
            public static bool Send(IntPtr targetHandle, int dwData, string value, uint timeoutMs = 1000, bool Unicode = true)
            {
				CopyData copyData = CreateForString(dwData, value, Unicode);

                UIntPtr result;
				IntPtr res = SendMessageTimeout(
					targetHandle,
					WM_COPYDATA,
					IntPtr.Zero,
					ref copyData,
					SendMessageTimeoutFlags.SMTO_NORMAL,
					timeoutMs,
					out result);
				// Freed right after the call returns; SendMessageTimeout is synchronous, so the
				// receiver has finished reading by then.
				copyData.Dispose();

				if (res == IntPtr.Zero)
				{
                    Log.InfoFormat("SendMessageTimeout failed (timeout={0} ms)", timeoutMs);
					return false;

				}	
				
				return true;
			}

			private static CopyData CreateForString(int dwData, string value, bool Unicode = true)
            {
                //  WCHAR
                IntPtr isValue = Unicode
                    ? Marshal.StringToCoTaskMemUni(value)
                    : Marshal.StringToCoTaskMemAnsi(value);

                // Counts the terminating null. For example, "ab" as Unicode gives (2 + 1) * 2 = 6
                // bytes, and as ANSI gives 3 bytes.
                int sizeChars = value.Length + 1;
                if (Unicode)
                {
                    sizeChars *= 2;
                }

                return new CopyData { dwData = (IntPtr)dwData, lpData = isValue, cbData = sizeChars };
            }

            public void Dispose()
            {
                // Zeroing the pointer makes a second Dispose do nothing, so the memory is never
                // freed twice.
                if (lpData != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(lpData);
                    lpData = IntPtr.Zero;
                    cbData = 0;
                }
            }
        }


        [DllImport("User32.dll")]
        public static extern nint FindWindow(string lpClassName, string lpWindowName);


        // here we pass a string to the client
        /// <summary>
        /// Find the window of the waiting client and pass it the connection string.
        /// </summary>
        public static bool SendTo(string className, string transportTypeForClient, string connectionString)
        {
            // Well known
            nint hWnd = FindWindow(className, null);

            if (hWnd != IntPtr.Zero)
            {
                // The 100 tag marks the reply to the client, and the payload is the transport type
                // and connection string joined by one space. The longer 5000 ms timeout allows for
                // a slow client.
                return NotifyWaitingPythonClient.CopyData.Send(hWnd, 100, transportTypeForClient + " " + connectionString, 5000, true);
            }
            else
            {
                // Returns false when no window with that class exists, for example when the client
                // has already gone away.
                Log.InfoFormat("FindWindow {0} did not succeed", className);
                return false;
            }
        }
    }
}

/*
 * Creates a hidden native window under a caller-chosen class name, so another process can find it
 * by that name and send it WM_COPYDATA messages. It raises ReceivedRequest with the text of each
 * accepted message. The constructor first registers the class through CustomWindowClass and then
 * creates the window. Dispose destroys the window before unregistering the class. Only WM_COPYDATA
 * messages tagged 90 and carrying data become events; any other WM_COPYDATA is logged and dropped,
 * and all other messages get default handling.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ComponentModel;

namespace calnera.scripting.ipc.start.externalclient
{
    /// <summary>
    /// A class used to create custom windows
    /// </summary>
    internal class ReceiveConnectionRequestsFromPythonClient : IDisposable
    {

        #region LogClass

        private static readonly ILogger Log = LogManager.GetLogger(typeof(ReceiveConnectionRequestsFromPythonClient));

        #endregion

        /// <summary>
        /// Owns the class registration; it is released in Dispose, or at once if window creation
        /// fails.
        /// </summary>
        private readonly CustomWindowClass wndClass; 
        /// <summary>
        /// Used only to name the listener in log messages written from the window procedure.
        /// </summary>
        private readonly string wndClassName;

        /// <summary>
        /// The handle to created window
        /// </summary>
        internal IntPtr Hwnd
        {
            // Set to zero after Dispose destroys the window, so a later Dispose skips
            // DestroyWindow.
            get; private set;
        }


        /// <summary>
        /// Message definitions. This one is for copy data
        /// </summary>
        private const uint WM_COPYDATA = 0x004A;


        /// <summary>
        /// Returns zero on failure; SetLastError lets the constructor read the reason through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern ushort RegisterClassW([In] ref WNDCLASS lpWndClass);
        private const int ERROR_CLASS_ALREADY_EXISTS = 1410;


        [DllImport("user32.dll")]
        private static extern bool UnregisterClassW(
            [MarshalAs(UnmanagedType.LPWStr)] string lpClassName,
            IntPtr hInstance);

        /// <summary>
        /// The managed definition of a window class.
        /// Stops it from being garbaged.
        /// </summary>
        private class CustomWindowClass : IDisposable
        {
            /// <summary>
            /// Held in a field because native code keeps only a function pointer made from this
            /// delegate; if the delegate were collected, later messages would call into freed code.
            /// </summary>
            private readonly WndProc windowProc;
            private readonly string className;
            /// <summary>
            /// Kept so UnregisterClassW receives the same instance handle that was used when the
            /// class was registered.
            /// </summary>
            private readonly IntPtr hInstance;

            /// <summary>
            /// Creates a new custom window class.
            /// </summary>
            /// <param name="className">The name of the window.</param>
            /// <param name="windowProc">The window class' callback.</param>
            public CustomWindowClass(string className, WndProc windowProc)
            {
                // Rejects null, empty and whitespace-only names before any native call.
                if (string.IsNullOrWhiteSpace(className))
                {
                    throw new ArgumentException();
                }

                this.windowProc = windowProc;

                // Fields not set here stay zero, so the class has no style, icon, cursor,
                // background or menu.
                WNDCLASS wc = new WNDCLASS
                {
                    lpszClassName = className,
                    lpfnWndProc = Marshal.GetFunctionPointerForDelegate(this.windowProc),
                    hInstance = Process.GetCurrentProcess().Handle
                };

                // attempt to register the window class
                if (RegisterClassW(ref wc) == 0)
                {
                    int lastError = Marshal.GetLastWin32Error();

                    // A name already registered in this session gets its own message; both
                    // branches throw, so the caller skips only this name.
                    if (lastError == ERROR_CLASS_ALREADY_EXISTS)
                    {
                        Log.WarnFormat("There is already a calnera Pro registered for window class {0}", className);
                        throw new InvalidOperationException("Could not register window class, there is already a calnera Pro currently using it");
                    }

                    Log.ErrorFormat("RegisterClassW failed for {0}", className);
                    throw new InvalidOperationException("Could not register window class ", new Win32Exception(lastError));
                }

                this.hInstance = wc.hInstance;
                this.className = className;
            }

            public void Dispose()
            {
                // Unregistering fails, and is only logged, while a window of the class still
                // exists, which is why the outer Dispose destroys the window first.
                if (!UnregisterClassW(className, hInstance))
                    Log.WarnFormat("UnregisterClassW failed for {0}", className);
            }
        }

        /// <summary>
        /// The sequential Unicode layout mirrors the native WNDCLASSW field order, with the string
        /// fields marshalled as wide-character pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WNDCLASS
        {
            public uint style;
            public IntPtr lpfnWndProc;
            public int cbClsExtra;
            public int cbWndExtra;
            public IntPtr hInstance;
            public IntPtr hIcon;
            public IntPtr hCursor;
            public IntPtr hbrBackground;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpszMenuName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpszClassName;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr CreateWindowExW(
           uint dwExStyle,
           [MarshalAs(UnmanagedType.LPWStr)]
                string lpClassName,
           [MarshalAs(UnmanagedType.LPWStr)]
                string lpWindowName,
           uint dwStyle,
           int x,
           int y,
           int nWidth,
           int nHeight,
           IntPtr hWndParent,
           IntPtr hMenu,
           IntPtr hInstance,
           IntPtr lpParam
      );

        private delegate IntPtr WndProc(
           IntPtr hWnd,
           uint msg,
           IntPtr wParam,
           IntPtr lParam
      );

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr DefWindowProcW(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);


        /// <summary>
        /// Mirrors the native structure that lParam points to during WM_COPYDATA: a sender-defined
        /// tag, a byte count and a data pointer.
        /// </summary>
        private struct COPYDATASTRUCT
        {
            public nint dwData;
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// Raised on the thread running the window procedure; with no subscriber, an accepted
        /// message is only logged.
        /// </summary>
        public event Action<string>? ReceivedRequest;

        public ReceiveConnectionRequestsFromPythonClient(string className)
        {
            wndClassName = className;
            wndClass = new CustomWindowClass(className, CustomWndProc);

            // No styles, zero position and size, and no parent give an invisible top-level window
            // whose only role is to be found by class name and to receive messages.
            Hwnd = CreateWindowExW(
                0,
                className,
                string.Empty,
                0,
                0, 0, 0, 0,
                IntPtr.Zero,
                IntPtr.Zero,
                Process.GetCurrentProcess().Handle,
                IntPtr.Zero
            );

            // The class registration is released before throwing, so the same name can be
            // registered again by a later attempt.
            if (Hwnd == IntPtr.Zero)
            {
                Log.ErrorFormat("CreateWindowExW failed for {0}", className);
                wndClass.Dispose();
                throw new InvalidOperationException("Failed to create window", new Win32Exception(Marshal.GetLastWin32Error()));
            }
        }


        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DestroyWindow(IntPtr hWnd);

        public void Dispose()
        {
            if (Hwnd != IntPtr.Zero)
            {
                DestroyWindow(Hwnd);
                Hwnd = IntPtr.Zero;
            }
            wndClass.Dispose();
        }


        private IntPtr CustomWndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            // lParam is read as the structure only for WM_COPYDATA, where the sender supplies it
            // for the duration of the call.
            if (msg == WM_COPYDATA)
            {
                COPYDATASTRUCT copyData = (COPYDATASTRUCT)Marshal.PtrToStructure(
                   lParam,
                   typeof(COPYDATASTRUCT)
                );

                // Tag 90 with a null pointer or a non-positive size is logged as empty and never
                // read.
                if (copyData.dwData == 90 && (copyData.lpData == IntPtr.Zero || copyData.cbData <= 0))
                {
                    Log.InfoFormat("Received empty WM_COPYDATA request on {0}", wndClassName);
                }
                else if (copyData.dwData == 90)
                {
                    // cbData is used as the character count at one byte per character, so a
                    // 12-byte payload becomes a 12-character string.
                    string command = Marshal.PtrToStringAnsi(copyData.lpData, copyData.cbData);
                    Log.InfoFormat("Received connection request from {0} on {1}", command, wndClassName);
                    ReceivedRequest?.Invoke(command);
                }
                else
                {
                    Log.InfoFormat("Received invalid WM_COPYDATA request {0} on {1}", copyData.dwData, wndClassName);
                }

                // Every WM_COPYDATA returns zero from here, whichever branch ran, and never
                // reaches the default procedure.
                return IntPtr.Zero;
            }
            else
            {
                // All other messages, including those sent during window creation and destruction,
                // get the system's default handling.
                return DefWindowProcW(hWnd, msg, wParam, lParam);
            }
        }

    }
}

using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>The dispatcher of the application's main thread.</summary>
    public static class MainDispatcher
    {
        /// <summary>The WPF application's dispatcher, or the dispatcher of the calling thread when there is no application.</summary>
        public static Dispatcher Get()
        {
            return Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        }
    }

    /// <summary>Runs an action when disposed (the end of a using scope).</summary>
    public sealed class DisposeDelegate : IDisposable
    {
        private Action action;

        public DisposeDelegate(Action action)
        {
            this.action = action;
        }

        public void Dispose()
        {
            Action toRun = action;
            action = null;
            toRun?.Invoke();
        }
    }

    public static partial class DispatchedAction
    {
        /// <summary>The dispatcher of the WPF application, or null when there is none.</summary>
        public static Dispatcher Dispatcher => Application.Current?.Dispatcher;

        /// <summary>True when the caller may touch the application's objects directly (no application, or its thread).</summary>
        public static bool CheckDispatcherAccess()
        {
            Dispatcher dispatcher = Dispatcher;
            return dispatcher == null || dispatcher.CheckAccess();
        }

        /// <summary>Runs the action on the application's thread and waits for it.</summary>
        public static void Invoke(Action action)
        {
            if (CheckDispatcherAccess())
            {
                action();
                return;
            }

            Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Runs the action on the thread of the object (directly when the caller has access or the
        /// object is frozen) and waits at most <paramref name="timeout"/> for it.
        /// </summary>
        public static void Invoke(DispatcherObject owner, Action action, TimeSpan timeout)
        {
            if (owner == null || owner.Dispatcher == null || owner.CheckAccess())
            {
                action();
                return;
            }

            owner.Dispatcher.Invoke(action, timeout);
        }

        /// <summary>Runs the action with the argument on the application's thread and waits for it.</summary>
        public static void Invoke<T>(Action<T> action, T argument)
        {
            Invoke(() => action(argument));
        }
    }

    /// <summary>The physical memory of the machine.</summary>
    public static class MemoryInfo
    {
        /// <summary>The free physical memory in bytes (the memory the process may still take where the system does not tell).</summary>
        public static long CurrentAvailablePhysicalMemory
        {
            get
            {
                try
                {
                    var status = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX)) };
                    if (GlobalMemoryStatusEx(ref status))
                    {
                        return (long)status.ullAvailPhys;
                    }
                }
                catch (DllNotFoundException)
                {
                }
                catch (EntryPointNotFoundException)
                {
                }

                return long.MaxValue;
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX buffer);

        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }
    }
}

namespace Zenlelio.Micro
{
    /// <summary>Extensions of <see cref="Int32Rect"/>.</summary>
    public static class Int32RectExtensions
    {
        /// <summary>The common part of the two rectangles; an empty rectangle when they do not overlap.</summary>
        public static Int32Rect Intersect(this Int32Rect rect, Int32Rect other)
        {
            int left = Math.Max(rect.X, other.X);
            int top = Math.Max(rect.Y, other.Y);
            int right = Math.Min(rect.X + rect.Width, other.X + other.Width);
            int bottom = Math.Min(rect.Y + rect.Height, other.Y + other.Height);
            if (right <= left || bottom <= top)
            {
                return Int32Rect.Empty;
            }

            return new Int32Rect(left, top, right - left, bottom - top);
        }
    }

    /// <summary>An error meant for the user: its message is shown as it is.</summary>
    [Serializable]
    public class UserException : Exception
    {
        public UserException(string message)
            : base(message)
        {
        }

        public UserException(string message, string helpKeyword, Exception innerException)
            : base(message, innerException)
        {
            HelpKeyword = helpKeyword;
        }

        public string HelpKeyword { get; }
    }

    /// <summary>Runs operations on pinned managed arrays.</summary>
    public static class ArrayHelper
    {
        /// <summary>Pins the array and calls the operation with the address of the element at the byte offset and the bytes from there to its end.</summary>
        /// <summary>Runs the operation on at most <paramref name="size"/> bytes of the pinned array from the offset on.</summary>
        public static void DoPinnedOperation(Array array, long offset, MemoryOperation operation, object parameter, int size)
        {
            DoPinnedOperation(array, offset, (p, buffer, bufferSize) => operation(p, buffer, Math.Min(bufferSize, size)), parameter);
        }

        public static void DoPinnedOperation(Array array, long offset, MemoryOperation operation, object parameter)
        {
            GCHandle handle = GCHandle.Alloc(array, GCHandleType.Pinned);
            try
            {
                long length = array.LongLength * Marshal.SizeOf(array.GetType().GetElementType()) - offset;
                IntPtr start = new IntPtr(handle.AddrOfPinnedObject().ToInt64() + offset);
                operation(parameter, start, (int)Math.Min(length, int.MaxValue));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}

namespace Zenlelio.Micro.Storage
{
    /// <summary>Thrown when a storage item or container named by the program does not exist.</summary>
    [Serializable]
    public class StorageComponentNotFoundException : Exception
    {
        public StorageComponentNotFoundException(string message)
            : base(message)
        {
        }

        public StorageComponentNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

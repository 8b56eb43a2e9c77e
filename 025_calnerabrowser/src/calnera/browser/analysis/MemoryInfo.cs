using System;
using System.IO;
using System.Runtime.InteropServices;

namespace calnera.browser.util
{
    /// <summary>
    /// The machine's memory at the time of <see cref="Get"/>: physical memory and the virtual
    /// memory still available to this process, in bytes.
    /// </summary>
    public class MemoryInfo
    {
        public long TotalPhysicalMemory { get; private set; }

        private long AvailablePhysicalMemory { get; set; }

        public long AvailableVirtualMemory { get; private set; }

        public static MemoryInfo Get()
        {
            var info = new MemoryInfo();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                var status = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX)) };
                if (GlobalMemoryStatusEx(ref status))
                {
                    info.TotalPhysicalMemory = (long)status.ullTotalPhys;
                    info.AvailablePhysicalMemory = (long)status.ullAvailPhys;
                    info.AvailableVirtualMemory = (long)Math.Min(status.ullAvailVirtual, long.MaxValue);
                }
                return info;
            }

            // Elsewhere /proc/meminfo tells it (in kB); a 64-bit process is limited by what is
            // available, a 32-bit one also by its address space.
            if (File.Exists("/proc/meminfo"))
            {
                foreach (var line in File.ReadAllLines("/proc/meminfo"))
                {
                    var parts = line.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length < 2 || !long.TryParse(parts[1], out long kb)) continue;
                    if (parts[0] == "MemTotal") info.TotalPhysicalMemory = kb * 1024;
                    if (parts[0] == "MemAvailable") info.AvailablePhysicalMemory = kb * 1024;
                }
            }
            info.AvailableVirtualMemory = Environment.Is64BitProcess
                ? info.AvailablePhysicalMemory
                : Math.Min(info.AvailablePhysicalMemory, int.MaxValue - GC.GetTotalMemory(false));
            return info;
        }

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

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX buffer);
    }
}

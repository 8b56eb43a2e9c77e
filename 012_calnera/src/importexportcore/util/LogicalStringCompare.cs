using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace importexportcore.util
{
    /// <summary>
    /// Orders strings as Windows Explorer does, with digit runs compared by number, so "img2" sorts
    /// before "img10". Uses shlwapi.dll and so runs only on Windows.
    /// </summary>
    public class LogicalStringCompare : IComparer<string>
    {
        // Define the external method from shlwapi.dll for comparing strings logically
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern int StrCmpLogicalW(string x, string y);

        // Implement the Compare method for IComparer<string>
        public virtual int Compare(string x, string y)
        {
            return StrCmpLogicalW(x, y);
        }

        // Private constructor to prevent instantiation
        private LogicalStringCompare() { }

        // Singleton instance for accessing the comparer
        public static readonly IComparer<string> Instance = new LogicalStringCompare();
    }
}

using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Agent.Tests
{
    internal static class TestFolder
    {
        /// <summary>
        /// The agent runs in its install folder and writes its Windows data paths relative to it;
        /// the tests run in their output folder from the start, so nothing lands in the project.
        /// </summary>
        [ModuleInitializer]
        internal static void RunInOutputFolder()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }
    }
}

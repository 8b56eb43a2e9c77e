/*
 * Reads the file version from the assembly's file on disk through its Location, and throws when no
 * assembly is given.
 */
using System;
using System.Reflection;
using System.Diagnostics;

namespace Zenlelio.PA.App.UI.ViewModels.Helpers
{
	public static class AssemblyHelper
	{
		public static string GetVersion(Assembly assembly)
		{
			if (assembly == null) throw new ArgumentNullException(nameof(assembly));

			return FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;
		}
	}
}

using System;
using System.IO;
using System.Security.AccessControl;

namespace calnera.browser
{
	public partial struct DataCorePtr
	{
		/// <summary>
		/// Whether the user may write the file (<see cref="FileSystemRights.Write"/>) or create
		/// files in the folder (<see cref="FileSystemRights.CreateFiles"/>): tried by opening the
		/// file for writing, or by creating and deleting a file in the folder.
		/// </summary>
		public static bool AreRightsGranted(string path, FileSystemRights rights)
		{
			try
			{
				if (Directory.Exists(path))
				{
					if ((rights & FileSystemRights.CreateFiles) == 0)
						return true;
					string probe = Path.Combine(path, "." + Guid.NewGuid().ToString("N"));
					using (new FileStream(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
					{
					}
					return true;
				}
				if (File.Exists(path))
				{
					if ((rights & FileSystemRights.Write) == 0)
						return true;
					using (new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
					{
					}
					return true;
				}
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
			catch (IOException)
			{
				return false;
			}
		}
	}
}

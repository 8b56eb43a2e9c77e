using System;
using System.Xml.Linq;
using LicenseManager;

namespace imagecore.license
{
	/// <summary>
	/// Feature codes of the licence.
	/// </summary>
	public enum FeatureCode
	{
		ObjectClassification = 12
	}

	public class LicenseException : Exception
	{
		public LicenseException(int status, string message) : base(message)
		{
			Status = status;
		}

		public int Status { get; }
	}

	/// <summary>
	/// Checks licensed features through the licence manager, for the licence chosen with
	/// UseLicenseId.
	/// </summary>
	public static class LicenseHelper
	{
		private static string s_licenseId;

		public static void UseLicenseId(string licenseId)
		{
			s_licenseId = licenseId;
		}

		/// <summary>
		/// The chosen licence, or null while none is chosen.
		/// </summary>
		public static string GetLicenseId()
		{
			return s_licenseId;
		}

		public static bool TryValidateFeature(int feature)
		{
			return LicenseClient.Login(s_licenseId, feature, out _) == 0;
		}

		public static bool TryValidateFeature(Enum feature)
		{
			return TryValidateFeature(Convert.ToInt32(feature));
		}

		public static void ValidateFeature(int feature)
		{
			int status = LicenseClient.Login(s_licenseId, feature, out string message);
			if (status != 0)
			{
				throw new LicenseException(status, message);
			}
		}

		public static void ValidateFeature(Enum feature)
		{
			ValidateFeature(Convert.ToInt32(feature));
		}

		/// <summary>
		/// XML description of the licence keys the licence manager sees.
		/// </summary>
		public static string GetLicenseManagerInfo()
		{
			return LicenseClient.GetInfo();
		}

		/// <summary>
		/// End of the maintenance period of the chosen licence, or null when the licence
		/// manager lists no such licence.
		/// </summary>
		public static DateTime? GetMaintenance()
		{
			if (s_licenseId == null)
			{
				return null;
			}
			var info = XDocument.Parse(GetLicenseManagerInfo());
			foreach (var hasp in info.Root.Elements("hasp"))
			{
				if ((string)hasp.Attribute("id") == s_licenseId && DateTime.TryParse((string)hasp.Attribute("maintenance"), out DateTime end))
				{
					return end;
				}
			}
			return null;
		}

		/// <summary>
		/// A session key for a licensed component; the component's feature must be granted.
		/// </summary>
		public static byte[] CreateSessionKey(string component)
		{
			int status = LicenseClient.CreateSessionKey(s_licenseId, component, out byte[] key, out string message);
			if (status != 0)
			{
				throw new LicenseException(status, message);
			}
			return key;
		}
	}
}

/*
 * Checks that an update archive carries a manifest whose Application and Version entries equal
 * this assembly's product name and the fixed product version. Validate gets the manifest lines
 * through ZipHelper, runs the application check and, only if that passes, the version check. It
 * returns the first failure or the shared Valid instance; any exception becomes a failed result
 * carrying its message instead of propagating.
 */
using System;

namespace DrameVo.Installer
{
  /// <summary>
  /// Provides validation of zip manifest file
  /// </summary>
  public class CalneraUpdateManifest
  {
    private readonly string m_calneraUpdateFile;
    private static readonly string MANIFEST_NAME = "manifest.mf";
    private static readonly string APP_ENTRY = "Application";
    private static readonly string VERSION_ENTRY = "Version";

    #region API

    public CalneraUpdateManifest(string calneraUpdateFile)
    {
      m_calneraUpdateFile = calneraUpdateFile;
    }

    public ValidationResult Validate()
    {
      try
      {
        string[] manifest = ZipHelper.ExtractManifest(m_calneraUpdateFile);
        // A null result from ExtractManifest is reported as a missing manifest file rather than
        // thrown.
        if (manifest == null)
        {
          string error = string.Format("Invalid update file: no '{0}' found in '{1}'", MANIFEST_NAME, m_calneraUpdateFile);
          return new ValidationResult(false, error);
        }

        ValidationResult result = CheckAppEntry(manifest);
        if (!result.IsValid)
        {
          // validation failed
          return result;
        }

        result = CheckVersionEntry(manifest);
        return (result.IsValid) ? ValidationResult.Valid : result;
      }
      catch (Exception ex)
      {
        string error = "Unexpected error: " + ex.Message;
        return new ValidationResult(false, error);
      }
    }

    #endregion API

    #region Useful Types

    public class ValidationResult
    {
      /// <summary>
      /// Shared success result with a null Error; each successful check in this class returns this
      /// instance.
      /// </summary>
      static public readonly ValidationResult Valid = new ValidationResult(true, null);

      public ValidationResult(bool isValid, string error)
      {
        IsValid = isValid;
        Error = error;
      }

      public bool IsValid { get; private set; }

      public string Error { get; private set; }
    }

    #endregion Useful Types

    #region Implementation

    private ValidationResult CheckAppEntry(string[] manifest)
    {
      string expectedValue = Vision4dAppInfo.AssemblyProductName;
      return CheckManifestEntry(manifest, APP_ENTRY, expectedValue);
    }

    private ValidationResult CheckVersionEntry(string[] manifest)
    {
      string expectedValue = Vision4dAppInfo.ProductVersion;
      return CheckManifestEntry(manifest, VERSION_ENTRY, expectedValue);
    }

    /// <summary>
    /// A missing entry and a mismatched value give different messages; the comparison is exact and
    /// case-sensitive on the trimmed value.
    /// </summary>
    private ValidationResult CheckManifestEntry(string[] manifest, string entryName, string expectedValue)
    {
      string value = FindManifestEntry(manifest, entryName);
      if (value == null)
      {
        string error = string.Format("Invalid update file: '{0}' manifest entry missing in '{1}'", entryName, m_calneraUpdateFile);
        return new ValidationResult(false, error);
      }

      if (value != expectedValue)
      {
        string warning = string.Format("Invalid update file: '{0}' manifest entry does not match '{1}' in '{2}'", entryName, expectedValue, m_calneraUpdateFile);
        return new ValidationResult(false, warning);
      }

      // everything fine
      return ValidationResult.Valid;
    }

    private string FindManifestEntry(string[] manifest, string entryName)
    {
      // The prefix includes the colon and must sit at the very start of the line, matched
      // case-sensitively, and the first matching line wins. Example: for Version, the line
      // 'Version:  1.2 ' yields '1.2', while ' Version: 1.2' is not found.
      string lookForEntryName = entryName + ":";

      foreach (string info in manifest)
      {
        if (info.StartsWith(lookForEntryName))
        {
          return info.Substring(lookForEntryName.Length).Trim();
        }
      }

      return null;
    }

    #endregion Implementation
  }
}

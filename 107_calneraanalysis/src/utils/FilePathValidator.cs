/*
 * Checks that a file path can be written. ValidatePath tests the folder first and adds the
 * file-name checks to the result only when the folder check is not an error. The folder test
 * proves the folder is writable by creating a temporary file that is deleted on close. The file
 * test reports malformed names as errors, and reports an existing file or an unlisted extension as
 * warnings.
 */
using System;
using System.IO;
using calnera.analysis.core;
using calnera.analysis.resources;

namespace calnera.analysis.utils
{
  public static class FilePathValidator
  {
    public static OperationResult ValidatePath(string filePath, string[]? validExtensions)
    {
      OperationResult result = ValidateTargetFolder(Path.GetDirectoryName(filePath));

      if (result.IsError)
      {
        return result;
      }

      result += ValidateTargetFile(filePath, validExtensions);

      return result;
    }

    public static OperationResult ValidateTargetFolder(string folderPath)
    {
      if (string.IsNullOrWhiteSpace(folderPath))
      {
        return OperationResult.Error(ResourceStrings.FilePathValidator_EmptyPath);
      }

      if (!Directory.Exists(folderPath))
      {
        return OperationResult.Error(ResourceStrings.FilePathValidator_DirectoryDoesNotExist);
      }

      try
      {
        // The one-byte buffer and DeleteOnClose leave nothing behind; an access denial means the
        // folder is not writable, and any other failure means the path is invalid.
        using (File.Create(Path.Combine(folderPath, $"V4D-{Guid.NewGuid()}.tmp"), 1, FileOptions.DeleteOnClose)) { }
      }
      catch (UnauthorizedAccessException)
      {
        return OperationResult.Error(ResourceStrings.FilePathValidator_FolderNotWriteable);
      }
      catch
      {
        return OperationResult.Error(ResourceStrings.FilePathValidator_DirectoryPathInvalid);
      }

      return OperationResult.Ok();
    }

    public static OperationResult ValidateTargetFile(string filePath, string[]? validExtensions)
    {
      if (string.IsNullOrWhiteSpace(filePath))
      {
        return OperationResult.Error(ResourceStrings.FilePathValidator_EmptyFileName);
      }

      try
      {
        FileInfo file = new FileInfo(filePath);
        if (Path.GetFileName(filePath).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
          return OperationResult.Error(ResourceStrings.FilePathValidator_FileNameContainsInvalidCharacters);
        }
        VerifyFileName(file);
        // An existing file returns its warning before the extension is checked, so at most one
        // warning is reported.
        if (file.Exists)
        {
          return OperationResult.Warning(ResourceStrings.FilePathValidator_FileAlreadyExist);
        }
        string extension = Path.GetExtension(filePath);
        // GetExtension includes the leading dot, so entries must look like ".csv"; matching
        // ignores case, and a null list allows any extension.
        if (validExtensions is not null && !validExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
        {
          return OperationResult.Warning(ResourceStrings.FilePathValidator_FileExtensionNotValid);
        }
      }
      catch (PathTooLongException)
      {
        return OperationResult.Error(ResourceStrings.FilePathValidator_PathTooLong);
      }
      catch (ArgumentException)
      {
        return OperationResult.Error(ResourceStrings.FilePathValidator_FileNameContainsInvalidCharacters);
      }
      catch
      {
        return OperationResult.Error(ResourceStrings.FilePathValidator_FileNameIsInvalid);
      }

      return OperationResult.Ok();
    }

    private static void VerifyFileName(FileInfo file)
    {
      // Reading Attributes forces the path to be resolved, so a malformed path throws into the
      // catch clauses of ValidateTargetFile.
      FileAttributes _ = file.Attributes;
    }
  }
}

using calnera.scripting.ipc.codegenerator;
using Microsoft.Extensions.Logging;
using TeltaTec.Scripting;
using calnera.scripting.ipc.start.callvision4d.fromreflection;

namespace calnera.scripting.ipc.start;

/// Generate code necessary for scripting to run. If Python in App can't be found the code creation will be skipped silently when using this API.  
public class GeneratePythonCode
{
    private static readonly ILogger Log = LogManager.GetLogger(typeof(GeneratePythonCode));

    public const string RelativePathOfFreezeFile = @"calnera\private\info.txt";

    // top level-method to call when being in build mode (only)
    public static void GenerateCode(string targetFolder, bool freeze)
    {
        var resolvedTypes = DiscoverTypesToRun.ResolverOrThrowWhenMissing(null);
        string codeHeader = CreateFileHeader();

        Directory.CreateDirectory(targetFolder);
        PythonCodeGenerator.CreateFileHandler created = (relativePath, content) =>
        {
            string filePath = Path.Combine(targetFolder, relativePath);
            string? folder = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllText(filePath, codeHeader + content);
        };
        
        PythonCodeGenerator.Run(resolvedTypes, created);

        if (freeze)
        {
            // The freeze file is written through the same handler, so it also gets the generated
            // file header before the version text.
            created(RelativePathOfFreezeFile, "4.6.0");
        }
    }

    /// calnera-internal method; Making sure everything is ready for Python scripting. If a 'GENERATE_ALWAYS' file is present in the site-packages folder the code will be re-generated. Use this method at calnera at appropriate places so our developers can doscust/script/... without any problems. 
    public static void EnsureCodeIsLocallyPresentForDevelopers(ScriptingTypeCallResolver resolvedTypes, bool force)
    {
        if (resolvedTypes == null)
        {
            throw new ArgumentNullException(nameof(resolvedTypes), "Resolved types missing");
        }
        
        string codeHeader = CreateFileHeader();

        string destinationPath = BuiltInPythonLocations.PathToSitePackages; 
        string markerFilePath = Path.Combine(destinationPath, "GENERATED_VISION4D");
        string lockFilePath = Path.Combine(destinationPath, "LOCKED");
        string forceFilePath = Path.Combine(destinationPath, "GENERATE_ALWAYS");
        // The lock file wins over both the force argument and the GENERATE_ALWAYS file; with it
        // present nothing is written.
        if (File.Exists(lockFilePath))
        {
            Log.InfoFormat("Did not generate calnera API code in '{0}' because of found lock file '{1}'", destinationPath, lockFilePath);
            return;
        }
        // A GENERATE_ALWAYS file works like passing force, so the marker check below is skipped.
        if (!force && File.Exists(forceFilePath))
        {
            Log.InfoFormat("Force calnera API code generation in '{0}' because of found marker file '{1}'", destinationPath, forceFilePath);
            force = true;
        }
        if (!force && CanSkipCodeGeneration(destinationPath, markerFilePath))
        {
            return;
        }

        PythonCodeGenerator.CreateFileHandler created = (relativePath, content) =>
        {
            string filePath = Path.Combine(destinationPath, relativePath);
            string ?folder = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllText(filePath, codeHeader + content);
        };

        PythonCodeGenerator.Run(resolvedTypes, created);
        // The marker holds this exact string, and CanSkipCodeGeneration compares against the same
        // text, so both strings must be changed together.
        string version = "tags/4.6-release^0@ab0502f706b86525792be6d310fa38bf5f391641";
        // The marker is written only after Run returns, so a generation that fails part way leaves
        // no matching marker and runs again next time.
        File.WriteAllText(markerFilePath, version);
        Log.InfoFormat("Generated calnera API code in '{0}'", destinationPath);
    }

    private static string CreateFileHeader()
    {
        // If this method is called when code gen done then that's now . If that's not the desired target moment instead of calling this function do use something like 'new DateTime(2017, 5, 8, 11, 15, 0);'
        DateTime now = DateTime.Now;
        // The first line ends with a literal CRLF and the second with the platform newline; the
        // header is placed before every generated file's content.
        return "# Copyright calnera AG " + now.ToString("yyyy") + "\r\n" + 
            "# This code was automatically generated " + now.ToString("yyyy-MM-dd_HH-mm-ss") + "." + 
            System.Environment.NewLine;
        
    }

    /// <summary>
    /// Returns false, meaning regenerate, when the folder or marker is missing or the marker text
    /// differs. If reading throws, the warning is logged and the method still returns true, so
    /// generation is skipped.
    /// </summary>
    private static bool CanSkipCodeGeneration(string destinationPath, string markerFilePath)
    {
        if (!Directory.Exists(destinationPath))
        {
            return false;
        }
        try
        {
            if (!File.Exists(markerFilePath))
            {
                return false;
            }
            string version = "tags/4.6-release^0@ab0502f706b86525792be6d310fa38bf5f391641";
            if (File.ReadAllText(markerFilePath) != version)
            {
                return false;
            }
        }
        catch (Exception e)
        {
            Log.Warn("Detection whether to not generate the code again had a problem", e);
        }
        Log.InfoFormat("Code in '{0}' is current enough, not generating it again", destinationPath);
        return true;
    }

    private static void SafeDeleteFolder(string destinationPath)
    {
        bool succeeded = false;
        int tries;
        // Up to 10 attempts with waits of tries*50 ms after each failed one: 0, 50, 100 and so on
        // up to 450 ms, 2250 ms in total.
        for (tries = 0; tries < 10; tries++)
        {
            try
            {
                Directory.Delete(destinationPath, true);
            }
            catch (Exception e)
            {
                Log.Debug("Delete didn't succeed this time", e);
            }
            // Success is judged by the folder being gone, not by Delete returning, so an exception
            // from a delete that actually removed the folder still counts as success.
            if (Directory.Exists(destinationPath))
            {
                Thread.Sleep(tries * 50);
            }
            else
            {
                succeeded = true;
                break;
            }
        }
        if (!succeeded)
        {
            // try to emit error, but then try to build code anyway
            Log.WarnFormat("Failed to clear {0} after {1} retries, we still continue to generate the new code there", destinationPath, tries);
        }
    }



}

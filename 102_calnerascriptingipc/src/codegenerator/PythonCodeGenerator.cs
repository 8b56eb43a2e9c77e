/*
 * Builds Python package files from the registered scripting types and pure modules, and passes
 * each one to a caller-supplied callback as a backslash-separated relative path plus file text.
 * Run first loads hand-written .py resources from the given assemblies, filling in placeholders
 * and snippets and merging modules that share a name. It then groups types and pure modules by
 * module name and renders one module per name through the template. Any hand-written code for that
 * module is merged into the output and removed from the dictionary. The hand-written modules that
 * remain are emitted unchanged afterwards.
 */
#pragma warning disable 1591 // no documentation 

using calnera.scripting.ipc.start.callvision4d.fromreflection;
using Microsoft.Extensions.Logging;
using TeltaTec.Scripting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace calnera.scripting.ipc.codegenerator
{
	internal static class PythonCodeGenerator
	{
		private static readonly ILogger Log = LogManager.GetLogger(typeof(PythonCodeGenerator));

		private static IEnumerable<PythonTypeInfo> CollectClasses(string moduleName, Dictionary<string, PythonTypeInfo[]> typesForModules)
		{
			// Starts empty so that a module that only has pure functions still yields an empty
			// class sequence.
			var classesToGenerate = Enumerable.Empty<PythonTypeInfo>();

			PythonTypeInfo[] classes;
			if (typesForModules.TryGetValue(moduleName, out classes))
			{
				foreach (var classInfo in classes)
				{
					Log.Info($"   with {classInfo.PythonType.TypeName} instancemembers={classInfo.InstanceMember.Count} staticmembers={classInfo.StaticMember.Count} consts={classInfo.InstanceMember.Count}");
				}
				classesToGenerate = classes;
			}

			return classesToGenerate;
		}

		private static IEnumerable<PythonPureModuleInfo> CollectPureModuleInfos(string moduleName, Dictionary<string, PythonPureModuleInfo[]> pureModules)
		{
			// Starts empty so that a module that only has classes still yields an empty function
			// sequence.
			var pureModulesToGenerate = Enumerable.Empty<PythonPureModuleInfo>();

			PythonPureModuleInfo[] pureModuleInfo;
			if (pureModules.TryGetValue(moduleName, out pureModuleInfo))
			{
				Log.Info($"   with modulefunctions={pureModuleInfo.Sum(m => m.ModuleFunctions.Count)}");
				pureModulesToGenerate = pureModuleInfo;
			}

			return pureModulesToGenerate;
		}

		/// <summary>
		/// Called once per emitted file, with a backslash-separated path and the complete module
		/// text.
		/// </summary>
		public delegate void CreateFileHandler(string relativePath, string content);

		public static void Run(ScriptingTypeCallResolver types, CreateFileHandler addFile)
		{
			var pythonModules = PythonCodeGenerator.GetPythonModulesFromResources(types.AllTypes.CustomCodeLocations);

			// Grouping makes each module name a unique key, so every module's classes can be found
			// with a single TryGetValue.
			var typesForModules = types.EnumerateRegisteredTypes().GroupBy(n => n.PythonType.ModuleName).ToDictionary(g => g.Key, g => g.ToArray());

			var pureModules = types.EnumerateRegisteredPureModules().GroupBy(n => n.ModuleName).ToDictionary(g => g.Key, g => g.ToArray());


			// Takes the union of both key sets without duplicates and sorts it, so files come out
			// in a stable alphabetical order.
			foreach (var module in typesForModules.Keys.Concat(pureModules.Keys).Distinct().OrderBy(s => s))
			{
				// For example, "pkg.sub" becomes "pkg\sub\__init__.py".
				string filepath = module.Replace(".", "\\") + "\\" + "__init__.py";

				Log.Info("Generating module '" + module + "' in " + filepath);

				var classes = CollectClasses(module, typesForModules);
				var fncs = CollectPureModuleInfos(module, pureModules);

				ScriptingDocAttribute moduleDoc;

				string module_py_content = new PythonModuleTemplate(
							  classes,
							 fncs,
							 types.AllTypes.DirectySerializableTypes, // every making from .net to python probably a differen PythonType (and a different plaintext representation)
							 types.PythonInstanceTypes,
							 types.AbstractTypeImplementations,
							 types.PythonDocForModules.TryGetValue(module, out moduleDoc) ? moduleDoc : null,
							 types

							 ).TransformText();

				// The hand-written code goes first and the generated code is appended to it.
				// MergeModuleCode then lifts a "from __future__ import annotations" line to the
				// top.
				if (pythonModules.TryGetValue(module, out string moduleCode))
				{
					PythonCodeGenerator.Log.Info("   with manually written code, merged.");
					module_py_content = PythonCodeHelper.MergeModuleCode(moduleCode, module_py_content);

					// Removing the entry leaves only modules without generated counterparts for
					// the copy loop below.
					pythonModules.Remove(module);
				}

				addFile(filepath, module_py_content);
			}

			// those who dont have corresponding classes in c#
			foreach (var moduleFile in pythonModules)
			{
				var moduleOfFile = moduleFile.Key;
				// When the name has no dot, LastIndexOf returns -1, so the start index is 0 and
				// the whole name is kept.
				var pythonfilename = moduleOfFile.Substring(moduleFile.Key.LastIndexOf(".") + 1);
				var firstChar = pythonfilename.Substring(0, 1);
				string filepath;

				if (char.IsLetter(firstChar[0]) && firstChar.ToUpperInvariant() == firstChar)
				{
					int lastdot = moduleFile.Key.LastIndexOf(".");
					if (-1 == lastdot)
					{
						filepath = pythonfilename + ".py";
					}
					else
					{
						filepath = moduleOfFile.Substring(0, lastdot).Replace(".", "\\") + "\\" + pythonfilename + ".py"; // expectation:: files with classes have __init__.py for its files
					}
				}
				else
				{
					filepath = moduleOfFile.Replace(".", "\\") + "\\" + "__init__.py";
				}

				Log.Info("Generating copy of manually written " + filepath);
				addFile(filepath, moduleFile.Value);
			}
		}

		private static string ApplyCodeGeneratorVariables(string pythonCode)
		{
			// When the text has no marker, it is returned without running any of the replacements.
			if (false == pythonCode.Contains("%%%"))
			{
				return pythonCode; // performance optimization: most times there is no "%%%" in the  code
			}

			// parse placehodlers for ipcinfo for python
			pythonCode = pythonCode.Replace("%%%IPCINFO_VERSION%%%", "4.6.0.33436");
			pythonCode = pythonCode.Replace("%%%IPCINFO_BUILD_ID%%%", "tags/4.6-release^0@ab0502f706b86525792be6d310fa38bf5f391641");
			pythonCode = pythonCode.Replace("%%%IPCINFO_PRODUCTNAME_SHORT%%%", "calneraPro");
			pythonCode = pythonCode.Replace("%%%IPCINFO_PRODUCTNAME_LONG%%%", "calnera Pro");
			pythonCode = pythonCode.Replace("%%%IPCINFO_WNDCLASSNAME%%%", "VISION4D_IPC_SERVER");

			pythonCode = pythonCode.Replace("%%%IPCINFO_ENVNAME_TRANSPORTTYPE%%%", "VISION4D_IPC_TRANSPORTTYPE");
			pythonCode = pythonCode.Replace("%%%IPCINFO_ENVNAME_CONNECTIONSTRING%%%", "VISIONVR_IPC_CONNECTIONSTRING");

			return pythonCode;
		}

		/// <remarks>
		/// dictionary because generated code can be merged with custom code dynamically on server start
		/// </remarks>
		public static Dictionary<string, string> GetPythonModulesFromResources(IReadOnlyList<System.Tuple<System.Reflection.Assembly, string>> customCodeLocations)  // from all assemblies containing ScriptingTypes
		{
			var embeddedPythonCode = new Dictionary<string, string>();

			foreach (var scriptingAssemblyToPackageCode in customCodeLocations)
			{
				var assembly = scriptingAssemblyToPackageCode.Item1;
				var locationOfEmbeddedPyFiles = scriptingAssemblyToPackageCode.Item2;

				// Only resources ending in ".py" whose names start with the assembly's configured
				// location are taken.
				foreach (var name in assembly.GetManifestResourceNames()
																	   .Where(s => s.EndsWith(".py")
																			   &&  s.StartsWith(locationOfEmbeddedPyFiles)))
				{
					var pythonModuleName = GetPythonTypeNameFromResourceLocation(name, locationOfEmbeddedPyFiles);
					var pythonCodeFromFile = GetContentOfResource(name, assembly);

					// Placeholders are replaced before snippets are applied, and both happen
					// before any merging.
					pythonCodeFromFile = ApplyCodeGeneratorVariables(pythonCodeFromFile);
					pythonCodeFromFile = PythonSnippets.ApplySnippets(pythonCodeFromFile, null);


					// When two resources map to the same module, the newly read code goes in front
					// of the code collected so far.
					if (embeddedPythonCode.ContainsKey(pythonModuleName))
						embeddedPythonCode[pythonModuleName] = PythonCodeHelper.MergeModuleCode(pythonCodeFromFile,
																								embeddedPythonCode[pythonModuleName]);
					else
						embeddedPythonCode[pythonModuleName] = pythonCodeFromFile;
				}

			}

			return embeddedPythonCode;
		}

		/// <summary>
		/// Reads the whole resource as text.
		/// </summary>
		internal static string GetContentOfResource(string nameOfResourceInAssembly,  System.Reflection.Assembly assembly)
		{
#pragma warning disable CA1416 // Validate platform compatibility
			using (var stream = assembly.GetManifestResourceStream(nameOfResourceInAssembly))
			using (var reader = new System.IO.StreamReader(stream))
			{
				var code = reader.ReadToEnd();

				// Trim removes U+FEFF only at the start and end of the text.
				if (code.Contains('\uFEFF'))
				{
					Log.InfoFormat("Stripping BOM from {0}", nameOfResourceInAssembly);
					return code.Trim('\uFEFF');
				}

				return code;
			}
#pragma warning restore CA1416 // Validate platform compatibility
		}

		private static string GetPythonTypeNameFromResourceLocation(string nameOfResourceInAssembly, string locationOfEmbeddedPyFiles)
		{
			// The +1 skips the dot that separates the location from the module path. For example,
			// resource "A.py.foo.bar.py" with location "A.py" gives a start right after "A.py."
			// and yields "foo.bar".
			var startOfNamespace = nameOfResourceInAssembly.IndexOf(locationOfEmbeddedPyFiles) + locationOfEmbeddedPyFiles.Length + 1;
			var end = nameOfResourceInAssembly.LastIndexOf(".py");

			var moduleName =  nameOfResourceInAssembly.Substring(startOfNamespace, end - startOfNamespace);
			// Names that don't end in "__init__" are already the module name.
			if (false == moduleName.EndsWith("__init__"))
				return moduleName;

			// "__init__.py" means the python module name is the parent directory
			var lengthOfPythonModuleName = moduleName.Length - "__init__".Length - 1;

			// For example, "foo.__init__" has length 12, and 12 - 8 - 1 = 3 gives "foo". A bare
			// "__init__" gives -1 and is rejected.
			if (1 > lengthOfPythonModuleName)
				throw new ArgumentException(nameOfResourceInAssembly + ": root packages not supported, move to a subfolder, root starts at " + locationOfEmbeddedPyFiles);

			return moduleName.Substring(0, lengthOfPythonModuleName);
		}
	}
}

/*
 * Builds help entries (PythonScriptItem) for the Python scripting API: modules, types, functions,
 * methods, constants and constructors. It draws on two sources: .NET types and pure modules
 * registered in a ScriptingTypeCallResolver, read through reflection and doc attributes, and
 * hand-written Python module code loaded from resources. The constructor captures the resolver and
 * the filtered module code once, and every query reuses them. For reflected members, the text of
 * ScriptingDocAttribute is parsed in a ":param/:type/:return/:rtype" format, and missing types are
 * filled in from the resolver's type mappings. For Python code, each query runs ParsePythonCode, a
 * line-based scanner that raises callbacks; small state in the callback lambdas links each
 * docstring or deprecation warning to the function, class, method or constant just before it.
 */
using System.Reflection;
using calnera.browser;
using calnera.scripting.ipc.codegenerator;
using calnera.scripting.ipc.start;
using calnera.scripting.ipc.start.callvision4d.fromreflection;
using TeltaTec.Scripting;

namespace calnera.scripting.ipc;

internal class PythonScriptItemFactory : IPythonScriptItemFactory
{
    /// <summary>
    /// Holds the resolver produced by the constructor's delegate. The public queries check it for
    /// null and return empty results when it is missing.
    /// </summary>
    private readonly ScriptingTypeCallResolver resolvedTypes;
    /// <summary>
    /// Maps a module name to its hand-written Python source. It holds only modules that passed the
    /// constructor's filter, so lookups by moduleName miss for every other module.
    /// </summary>
    private readonly Dictionary<string, string> manualPythonModuleCode;

#pragma warning disable IDE0290 // Not useful here.
    /// <summary>
    /// Resolves the API types for the given scope lazily, through the delegate constructor below,
    /// so both constructors share one initialisation path.
    /// </summary>
    public PythonScriptItemFactory(ScriptingTypeScope? apiScope)
        : this(() => DiscoverTypesToRun.ResolverOrThrowWhenMissing(apiScope))
    {
    }
#pragma warning restore IDE0290

    /// <summary>
    /// Calls the delegate exactly once, at construction. The module code is then read from the
    /// custom code locations of the resolver it returned, so the filter below depends on that
    /// resolver.
    /// </summary>
    public PythonScriptItemFactory(Func<ScriptingTypeCallResolver> getResolvedTypes)
    {
        resolvedTypes = getResolvedTypes();

        // Only modules whose name starts with "calnera", not containing "private", and that yield
        // at least one help item are kept for help.
        manualPythonModuleCode = PythonCodeGenerator.GetPythonModulesFromResources(resolvedTypes.AllTypes.CustomCodeLocations)
            .Where(kv => kv.Key.StartsWith("calnera") && !kv.Key.Contains("private") && IsPythonCodeRelevantForHelp(kv.Value))
            .ToDictionary(kv => kv.Key, kv => kv.Value);
    }

    private static readonly Microsoft.Extensions.Logging.ILogger Log = Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(PythonScriptItemFactory));

    /// <summary>
    /// Module-level constants are not produced from either source.
    /// </summary>
    public PythonScriptItem[] GetModuleConstants(string moduleName)
    {
        return [];
    }

    public PythonScriptItem[] GetModuleExceptions(string moduleName)
    {
        return [];
    }

    /// <summary>
    /// Merges two lists: functions of registered pure modules whose name matches moduleName,
    /// skipping members marked ScriptingHiddenAPI or named with a leading underscore, and top-level
    /// functions parsed from the module's Python code. Distinct then drops entries that compare
    /// equal under PythonScriptItem's equality.
    /// </summary>
    public PythonScriptItem[] GetModuleMethods(string moduleName)
    {
        if (null != resolvedTypes)
        {
            PythonScriptItem[] fromScriptingTypesforModule = resolvedTypes.EnumerateRegisteredPureModules().Where(m => m.ModuleName == moduleName)
                .SelectMany(m => m.ModuleFunctions).Where(kv => kv.Value.GetCustomAttribute<ScriptingHiddenAPIAttribute>() == null).Where(kv => !kv.Key.StartsWith("_"))
                .Select(kv => new PythonScriptItem()
                {
                    Name = kv.Key,
                    ItemType = PythonScriptItemType.Method,
                    Deprecated = GetDeprecated(kv.Value.DeclaringType, kv.Key, kv.Value),
                    Description = GetDescription(kv.Value.DeclaringType, kv.Key, kv.Value),
                    Parameter = GetParametersFromDocAttribute(kv.Value),
                    ReturnValue = GetReturnValueFromDocAttribute(kv.Value),
                    Syntax = GetSyntax(kv.Value.DeclaringType, kv.Key, kv.Value)
                }).ToArray();

            // Filled by the parser callbacks below, in the order the functions appear in the
            // source.
            List<PythonScriptItem> parsedFromManualPythonCode = [];

            if (manualPythonModuleCode.TryGetValue(moduleName, out string code))
            {
                // Points to the function that a following docstring or deprecation warning belongs
                // to. A class line or a class method clears it, so text inside classes is never
                // attached to a module function.
                PythonScriptItem? lastModuleFunctionInfo = null;

                ParsePythonCode(code,
                    foundModuleFunction =>
                    {
                        PythonScriptItem itemFunc = new()
                        {
                            Name = foundModuleFunction.FunctionName,
                            ItemType = PythonScriptItemType.Method,
                            Syntax = GetSyntax(foundModuleFunction.FunctionSignature)
                        };
                        parsedFromManualPythonCode.Add(itemFunc);

                        lastModuleFunctionInfo = itemFunc;
                    },
                    foundClass =>
                    {
                        lastModuleFunctionInfo = null;
                    },
                    foundMethodInClass =>
                    {
                        lastModuleFunctionInfo = null;
                    },
                    foundDocString =>
                    {
                        if (null != lastModuleFunctionInfo)
                        {
                            // Every docstring seen while this function is current overwrites the
                            // earlier fields. The parser reports docstrings only inside a function
                            // or class, so this is normally the function's own docstring.
                            lastModuleFunctionInfo.Description = GetDescriptionFromPythonDocString(foundDocString);
                            lastModuleFunctionInfo.Parameter = GetParametersFromPythonDocString(foundDocString);
                            lastModuleFunctionInfo.ReturnValue = GetReturnValueFromPythonDocString(foundDocString);
                        }
                    },
                    foundDeprecatedString =>
                    {
                        if (null != lastModuleFunctionInfo)
                        {
                            lastModuleFunctionInfo.Deprecated = GetDeprecated(foundDeprecatedString);
                        }
                    });
            }

            return fromScriptingTypesforModule.Concat(parsedFromManualPythonCode).Distinct().ToArray();
        }
        else
        {
            return [];
        }
    }

    /// <summary>
    /// Cuts the description off at the first ":param" marker, or at ":return" when there are no
    /// parameters. For example, "Adds values.\r\n:param a: first" gives "Adds values.". Text
    /// without either marker is returned whole and untrimmed.
    /// </summary>
    private static string? GetDescriptionFromPythonDocString(string pythonManualCodeDocString)
    {
        int pos = pythonManualCodeDocString.IndexOf(":param");

        if (-1 == pos)
        {
            pos = pythonManualCodeDocString.IndexOf(":return");

            if (-1 == pos)
            {
                return pythonManualCodeDocString;
            }
        }

        return pythonManualCodeDocString.Substring(0, pos).Trim();
    }

    /// <summary>
    /// Returns the shared empty array, not null, when the docstring documents no parameters, so
    /// callers get the same result as for a reflected method without :param lines.
    /// </summary>
    private static PythonScriptItem.PythonParameter[]? GetParametersFromPythonDocString(string documentation)
    {
        if (documentation.Contains(":param"))
        {
            return ParseParametersFromCalneraDocString(documentation);
        }

        return PythonScriptItem.PythonParameter.Empty;
    }

    /// <summary>
    /// A null return value means the docstring has no return section.
    /// </summary>
    private static PythonScriptItem.PythonReturnValue? GetReturnValueFromPythonDocString(string documentation)
    {
        if (documentation.Contains(":return"))
        {
            return ParseReturnValueFromCalneraDocString(documentation);
        }

        return null;
    }

    private static string? GetDeprecated(string message)
    {
        return message;
    }

    /// <summary>
    /// Turns a Python def line into a display signature: it removes a leading self or cls parameter
    /// and the trailing colon. For example, "def move(self, x, y):" becomes "def move(x, y)" and
    /// "def make(cls):" becomes "def make()". Only the first of self or cls is checked, and only
    /// when it directly follows an opening parenthesis.
    /// </summary>
    private static string? GetSyntax(string methodSignature)
    {
        string pythonSig = methodSignature;
        if (pythonSig.Contains("(self"))
        {
            pythonSig = System.Text.RegularExpressions.Regex.Replace(pythonSig, @"\(self,?\s*", "(").Trim();
        }
        else if (pythonSig.Contains("(cls"))
        {
            pythonSig = System.Text.RegularExpressions.Regex.Replace(pythonSig, @"\(cls,?\s*", "(").Trim();
        }

        if (pythonSig.EndsWith(":"))
        {
            pythonSig = pythonSig.Substring(0, pythonSig.Length - 1);
        }

        return pythonSig;
    }

    /// <summary>
    /// Uses only the first paragraph of the attribute text, the part before the first blank CRLF
    /// line. A missing or empty attribute yields "" rather than null.
    /// </summary>
    private string? GetDescription(Type netType, string funcName, MethodInfo methodInfo)
    {
        ScriptingDocAttribute? doc = methodInfo.GetCustomAttribute<ScriptingDocAttribute>();
        if (string.IsNullOrEmpty(doc?.Documentation))
        {
            return "";
        }

        return doc.Documentation.Split(["\r\n\r\n"], StringSplitOptions.None)[0];
    }

    /// <summary>
    /// Treats an empty deprecation message like a missing attribute, so only a non-empty message
    /// marks the item as deprecated.
    /// </summary>
    private string? GetDeprecated(Type netType, string funcName, MethodInfo methodInfo)
    {
        ScriptingDeprecatedAttribute? deprecatedAttr = methodInfo.GetCustomAttribute<ScriptingDeprecatedAttribute>();
        if (string.IsNullOrEmpty(deprecatedAttr?.DeprecatedMessage))
        {
            return null;
        }

        return deprecatedAttr.DeprecatedMessage;
    }

    /// <summary>
    /// Parses :param and :type lines from the attribute text. Parameters that have a name but no
    /// documented type are then matched by name against the .NET method parameters, and the Python
    /// type is derived from the .NET type. GetParameters is called lazily, once, and only if some
    /// parameter needs it. When no mapping exists, the type stays empty and
    /// PythonTypeIsFromAutoDetect stays false.
    /// </summary>
    private PythonScriptItem.PythonParameter[] GetParametersFromDocAttribute(MethodInfo methodInfo)
    {
        PythonScriptItem.PythonParameter[] parametersWithMaybeMissingType = ParseParametersFromCalneraDocString(methodInfo.GetCustomAttribute<ScriptingDocAttribute>()?.Documentation);

        ParameterInfo[]? parameterInfos = null;
        foreach (PythonScriptItem.PythonParameter parameterWithMissingType in parametersWithMaybeMissingType)
        {
            if (string.IsNullOrEmpty(parameterWithMissingType.PythonType) && !string.IsNullOrEmpty(parameterWithMissingType.Name))
            {
                if (parameterInfos == null)
                {
                    parameterInfos = methodInfo.GetParameters();
                }

                foreach (ParameterInfo parameterInfo in parameterInfos)
                {
                    if (parameterInfo.Name == parameterWithMissingType.Name)
                    {
                        if (!TryDeterminePythonType(parameterInfo.ParameterType, out string pythonTypeAutoDetected))
                        {
                            break;
                        }

                        parameterWithMissingType.PythonType = pythonTypeAutoDetected;
                        parameterWithMissingType.PythonTypeIsFromAutoDetect = true;

                        break;
                    }
                }
            }
        }

        return parametersWithMaybeMissingType;
    }

    /// <summary>
    /// Returns null when the attribute text exists but has no ":return" section. A missing
    /// attribute also ends as null, through the parser's null handling.
    /// </summary>
    private PythonScriptItem.PythonReturnValue? GetReturnValueFromDocAttribute(MethodInfo methodInfo)
    {
        string? json = methodInfo.GetCustomAttribute<ScriptingDocAttribute>()?.Documentation;
        if (null != json && !json.Contains(":return"))
        {
            return null;
        }

        PythonScriptItem.PythonReturnValue? parsedReturnValue = ParseReturnValueFromCalneraDocString(json);

        // Auto-detection is skipped when a type was documented, when the method carries
        // ScriptingCustomCodeAttribute (its Python signature is hand-written, so the .NET return
        // type may not apply), or when the method returns void.
        if (null == parsedReturnValue || !string.IsNullOrEmpty(parsedReturnValue.PythonType) || null != methodInfo.GetCustomAttribute<ScriptingCustomCodeAttribute>()
                || typeof(void) == methodInfo.ReturnType)
        {
            return parsedReturnValue;
        }

        if (TryDeterminePythonType(methodInfo.ReturnType, out string pythonTypeAutoDetected))
        {
            parsedReturnValue.PythonType = pythonTypeAutoDetected;
            parsedReturnValue.PythonTypeIsFromAutoDetect = true;
        }

        return parsedReturnValue;
    }

    /// <summary>
    /// Maps a .NET type to a Python type name. Arrays are handled recursively as list[...], so
    /// int[][] gives list[list[T]] when int maps to T. Other types are looked up first among the
    /// directly serializable types, then among the Python instance types. On failure it returns
    /// false with an empty string.
    /// </summary>
    private bool TryDeterminePythonType(Type dotNetParameterOrReturnTypeForPython, out string pythonType)
    {
        if (dotNetParameterOrReturnTypeForPython.IsArray)
        {
            string pythonTypeName;
            if (TryDeterminePythonType(dotNetParameterOrReturnTypeForPython.GetElementType()!, out pythonTypeName))
            {
                pythonType = "list[" + pythonTypeName + "]";
                return true;
            }
        }
        else
        {
            // Serializable mappings are checked before instance types, so a type present in both
            // maps gets the serializable Python name.
            if (resolvedTypes!.AllTypes.DirectySerializableTypes.TryGetValue(dotNetParameterOrReturnTypeForPython, out PythonNonScriptingTypeMapping? pythonPrimitiveType))
            {
                PythonTypeName pType = pythonPrimitiveType.PythonType;
                pythonType = pType.FullName;
                return true;
            }
            if (resolvedTypes!.PythonInstanceTypes.TryGetValue(dotNetParameterOrReturnTypeForPython, out PythonTypeName pythonBuiltInInstanceType))
            {
                pythonType = pythonBuiltInInstanceType.FullName;
                return true;
            }
        }

        pythonType = string.Empty;
        return false;
    }

    /// <summary>
    /// Builds the signature from the same PythonModuleTemplate used for code generation, so help
    /// matches the generated API. When the method has custom code, the custom Python signature is
    /// used and passed through the self/cls stripper.
    /// </summary>
    private string GetSyntax(Type netType, string funcName, MethodInfo methodInfo)
    {
        PythonModuleTemplate template = new(null, null,
            resolvedTypes!.AllTypes.DirectySerializableTypes,
            resolvedTypes!.PythonInstanceTypes,
            resolvedTypes!.AbstractTypeImplementations,
            null,
            resolvedTypes);

        if (template.GetCustomCode(methodInfo, "", out string scriptingTypeNameAlias, "    ", out _))
        {
            return GetSyntax(scriptingTypeNameAlias);
        }

        template.GetParameterInfos(netType, methodInfo, out string parameterList, out _, out _, out string returnTypeHint, out _, string.Empty);

        // The return type hint from the template is appended directly after the closing
        // parenthesis.
        string call = $"def {funcName}({parameterList}){returnTypeHint}";

        return call;
    }

    /// <summary>
    /// Expects the layout that ParsePythonCode produces: the first CRLF line is the description and
    /// is never parsed, and every later ":" field sits on its own line. ":param name: text" creates
    /// a parameter. ":type name: T" sets the type of a parameter already seen with that name; a
    /// :type line with no earlier matching :param is ignored.
    /// </summary>
    private static PythonScriptItem.PythonParameter[]? ParseParametersFromCalneraDocString(string? calneraDocString)
    {
        if (calneraDocString is null)
        {
            return PythonScriptItem.PythonParameter.Empty;
        }

        IEnumerable<string> allParamLines = calneraDocString.Split("\r\n", StringSplitOptions.RemoveEmptyEntries).Skip(1);

        List<PythonScriptItem.PythonParameter> parameters = [];

        foreach (string paramLine in allParamLines)
        {
            if (paramLine.StartsWith(":param"))
            {
                // Split with a limit of 2, so any colons in the description stay in it. For
                // example, ":param x: value: in mm" gives name "x" and description "value: in mm".
                string[] splitted = paramLine.Replace(":param", "").Trim().Split(":", 2);
                string name = splitted[0].Trim();
                string description = splitted[1].Trim();

                parameters.Add(new PythonScriptItem.PythonParameter { Name = name, Description = description });
            }
            else if (paramLine.StartsWith(":type"))
            {
                string[] splitted = paramLine.Replace(":type", "").Trim().Split(":", 2);
                string name = splitted[0].Trim();

                PythonScriptItem.PythonParameter? found = parameters.FirstOrDefault(p => p.Name == name);

                if (null != found)
                {
                    found.PythonType = splitted[1].Trim();
                }
            }
        }

        return [.. parameters];
    }

    /// <summary>
    /// Takes the text after the last ":return:" or ":returns:" marker and splits it at ":rtype:".
    /// For example, "Sum.\r\n:return: total\r\n:rtype: int" gives description "total" and type
    /// "int". With no rtype the type is "". Callers check for ":return" first, because without a
    /// marker the whole text would become the description.
    /// </summary>
    private static PythonScriptItem.PythonReturnValue? ParseReturnValueFromCalneraDocString(string? calneraDocString)
    {
        if (calneraDocString is null)
        {
            return null;
        }

        string[] returnValueLines = calneraDocString.Split([":return:", ":returns:"], StringSplitOptions.RemoveEmptyEntries).Last().Split(":rtype:");

        string description = returnValueLines[0].Trim();
        string pythonType = returnValueLines.Length > 1 ? returnValueLines[1].Trim() : "";

        return new PythonScriptItem.PythonReturnValue { Description = description, PythonType = pythonType };
    }

    /// <summary>
    /// A module counts as useful for help if the scanner raises at least one function, class,
    /// method, docstring, deprecation or type-alias event. Class constants and plain statements are
    /// not considered, because no callbacks are passed for them.
    /// </summary>
    private static bool IsPythonCodeRelevantForHelp(string pythonCodeForModule)
    {
        bool weDisplaySomething = false;
        ParsePythonCode(pythonCodeForModule,
            foundModuleFunction =>
            {
                weDisplaySomething = true;
            },
            foundClass =>
            {
                weDisplaySomething = true;
            },
            foundMethodInClass =>
            {
                weDisplaySomething = true;
            },
            foundDocString =>
            {
                weDisplaySomething = true;
            },
            foundDeprecatedString =>
            {
                weDisplaySomething = true;
            },
            foundTypeAlias =>
            {
                weDisplaySomething = true;
            });

        return weDisplaySomething;
    }

    /// <summary>
    /// A single forward pass, line by line, with no real Python parsing. It tracks whether the
    /// current line is inside a class, a top-level function or a docstring, and raises the matching
    /// callback for each recognised line. Any callback may be null, in which case that event is
    /// dropped. Class constants are reported only for lines tagged "#show_const_in_help", and other
    /// indented lines go to foundStatement.
    /// </summary>
    internal static void ParsePythonCode(string pythonCodeForModule, Action<FoundModuleFunction>? foundModuleFunction, Action<string>? foundClass, Action<FoundMethod>? foundMethodInClass, Action<string>? foundDocString,
                Action<string>? foundDeprecatedString, Action<FoundTypeAlias>? foundTypeAlias = null, Action<FoundConstInClass>? foundConstInClass = null, Action<string>? foundStatement = null)
    {
        System.Text.RegularExpressions.Regex startsWithWhitespace = new(@"^\s+");
        // Matches a class only when its line has a non-empty parenthesised base list, as in "class
        // Point(Base):". "class Point:" does not match and falls through to the top-level branch.
        System.Text.RegularExpressions.Regex regClass = new(@"^class\s+(\S+)\s*\(.+\)");
        System.Text.RegularExpressions.Regex regMemb = new(@"^\s+def\s+(\S+)\s*(\(.+\).*)$");
        // A docstring delimiter must be alone on its line. Text on the same line as the quotes is
        // not recognised as a docstring.
        System.Text.RegularExpressions.Regex regDoc = new(@"^\s*""""""\s*$");
        System.Text.RegularExpressions.Regex regModFunc = new(@"^def\s+(\S+)\s*(\(.*\).*)$");
        // Recognises an indented warnings.warn("message", ... DeprecationWarning ...) call that
        // ends the line, and captures the quoted message.
        System.Text.RegularExpressions.Regex regDeprecateWarning = new(@"^\s+warnings.warn\(\""(.+?)\"".+?DeprecationWarning.+?\)$");
        System.Text.RegularExpressions.Regex typeAlias = new(@"^(\S+)\s*=\s*(\S+)\s*$");
        // Matches an indented "NAME = value #show_const_in_help" line, capturing a name and a
        // value that contain no spaces.
        System.Text.RegularExpressions.Regex constInClass = new(@"^\s+(\S+)\s*=\s*(\S+)\s*#show_const_in_help.*$");

        bool inClass = false, inModuleFunction = false, inDoctring = false;
        string docString = string.Empty;
        string currentClassName = string.Empty;


        // Blank lines are removed before the loop, so they neither end a class nor split a
        // docstring.
        foreach (string line in PythonCodeHelper.SplitIntoLines(pythonCodeForModule).Where(s => !string.IsNullOrWhiteSpace(s)))
        {
            if (line.StartsWith("#") || string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            // The docstring check comes first, so lines inside a docstring are never mistaken for
            // code. The same test both opens and closes a docstring.
            if (regDoc.IsMatch(line))
            {
                // Found opening or closing """ docs comment chars.

                if (inDoctring)
                {
                    // Docstrings outside a class or top-level function, such as a module
                    // docstring, are collected but never reported.
                    if ((inClass || inModuleFunction) && !string.IsNullOrWhiteSpace(docString) && null != foundDocString)
                    {
                        foundDocString(docString);
                    }

                    docString = string.Empty;
                }

                inDoctring = !inDoctring;
            }
            else if (inDoctring)
            {
                string docLine = line.Trim();

                if (!string.IsNullOrEmpty(docLine))
                {
                    // Ordinary lines are joined with spaces into one paragraph, while lines
                    // starting with ":" begin a new CRLF line. This produces the layout the
                    // :param/:return parsers expect. For example, "Adds.", "More.", ":param a: x"
                    // becomes "Adds. More.\r\n:param a: x".
                    if (string.IsNullOrEmpty(docString))
                    {
                        docString = docLine;
                    }

                    else
                    {
                        if (docLine.StartsWith(":"))
                        {
                            docString += "\r\n" + docLine;
                        }
                        else
                        {
                            docString += " " + docLine;
                        }
                    }
                }
            }
            else if (regDeprecateWarning.IsMatch(line))
            {
                // Deprecation warnings are reported with no scope check, and callers decide which
                // item they belong to.
                string deprecatedMessage = regDeprecateWarning.Match(line).Groups[1].ToString();
                foundDeprecatedString?.Invoke(deprecatedMessage);
            }
            else if (regClass.Match(line) is System.Text.RegularExpressions.Match classMatch && classMatch.Success)
            {
                // Entering a class ends any top-level function scope. Nested classes are not
                // distinguished, because only lines starting at column 0 match.
                currentClassName = classMatch.Groups[1].Value;
                inClass = true;
                inModuleFunction = false;
                foundClass?.Invoke(currentClassName);
            }
            else if (regModFunc.Match(line) is System.Text.RegularExpressions.Match modFuncMatch && modFuncMatch.Success)
            {
                // A column-0 def ends class scope, so later indented defs are not reported as
                // class methods until another class line appears.
                inModuleFunction = true;
                inClass = false;

                string name = modFuncMatch.Groups[1].Value;
                string signature = modFuncMatch.Groups[2].Value;
                string fancierSig = "def " + name + signature;

                foundModuleFunction?.Invoke(new FoundModuleFunction(name, fancierSig));
            }
            else if (startsWithWhitespace.IsMatch(line))
            {
                // Indented lines inside a class are tried first as methods, then as tagged
                // constants, and otherwise passed on as statements. When foundMethodInClass is
                // null, an indented def also falls through to the constant check and
                // foundStatement.
                if (inClass && foundMethodInClass is not null)
                {
                    // We are in a class and see something like: "     def method1(self):"
                    if (regMemb.Match(line) is { Success: true } matchClassMethod)
                    {
                        string name = matchClassMethod.Groups[1].Value;
                        string signature = matchClassMethod.Groups[2].Value;
                        string fancierSig = "def " + name + signature;

                        foundMethodInClass?.Invoke(new FoundMethod(currentClassName, name, fancierSig));
                        continue;
                    }
                }

                if (inClass && foundConstInClass != null)
                {
                    // We are in a class and see something like: "     CLS_Name = 75 #show_const_in_help"
                    if (constInClass.Match(line) is { Success: true } matchConstInClass)
                    {
                        string name = matchConstInClass.Groups[1].Value;
                        string val = matchConstInClass.Groups[2].Value;

                        foundConstInClass?.Invoke(new FoundConstInClass(currentClassName, name, val));
                        continue;
                    }
                }

                foundStatement?.Invoke(line);
            }

            else
            {
                // Any other column-0 line ends both class and function scope, so later docstrings
                // are not reported until a new def or class line.
                inClass = false;
                inModuleFunction = false;

                // We can define type aliases, we remember them.
                if (foundTypeAlias is not null)
                {
                    if (typeAlias.Match(line) is System.Text.RegularExpressions.Match typeAliasMatch && typeAliasMatch.Success)
                    {
                        string typeName = typeAliasMatch.Groups[1].Value;
                        string derivedFrom = typeAliasMatch.Groups[2].Value;

                        // A right-hand side that starts with a quote or a digit 1–9 is a value,
                        // not a type name. For example, "Alias = Point" is reported, while "LIMIT
                        // = 5" and "NAME = 'x'" are not.
                        if (!constValuesStartWithThis.Contains(derivedFrom.ElementAtOrDefault(0)))
                        {
                            foundTypeAlias(new FoundTypeAlias(typeName, derivedFrom));
                        }
                    }
                }
            }
        }
    }

    private static readonly char[] constValuesStartWithThis = ['"', '\'', '1', '2', '3', '4', '5', '6', '7', '8', '9'];

    internal struct FoundClass(string name)
    {
        public string Name { get; } = name;
    }

    /// <summary>
    /// Carries the enclosing class name with the method, so callers can filter by type.
    /// MethodSignature is "def name(...)" and still includes the trailing colon.
    /// </summary>
    internal struct FoundMethod(string className, string methodName, string methodSignature)
    {
        public string ClassName { get; } = className;

        public string MethodName { get; } = methodName;
        public string MethodSignature { get; } = methodSignature;
    }

    /// <summary>
    /// FunctionSignature is rebuilt as "def name(...)" from the matched line and keeps the trailing
    /// colon, which GetSyntax(string) removes later.
    /// </summary>
    internal struct FoundModuleFunction(string functionName, string functionSignature)
    {
        public string FunctionName { get; } = functionName;
        public string FunctionSignature { get; } = functionSignature;
    }

    /// <summary>
    /// NewName is the alias defined on the left of "=", and ExistingName is the name it is assigned
    /// from.
    /// </summary>
    internal struct FoundTypeAlias(string newName, string existingName)
    {
        public string NewName { get; } = newName;
        public string ExistingName { get; } = existingName;
    }

    /// <summary>
    /// Value is the raw text after "=", such as "75" or "'red'". It is not evaluated.
    /// </summary>
    internal struct FoundConstInClass(string className, string valueName, string value)
    {
        public string ClassName { get; } = className;
        public string ValueName { get; } = valueName;
        public string Value { get; } = value;
    }

    /// <summary>
    /// Merges three sources: registered types in the module, manual-code type mappings for the
    /// module, and classes found in the module's Python code. Names with a leading underscore are
    /// excluded from every source.
    /// </summary>
    public PythonScriptItem[] GetModuleTypes(string moduleName)
    {
        if (null != resolvedTypes)
        {
            IEnumerable<PythonScriptItem> fromScriptingTypesforModule = resolvedTypes.EnumerateRegisteredTypes().Where(t => t.PythonType.ModuleName == moduleName).Where(t => !t.PythonType.TypeName.StartsWith("_"))
                .Select(t => new PythonScriptItem()
                {
                    Name = t.PythonType.TypeName,
                    ItemType = PythonScriptItemType.Type,
                    Description = t.NetType.GetCustomAttribute<ScriptingDocAttribute>()?.Documentation,
                    Deprecated = t.NetType.GetCustomAttribute<ScriptingDeprecatedAttribute>()?.DeprecatedMessage
                });

            List<PythonScriptItem> fromManualCodeMappings = resolvedTypes.AllTypes.DirectySerializableTypes
                .Where(t => t.Value.MapType == PythonNonScriptingTypeMapping.Map.ManualCode)
                .Where(t => t.Value.PythonType.ModuleName == moduleName)
                .Where(t => !t.Value.PythonType.TypeName.StartsWith("_"))
                .Select(t => new PythonScriptItem()
                {
                    Name = t.Value.PythonType.TypeName,
                    ItemType = PythonScriptItemType.Type
                }).ToList();

            // We don't do a precise parsing of the python code here, just to get the types and their description.
            List<PythonScriptItem> parsedFromManualPythonCode = [];

            if (manualPythonModuleCode.TryGetValue(moduleName, out string code))
            {
                // currentClass is the item for the class being scanned.
                // nextDocStringIsForThisClass lets only the docstring right after the class line
                // describe it. nextDeprecateWarningIsForThisClass lets a warning inside __init__
                // mark the class as deprecated.
                PythonScriptItem? currentClass = null, nextDocStringIsForThisClass = null, nextDeprecateWarningIsForThisClass = null;

                ParsePythonCode(code,
                    foundModuleFunction =>
                    {
                        currentClass = null;
                        nextDocStringIsForThisClass = null;
                        nextDeprecateWarningIsForThisClass = null;
                    },
                    foundClass =>
                    {
                        // A class that already has a manual-code mapping reuses that item, so its
                        // docstring and deprecation fill the mapped entry instead of adding a
                        // duplicate.
                        currentClass = fromManualCodeMappings.FirstOrDefault(t => t.Name == foundClass);

                        if (null == currentClass)
                        {
                            PythonScriptItem c = new()
                            {
                                Name = foundClass,
                                ItemType = PythonScriptItemType.Type
                            };
                            parsedFromManualPythonCode.Add(c);
                            currentClass = c;
                        }

                        nextDocStringIsForThisClass = currentClass;
                        nextDeprecateWarningIsForThisClass = null;
                    },
                    foundMethodInClass =>
                    {
                        if (foundMethodInClass.MethodName == "__init__" && currentClass is not null)
                        {
                            nextDeprecateWarningIsForThisClass = currentClass;
                        }
                        else
                        {
                            nextDeprecateWarningIsForThisClass = null;
                        }
                        // A docstring that follows a method belongs to the method, so it must not
                        // overwrite the class description.
                        nextDocStringIsForThisClass = null;
                    },
                    foundDocString =>
                    {
                        if (null != nextDocStringIsForThisClass)
                        {
                            nextDocStringIsForThisClass.Description = foundDocString;
                            nextDocStringIsForThisClass = null;
                        }
                    },
                    foundDeprecatedString =>
                    {
                        if (null != nextDeprecateWarningIsForThisClass)
                        {
                            nextDeprecateWarningIsForThisClass.Deprecated = foundDeprecatedString;
                            // Cleared after the first warning, so later warnings in the same
                            // __init__ do not replace the first message.
                            nextDeprecateWarningIsForThisClass = null;
                        }
                    });
            }

            // The underscore filter for parsed classes is applied here, after parsing, so private
            // classes still update the parser state while scanning.
            return fromScriptingTypesforModule.Concat(fromManualCodeMappings).Concat(parsedFromManualPythonCode.Where(t => !t.Name.StartsWith("_"))).Distinct().ToArray();
        }
        else
        {
            return [];
        }
    }

    /// <summary>
    /// Collects module names from registered types, pure modules and the filtered manual code,
    /// removes duplicates and sorts them by name. Each module gets its description from
    /// PythonDocForModules when one exists.
    /// </summary>
    public PythonScriptItem[] GetModules()
    {
        if (null != resolvedTypes)
        {
            return resolvedTypes.EnumerateRegisteredTypes().Select(t => t.PythonType.ModuleName).Concat(resolvedTypes.EnumerateRegisteredPureModules().Select(g => g.ModuleName)).Concat(manualPythonModuleCode.Keys)
                .Distinct().OrderBy(name => name).Select(name => new PythonScriptItem
                {
                    Name = name,
                    ItemType = PythonScriptItemType.Module,
                    Description = resolvedTypes.PythonDocForModules.TryGetValue(name, out ScriptingDocAttribute? doc) ? doc.Documentation : null
                }).ToArray();
        }
        else
        {
            return [];
        }
    }

    public PythonScriptItem[] GetTypeConstants(string moduleName, string typeName)
    {
        if (null != resolvedTypes)
        {
            // Registered constants are typed by their value: a string value gives StringConstant,
            // and any other value gives IntegerConstant.
            IEnumerable<PythonScriptItem> fromScriptingConsts = resolvedTypes.EnumerateRegisteredTypes().Where(t => t.PythonType.ModuleName == moduleName && t.PythonType.TypeName == typeName)
               .SelectMany(t => t.Consts).Where(c => !c.Name.StartsWith("_"))
                .Select(c => new PythonScriptItem()
                {
                    Name = c.Name,
                    ItemType = c.Value is string ? PythonScriptItemType.StringConstant : PythonScriptItemType.IntegerConstant,
                    Description = c.Doc?.Documentation,
                    Deprecated = c.Deprecated?.DeprecatedMessage
                });

            // Stays null unless the manual code contains a tagged constant for this type. Only in
            // that case is the second source concatenated.
            List<PythonScriptItem>? fromManualCode = null;

            if (manualPythonModuleCode.TryGetValue(moduleName, out string code))
            {
                // Tracks the constant that was just read. Only a docstring that comes directly
                // after it becomes its description, and every other event clears it.
                PythonScriptItem? foundConst = null;

                ParsePythonCode(code,
                    foundModuleFunction =>
                    {
                        foundConst = null;
                    },
                    foundClass =>
                    {
                        foundConst = null;
                    },
                    foundMethodInClass =>
                    {
                        foundConst = null;
                    },
                    foundDocString =>
                    {
                        if (null != foundConst)
                        {
                            foundConst.Description = foundDocString;
                            foundConst = null;
                        }
                    },
                    foundDeprecatedString =>
                    {
                        foundConst = null;
                    },
                    foundTypeAlias =>
                    {
                        foundConst = null;
                    },
                    foundConstInClass =>
                    {
                        // Matches by class name only, within the code of moduleName. For example,
                        // "    RED = 1 #show_const_in_help" inside "class Color(Enum):" gives an
                        // IntegerConstant RED for typeName "Color", while a non-integer value such
                        // as "'red'" gives a StringConstant.
                        if (foundConstInClass.ClassName == typeName)
                        {
                            foundConst = new PythonScriptItem()
                            {
                                ItemType = int.TryParse(foundConstInClass.Value, out int _) ? PythonScriptItemType.IntegerConstant : PythonScriptItemType.StringConstant,
                                Name = foundConstInClass.ValueName,
                            };
                            fromManualCode ??= [];
                            fromManualCode.Add(foundConst);
                        }
                        else
                        {
                            foundConst = null;
                        }
                    },
                    foundOtherStatement =>
                    {
                        foundConst = null;
                    });
            }

            return null == fromManualCode ? fromScriptingConsts.ToArray() : fromScriptingConsts.Concat(fromManualCode).ToArray();
        }
        else
        {
            return [];
        }
    }

    /// <summary>
    /// Prefers the first registered type with this module and name that has a .NET constructor. Its
    /// entry uses the constructor's doc text, or a default sentence, and a fixed parameterless
    /// syntax. Otherwise it falls back to an __init__ method found in the module's Python code.
    /// </summary>
    public PythonScriptItem? GetTypeConstructor(string moduleName, string typeName)
    {
        if (null != resolvedTypes)
        {
            PythonTypeInfo[] fromScriptingTypes = resolvedTypes.EnumerateRegisteredTypes().Where(t => t.PythonType.ModuleName == moduleName && t.PythonType.TypeName == typeName).ToArray();

            if (fromScriptingTypes.Any())
            {
                PythonTypeInfo typeInfo = fromScriptingTypes[0];

                if (null != typeInfo.ConstructorInfo)
                {
                    ScriptingDocAttribute? doc = typeInfo.ConstructorInfo?.GetCustomAttribute<ScriptingDocAttribute>();

                    return new PythonScriptItem()
                    {
                        ItemType = PythonScriptItemType.Constructor,
                        Name = typeInfo.ConstructorFunctionName!,
                        Description = doc?.Documentation ?? "Creates a new instance.",
                        Syntax = "def __init__() -> None"
                    };
                }
            }

            // Reached also for a registered type without ConstructorInfo. It returns null when the
            // module has no manual code or when no matching __init__ is found.
            if (manualPythonModuleCode.TryGetValue(moduleName, out string code))
            {
                PythonScriptItem? ctorInfo = null;
                PythonScriptItem? setDocStringForCtor = null;

                ParsePythonCode(code,
                    foundModuleFunction =>
                    {
                        setDocStringForCtor = null;
                    },
                    foundClass =>
                    {
                        setDocStringForCtor = null;
                    },
                    foundMethodInClass =>
                    {
                        // If the class defines __init__ more than once, the last one found becomes
                        // the result.
                        if (foundMethodInClass.ClassName == typeName && foundMethodInClass.MethodName == "__init__")
                        {
                            ctorInfo = new PythonScriptItem()
                            {
                                ItemType = PythonScriptItemType.Constructor,
                                Name = typeName,
                                Syntax = GetSyntax(foundMethodInClass.MethodSignature),
                                Description = "Creates a new instance."
                            };
                            setDocStringForCtor = ctorInfo;
                        }
                        else
                        {
                            setDocStringForCtor = null;
                        }
                    },
                    foundDocString =>
                    {
                        if (null != setDocStringForCtor)
                        {
                            // The docstring fields replace the default "Creates a new instance."
                            // description.
                            setDocStringForCtor.Description = GetDescriptionFromPythonDocString(foundDocString);
                            setDocStringForCtor.Parameter = GetParametersFromPythonDocString(foundDocString);
                            setDocStringForCtor.ReturnValue = GetReturnValueFromPythonDocString(foundDocString);
                        }
                    },
                    foundDeprecatedString =>
                    {
                        if (null != setDocStringForCtor)
                        {
                            setDocStringForCtor.Deprecated = GetDeprecated(foundDeprecatedString);
                        }
                    });

                return ctorInfo;
            }
        }

        return null;
    }

    /// <summary>
    /// Lists members only for types mapped through manual code. The second element of each pair in
    /// the property map becomes the member name, and names with a leading underscore are skipped.
    /// Registered scripting types contribute no members here.
    /// </summary>
    public PythonScriptItem[] GetTypeMembers(string moduleName, string typeName)
    {
        if (null != resolvedTypes)
        {
            return resolvedTypes.AllTypes.DirectySerializableTypes.Where(t => t.Value.MapType == PythonNonScriptingTypeMapping.Map.ManualCode)
                    .Where(t => t.Value.PythonType.ModuleName == moduleName).Where(t => t.Value.PythonType.TypeName == typeName)
                    .SelectMany(t => t.Value.PropertyMapFromDotNetToPython)
                    .Where(p => !p.Item2.StartsWith("_"))
                    .Select(
                        tuple => new PythonScriptItem()
                        {
                            Name = tuple.Item2,
                            ItemType = PythonScriptItemType.Member
                        }
                    )
                    .ToArray();
        }
        else
        {
            return [];
        }
    }

    public PythonScriptItem[] GetTypeMethods(string moduleName, string typeName)
    {
        if (null != resolvedTypes)
        {
            // Combines instance members, except the one registered as the type's custom equals
            // function, with static members. Members marked ScriptingHiddenAPI or named with a
            // leading underscore are then removed.
            IEnumerable<PythonScriptItem> fromScriptingTypes = resolvedTypes.EnumerateRegisteredTypes().Where(t => t.PythonType.ModuleName == moduleName && t.PythonType.TypeName == typeName)
                .SelectMany(t => t.InstanceMember.Where(kv => kv.Key != t.CustomEqualsFunction).Concat(t.StaticMember).Select(m => new { type = t, member = m }))
                .Where(memberOnType => memberOnType.member.Value.GetCustomAttribute<ScriptingHiddenAPIAttribute>() == null).Where(memberOnType => !memberOnType.member.Key.StartsWith("_"))
                .Select(memberOnType => new PythonScriptItem()
                {
                    Name = memberOnType.member.Key,
                    ItemType = PythonScriptItemType.Method,
                    Deprecated = GetDeprecated(memberOnType.type.NetType, memberOnType.member.Key, memberOnType.member.Value),
                    Description = GetDescription(memberOnType.type.NetType, memberOnType.member.Key, memberOnType.member.Value),
                    Syntax = GetSyntax(memberOnType.type.NetType, memberOnType.member.Key, memberOnType.member.Value),
                    Parameter = GetParametersFromDocAttribute(memberOnType.member.Value),
                    ReturnValue = GetReturnValueFromDocAttribute(memberOnType.member.Value)
                });

            List<PythonScriptItem> parsedFromManualPythonCode = [];

            // Scans the code twice. The first pass finds a top-level alias such as "Alias =
            // RealClass" whose new name equals typeName, so that methods of the aliased class are
            // included. The alias usually comes after the class, so it must be known before the
            // second pass collects methods. If several aliases match, the last one wins.
            if (manualPythonModuleCode.TryGetValue(moduleName, out string? code))
            {
                string? typeAlias = null;

                ParsePythonCode(code,
                    null,
                    null,
                    null,
                    null,
                    null, foundTypeAlias =>
                    {
                        if (foundTypeAlias.NewName == typeName)
                        {
                            typeAlias = foundTypeAlias.ExistingName;
                        }
                    },
                    null,
                    null);

                PythonScriptItem? lastMethodInfo = null;

                ParsePythonCode(code,
                    foundModuleFunction =>
                    {
                        lastMethodInfo = null;
                    },
                    foundClass =>
                    {
                        lastMethodInfo = null;
                    },
                    foundMethodInClass =>
                    {
                        // Methods whose names start with "__", including __init__, are left out.
                        // Any other event clears lastMethodInfo, so a following docstring is not
                        // attached to the wrong method.
                        if (foundMethodInClass.ClassName == typeName || foundMethodInClass.ClassName == typeAlias)
                        {
                            if (!foundMethodInClass.MethodName.StartsWith("__"))
                            {
                                lastMethodInfo = new PythonScriptItem()
                                {
                                    Name = foundMethodInClass.MethodName,
                                    ItemType = PythonScriptItemType.Method,
                                    Syntax = GetSyntax(foundMethodInClass.MethodSignature),
                                };
                                parsedFromManualPythonCode.Add(lastMethodInfo);

                                return;
                            }
                        }
                        lastMethodInfo = null;
                    },
                    foundDocString =>
                    {
                        if (null != lastMethodInfo)
                        {
                            lastMethodInfo.Description = GetDescriptionFromPythonDocString(foundDocString);
                            lastMethodInfo.Parameter = GetParametersFromPythonDocString(foundDocString);
                            lastMethodInfo.ReturnValue = GetReturnValueFromPythonDocString(foundDocString);
                        }
                    },
                    foundDeprecatedString =>
                    {
                        if (null != lastMethodInfo)
                        {
                            lastMethodInfo.Deprecated = GetDeprecated(foundDeprecatedString);
                        }
                    });
            }

            // No de-duplication here: a method that is both registered and written in Python
            // appears twice.
            return fromScriptingTypes.Concat(parsedFromManualPythonCode).ToArray();
        }
        else
        {
            return [];
        }
    }
}

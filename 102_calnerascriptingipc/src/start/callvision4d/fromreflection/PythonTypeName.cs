namespace calnera.scripting.ipc.start.callvision4d.fromreflection;

/// <summary>
/// Holds the full name of a python type and provides accessors for the module and
/// the name without the module.
/// </summary>
public struct PythonTypeName
{
    public PythonTypeName(string moduleNamePlusTypeName)
    {
        FullName = moduleNamePlusTypeName ?? throw new System.ArgumentNullException();
    }

    public string FullName { get; }

    public string ModuleName
    {
        get
        {
            // Splits at the last dot, so "a.b.C" gives module "a.b"; a name without a dot has an
            // empty module.
            var idx = FullName.LastIndexOf('.');
            if (-1 == idx)
            {
                return string.Empty;
            }
            return FullName[..idx];
        }
    }

    public string TypeName
    {
        get
        {
            // The part after the last dot, so "a.b.C" gives "C"; a name without a dot is returned
            // whole.
            var idx = FullName.LastIndexOf('.');
            if (-1 == idx)
            {
                return FullName;
            }
            return FullName[(idx + 1)..];
        }
    }
}

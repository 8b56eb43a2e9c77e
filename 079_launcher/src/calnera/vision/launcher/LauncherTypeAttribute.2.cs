/*
 * An assembly-level attribute names a single launcher type, keeping only its name string and
 * resolving it to a Type each time LauncherType is read.
 */
namespace calnera.vision.launcher;

[System.AttributeUsage(
    System.AttributeTargets.Assembly,
    Inherited = false,
    AllowMultiple = false)]
public sealed class LauncherTypeAttribute : System.Attribute
{
    private readonly string m_launcherTypeName;

    public LauncherTypeAttribute(System.Type launcherType)
    {
        // Storing the assembly-qualified name lets GetType find the type in any loadable assembly.
        m_launcherTypeName = launcherType.AssemblyQualifiedName;
    }

    public LauncherTypeAttribute(string launcherType)
    {
        m_launcherTypeName = launcherType;
    }

    public System.Type LauncherType
    {
        // Returns null when the name cannot be resolved.
        get => System.Type.GetType(m_launcherTypeName);
    }

    public override bool Equals(object obj)
    {
        if (obj == this) return true;

        var type = obj as LauncherTypeAttribute;
        // Compares stored names only, so a string-built attribute equals a Type-built one only if
        // its string is the identical assembly-qualified name.
        return (type != null) && (type.m_launcherTypeName == this.m_launcherTypeName);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}

using System;

namespace calnera.vision.launcher;

/// <summary>
/// Default attribute for specifying the <see cref="ILauncher"/> that is used to start and stop a program.
/// Provides a stable signature across assemblies.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
public sealed class LauncherTypeAttribute : Attribute
{
	#region Fields

	/// <summary>Type name of the launcher type.</summary>
	private readonly string m_launcherTypeName;

	#endregion Fields

	#region .ctor

	/// <summary>Creates a new LauncherTypeAttribute for the specified type.</summary>
	/// <param name="launcherType">Type that is derived from <see cref="ILauncher"/>.</param>
	public LauncherTypeAttribute(Type launcherType)
	{
		// Keeps the assembly-qualified name so lookup works from any assembly; a null type throws
		// here.
		m_launcherTypeName = launcherType.AssemblyQualifiedName;
	}

	/// <summary>Creates a new LauncherTypeAttribute for the specified type.</summary>
	/// <param name="launcherType">Type that is derived from <see cref="ILauncher"/>.</param>
	public LauncherTypeAttribute(String launcherType)
	{
		m_launcherTypeName = launcherType;
	}

	#endregion .ctor

	#region Properties

	/// <summary>Type of the Launcher that shall be used to execute this program.</summary>
	public Type LauncherType
	{
		// Resolved on every read; yields null when the name does not resolve.
		get { return System.Type.GetType(m_launcherTypeName); }
	}

	#endregion Properties

	#region Overrides

	public override bool Equals(object obj)
	{
		if (obj == this) return true;

		var attribute = obj as LauncherTypeAttribute;
		// Compares stored names only: a short and a qualified name for one type differ.
		return attribute != null && attribute.m_launcherTypeName == m_launcherTypeName;
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	#endregion Overrides
}

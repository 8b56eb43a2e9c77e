/*
 * Collects a feature's id, name and an ordered list of PyValueDescriptor objects for scripts.
 * ToParameter turns them into a StoredFeatureParameter, converting each value descriptor in list
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.objectstore.features;
using TeltaTec.Scripting;

namespace calnera.objectstore.scripting.calnera_objects;

/// <summary>
/// Represents a feature with one or more values
/// </summary>
[ScriptingType(CLASS_NAME)]
[ScriptingDoc(
@"This type represents a feature with one or more values which can be stored in the object store"
)]
[System.Reflection.Obfuscation]
[ScriptingTypeScope(TeltaTec.Scripting.ScriptingTypeScope.FullAPI)]
[ScriptingTypeScope(TeltaTec.Scripting.ScriptingTypeScope.OperationAPI)]
public class PyFeatureDescriptor
{
    internal const string CLASS_NAME = "calnera_objects.FeatureDescriptor";
    /// <summary>
    /// Null until set_id is called. Until then get_id falls back to the name.
    /// </summary>
    private string? m_id;
    /// <summary>
    /// Starts as "name" until set_name changes it.
    /// </summary>
    private string m_name = "name";
    private List<PyValueDescriptor> m_values = new List<PyValueDescriptor>();
    
    [ScriptingIgnore]
    public override bool Equals(object? obj)
    {
        // Compares only id and name. The value lists play no part in equality.
        return obj is PyFeatureDescriptor fd && fd.m_id == m_id && m_name == fd.m_name;
    }

    [ScriptingIgnore]
    #pragma warning disable CS0809
    #pragma warning restore CS0809
    public override int GetHashCode() => base.GetHashCode();


    [ScriptingName("get_id")]
    [ScriptingDoc(
@"Gets the ID of this feature descriptor.

:return: ID for the feature descriptor"
)]
    public string get_id() => m_id ?? m_name;

    [ScriptingName("set_id")]
    [ScriptingDoc(
@"Sets a custom ID for this feature descriptor.

:param id: Custom ID"
)]
    public void set_id(string id) => m_id = id;

    [ScriptingName("get_name")]
    [ScriptingDoc(
@"Gets the name of this feature descriptor.

:return: Feature descriptor name"
)]
    public string get_name() => m_name;

    [ScriptingName("set_name")]
    [ScriptingDoc(
@"Sets a custom name for this feature descriptor.

:param name: Custom name"
)]
    public void set_name(string name) => m_name = name;

    [ScriptingName("get_values")]
    [ScriptingDoc(
@"Gets the values of this feature descriptor.

:return: All the values stored in this feature descriptor"
)]
    public PyValueDescriptor[] get_values() => m_values.ToArray();

    [ScriptingName("add_value")]
    [ScriptingDoc(
@"Adds a value to this feature descriptor.

:param value: Value to be added"
)]
    public void add_value(PyValueDescriptor value) => m_values.Add(value);

    [ScriptingIgnore]
    internal StoredFeatureParameter ToParameter()
    {
        // The id comes from get_id, so it falls back to the name. Values keep the order in which
        // they were added.
        return new()
        {
            Identifier = get_id(),
            Name = get_name(),
            Values = m_values.Select(v => v.ToParameterValue()).ToArray()
        };
    }
}

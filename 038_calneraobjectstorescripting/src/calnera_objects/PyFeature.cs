/*
 * Holds a named feature's values for scripts in a dictionary, paired with a per-key descriptor
 * that records unit and data type. The Python-side methods __setitem__, __getitem__, __len__ and
 * the others make it act like a dict. __setitem__ accepts a plain value, a host-side tuple or a
 * JSON array, and SetFeatureValue turns each of these into a stored value plus a descriptor.
 * set_value writes a value and adds a descriptor only when the key has none. ToParameter packs the
 * descriptors, not the values, into a StoredFeatureParameter for the object store.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using calnera.objectstore.features;

using Newtonsoft.Json.Linq;

using TeltaTec.Scripting;

namespace calnera.objectstore.scripting.calnera_objects;

[ScriptingType(CLASS_NAME)]
[ScriptingDoc(
@"This type represents object features."
)]
[ScriptingTypeScope(TeltaTec.Scripting.ScriptingTypeScope.FullAPI)]
[ScriptingTypeScope(TeltaTec.Scripting.ScriptingTypeScope.OperationAPI)]
public class PyFeature
{
    internal const string CLASS_NAME = "calnera_objects.Feature";

    /// <summary>
    /// Raw value per key. Every getter, len, keys, items and clear read or change only this
    /// dictionary.
    /// </summary>
    private Dictionary<string, object> m_values = new Dictionary<string, object>();
    /// <summary>
    /// Unit and data type per key, kept beside m_values by SetFeatureValue, set_value and
    /// RemoveValue. This is what ToParameter exports.
    /// </summary>
    private Dictionary<string, StoredFeatureParameterValue> m_featureDescriptor = new Dictionary<string, StoredFeatureParameterValue>();

    public string name { get; set; }

    [ScriptingIgnore]
    public override bool Equals(object? obj)
    {
        // Equality means sharing the same values dictionary. m_values is private and never
        // reassigned, so two features with identical contents still compare unequal.
        return obj is PyFeature feature && ReferenceEquals(feature.m_values, m_values);
    }

    [ScriptingIgnore]
    #pragma warning disable CS0809
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    /// <summary>
    /// With no instance_id, the Python wrapper asks the host to construct a Feature, reports the
    /// new id, and raises if the id is not an int. It then forwards name to the __init__ below.
    /// </summary>
    [ScriptingCustomCode(
@"def __init__(self, instance_id: int = None, name: str = None) -> None:", 
@" 
    if instance_id is None:
        self.instance_id = CallRemote.call_static(self.TYPENAME, ""Feature"", [], check_return_type=int)
        report_instance_created(self.instance_id)
    elif not isinstance(instance_id, int):
        raise RuntimeError(""parameter instance_id must be an int"")
    else:
        self.instance_id = instance_id
    
    CallRemote.call_on_object(self.instance_id, self.TYPENAME, ""__init__"", [name], check_return_type=None)
")]
    [ScriptingHiddenAPI]
    #pragma warning restore CS0809
    public void __init__(string name) 
    {
        this.name = name;
    }

    [ScriptingDoc(
@"Feature value setter.
A feature value can be described with three different attributes. The value itself, its type, and its unit.
Setting a value can be done with a combination of the value itself and any combination of the other two.
examples:
  feature['value_name'] = 12.03
  feature['value_name'] = (12.03, calnera_objects.ValueType.FLOAT)
  feature['value_name'] = (12.03, 'mm')
  feature['value_name'] = (12.03, calnera_objects.ValueType.FLOAT, 'mm')

:param key: The name of the value
:param value: The value and optionally the unit type and unit as tuple"
)]
    [ScriptingHiddenAPI]
    public void __setitem__(string key, object value)
    {
        // A null value stores null under the key, plus a descriptor with unit "" and type
        // Undefined from SetFeatureValue's defaults.
        if (value == null)
        {
            SetFeatureValue(key);
            return;
        }

        // A host-side tuple supplies the unit as the MeasureInfo's Name.
        if (value is Tuple<double, ValueDataType, calnera.units.MeasureInfo> tuple)
        {
            var val = new JValue(tuple.Item1);
            var type = new JValue(tuple.Item2);
            SetFeatureValue(key, val, tuple.Item3.Name, type);
            return;
        }

        // Non-array values go through JToken.FromObject. If that gives a non-scalar token, the
        // JValue cast yields null and null is stored.
        if(value is not JArray)
        {
            var pyToJsonToken = JToken.FromObject(value);
            SetFeatureValue(key, pyToJsonToken as JValue);
            return;
        }

        var values = value as JArray;
        var pyValue = values.First as JValue;

        // It is a (value, type) or (value, unit) tuple
        if (values.Count == 2)
        {
            // For example, [12.03, "mm"] gives unit "mm" and type Undefined. [12.03, 2] gives type
            // 2 and a null unit, because null is passed explicitly.
            var secondJValue = values.First.Next;

            // In case the second is a string its a unit
            if (secondJValue.Type == JTokenType.String)
            {
                SetFeatureValue(key, pyValue, ((string)secondJValue));
                return;
            }

            // Otherwise its a data type
            SetFeatureValue(key, pyValue, null, secondJValue as JValue);
            return;
        }
        // Three entries. (Value, Type, Unit)
        else if (values.Count == 3)
        {
            // The order here is value, type, unit. The unit is whatever the third token prints as.
            var secondJValue = values.First.Next as JValue;
            var thirdToken = values.First.Next.Next;

            SetFeatureValue(key, pyValue, thirdToken.ToString(), secondJValue);

            return;
        }

        // Arrays with zero, one, or more than three entries end up here.
        throw new ArgumentException("The argument needs to be a tuple of two, describing the feature's value and unit");
    }

    [ScriptingDoc(
@"Feature value getter.

:param item: The name of the value
:return: The value"
)]
    [ScriptingHiddenAPI]
    public object __getitem__(string item)
    {
        // A missing key throws from the dictionary indexer. get and get_value behave the same way
        // because they share this lookup.
        return m_values[item];
    }

    [ScriptingDoc(
@"Standard implementation for del(Feature)"
)]
    [ScriptingHiddenAPI]
    public void __delitem__(string key)
    {
        // Removes both the value and the descriptor entry for the key.
        RemoveValue(key);
    }

    [ScriptingDoc(
@"Standard impl for len(Feature)."
)]
    [ScriptingHiddenAPI]
    public int __len__()
    {
        return m_values.Count;
    }

    [ScriptingDoc(
@"Return all values.

:return: All values"
)]
    public object[] values()
    {
        return m_values.Values.ToArray();
    }

    [ScriptingDoc(
@"Return all keys.

:return: All keys"
)]
    public string[] keys()
    {
        return m_values.Keys.ToArray();
    }

    [ScriptingDoc(
@"Return all items.

:return: All key-value pairs"
)]
    public object[] items()
    {
        var result = m_values.Select(kvp => new Tuple<string, object>(kvp.Key, kvp.Value)).ToArray();
        return result;
    }

    [ScriptingDoc(
@"Removes all feature values."
)]
    public void clear()
    {
        // Only values are removed. Descriptor entries stay, so a later ToParameter still lists
        // them.
        m_values.Clear();
    }
 
    public object get(string key)
    {
        return __getitem__(key);
    }
    
    [ScriptingDoc(
@"Gets all feature values

:return: list[Any]; List of all values for this feature."
)]
    public object[] get_values()
    {
        return values();
    }

    [ScriptingName("set_value")]
    [ScriptingDoc(
@"Sets a feature value.

:param name: Name of the value to set
:param value: Any; The actual value. Can be int, float, string or any value the current feature expects."
)]
    public void set_value(string name, object value)
    {
        // Writes the value and creates a descriptor when the name has none yet; an existing
        // descriptor keeps its unit and type.
        m_values[name] = value;
        // An existing descriptor keeps the unit and type that __setitem__ gave it.
        if (!m_featureDescriptor.ContainsKey(name))
        {
            m_featureDescriptor[name] = new StoredFeatureParameterValue
            {
                Name = name,
                Unit = "",
                DataType = ValueDataType.Undefined
            };
        }
    }

    [ScriptingName("get_value")]
    [ScriptingDoc(
@"Gets a specific feature value

:param name: Feature's name to get its value
:return: Any; Named value. Raises and error, if the feature does not have a value with the specified name."
)]
    public object get_value(string name)
    {
        return m_values[name];
    }

    /// <summary>
    /// The host's own access: setting goes through __setitem__, getting through __getitem__.
    /// </summary>
    [ScriptingIgnore]
    internal object this[string key]
    {
        get { return __getitem__(key); }
        set { __setitem__(key, value); }
    }

    /// <summary>
    /// Returns the live dictionary, so callers' changes alter this feature directly.
    /// </summary>
    internal Dictionary<string, object> Values
    {
        get { return m_values; }
    }

    internal Dictionary<string, StoredFeatureParameterValue> FeatureDescriptor
    {
        get { return m_featureDescriptor; }
    }

    internal StoredFeatureParameter ToParameter()
    {
        var feature = new StoredFeatureParameter();
        // Identifier derives from the name, e.g. " Cell Size " gives
        // "calnera.scripting.cell_size". Lowering and trimming happen before spaces are replaced,
        // so outer spaces are dropped. Throws if name is null.
        feature.Identifier = "calnera.scripting." + this.name.ToLower().Trim().Replace(' ', '_');
        feature.Name = name;
        // Only descriptors (name, unit, type) are exported; the values themselves are not
        // included.
        feature.Values = m_featureDescriptor.Values.ToArray();

        return feature;
    }

    internal void RemoveValue(string key)
    {
        // Removing a key that is absent does nothing. Both removals are attempted regardless.
        m_values.Remove(key);
        m_featureDescriptor.Remove(key);
    }

    private void SetFeatureValue(string key, JValue value = null, string unit = "", JValue type = null)
    {
        // When value is null, null is stored under the key.
        m_values[key] = value?.Value;
        if (type == null)
        {
            m_featureDescriptor[key] = new StoredFeatureParameterValue
            {
                Name = key,
                Unit = unit,
                DataType = ValueDataType.Undefined
            };

            return;
        }

        // JSON integers arrive boxed as long. They are unboxed to long before the enum cast,
        // because unboxing a long straight to the enum would throw.
        if (type.Value is long)
        {
            m_featureDescriptor[key] = new StoredFeatureParameterValue
            {
                Name = key,
                Unit = unit,
                DataType = (ValueDataType)(long)type.Value
            };

            return;
        }

        // Any other boxed value is unboxed straight to ValueDataType.
        m_featureDescriptor[key] = new StoredFeatureParameterValue
        {
            Name = key,
            Unit = unit,
            DataType = (ValueDataType)type.Value
        };
    }
}

namespace calnera.objectstore;

/// <summary>
/// Helper class to update feature values in the database easier when only the value names are known
/// </summary>
public class StoredFeatureHelper
{
    private readonly IObjectStoreCommands m_commands;
    private readonly string m_featureId;

    private readonly int[] m_dbValueIds = [];
    private readonly int[] m_dbValueTypes = [];
    private readonly string?[] m_dbValueNames = [];

    /// <summary>
    /// Reads the feature's value definitions once; later changes to the feature in the store are
    /// not seen.
    /// </summary>
    public StoredFeatureHelper(IObjectStoreCommands commands, string featureId)
    {
        m_commands = commands;
        m_featureId = featureId;

        var valuesInfo = commands.GetStoredFeature(featureId).Values.ToArray();

        // The three arrays stay parallel: index i describes the same value in each.
        m_dbValueIds = new int[valuesInfo.Length];
        m_dbValueTypes = new int[valuesInfo.Length];
        m_dbValueNames = new string?[valuesInfo.Length];

        for (var i = 0; i < valuesInfo.Length; i++)
        {
            var valueInfo = valuesInfo[i];
            m_dbValueIds[i] = valueInfo.Id;
            m_dbValueTypes[i] = valueInfo.FeatureValueType;
            m_dbValueNames[i] = valueInfo.Name;
        }
    }

    /// <summary>
    /// Gets the internal index of a value name
    /// </summary>
    /// <param name="valueName">Id of value</param>
    /// <returns>Internal index</returns>
    public int GetValueIndex(string valueName)
    {
        // Returns -1 for an unknown name; passing -1 to the set or remove methods throws
        // IndexOutOfRangeException.
        return Array.IndexOf(m_dbValueNames, valueName);
    }

    #region Set Values

    /// <summary>
    /// Sets a value of type int to the given object
    /// </summary>
    /// <param name="valueIndex">Internal index of the value (as retrieved by GetValueIndex)</param>
    /// <param name="objectId">Id of affected object</param>
    /// <param name="value">Value to set</param>
    public void SetFeatureValueInt32(int valueIndex, long objectId, int value)
    {
        var valueId = GetValueId(valueIndex);

        m_commands.SetFeatureInt32(objectId, valueId, value);
    }

    /// <summary>
    /// Sets a value of type long to the given object
    /// </summary>
    /// <param name="valueIndex">Internal index of the value (as retrieved by GetValueIndex)</param>
    /// <param name="objectId">Id of affected object</param>
    /// <param name="value">Value to set</param>
    public void SetFeatureValueInt64(int valueIndex, long objectId, long value)
    {
        var valueId = GetValueId(valueIndex);

        m_commands.SetFeatureInt64(objectId, valueId, value);
    }

    /// <summary>
    /// Sets a value of type double to the given object
    /// </summary>
    /// <param name="valueIndex">Internal index of the value (as retrieved by GetValueIndex)</param>
    /// <param name="objectId">Id of affected object</param>
    /// <param name="value">Value to set</param>
    public void SetFeatureValueDouble(int valueIndex, long objectId, double value)
    {
        var valueId = GetValueId(valueIndex);

        m_commands.SetFeatureDouble(objectId, valueId, value);
    }

    /// <summary>
    /// Sets a value of type string to the given object
    /// </summary>
    /// <param name="valueIndex">Internal index of the value (as retrieved by GetValueIndex)</param>
    /// <param name="objectId">Id of affected object</param>
    /// <param name="value">Value to set</param>
    public void SetFeatureValueString(int valueIndex, long objectId, string value)
    {
        var valueId = GetValueId(valueIndex);

        m_commands.SetFeatureString(objectId, valueId, value);
    }

    #endregion

    #region Remove Values

    /// <summary>
    /// Removes the given feature value from all specified Objects
    /// Gets the FeatureValueType first from the DB and then performs the appropriate operation
    /// </summary>
    /// <param name="valueIndex">Internal index of the value (as retrieved by GetValueIndex)</param>
    /// <param name="objectIds">Id's of objects from which the value is to be removed</param>    
    public void RemoveFeatureValue(int valueIndex, IEnumerable<long> objectIds)
    {
        // An unknown value type falls through the switch and nothing is removed.
        var valueType = m_dbValueTypes[valueIndex];

        switch (valueType)
        {
            case DbFeatureValueTypes.Int32:
                RemoveFeatureValueInt32(valueIndex, objectIds);
                break;
            case DbFeatureValueTypes.Int64:
                RemoveFeatureValueInt64(valueIndex, objectIds);
                break;
            case DbFeatureValueTypes.Double:
                RemoveFeatureValueDouble(valueIndex, objectIds);
                break;
            case DbFeatureValueTypes.String:
                RemoveFeatureValueString(valueIndex, objectIds);
                break;
        }
    }

    /// <summary>
    /// Removes the given feature value(Int32) from all specified Objects
    /// </summary>
    /// <param name="valueIndex">Internal index of the value (as retrieved by GetValueIndex)</param>
    /// <param name="objectIds">Id's of objects from which the value is to be removed</param>    
    public void RemoveFeatureValueInt32(int valueIndex, IEnumerable<long> objectIds)
    {
        var valueId = GetValueId(valueIndex);

        foreach (var objectId in objectIds)
        {
            m_commands.RemoveFeatureInt32(objectId, valueId);
        }
    }

    /// <summary>
    /// Removes the given feature value (Int64)from all specified Objects
    /// </summary>
    /// <param name="valueIndex">Internal index of the value (as retrieved by GetValueIndex)</param>
    /// <param name="objectIds">Id's of objects from which the value is to be removed</param>    
    public void RemoveFeatureValueInt64(int valueIndex, IEnumerable<long> objectIds)
    {
        var valueId = GetValueId(valueIndex);

        foreach (var objectId in objectIds)
        {
            m_commands.RemoveFeatureInt64(objectId, valueId);
        }
    }

    /// <summary>
    /// Removes the given feature value (Double) from all specified Objects
    /// </summary>
    /// <param name="valueIndex">Internal index of the value (as retrieved by GetValueIndex)</param>
    /// <param name="objectIds">Id's of objects from which the value is to be removed</param>    
    public void RemoveFeatureValueDouble(int valueIndex, IEnumerable<long> objectIds)
    {
        var valueId = GetValueId(valueIndex);

        foreach (var objectId in objectIds)
        {
            m_commands.RemoveFeatureDouble(objectId, valueId);
        }
    }

    /// <summary>
    /// Removes the given feature value (String) from all specified Objects
    /// </summary>
    /// <param name="valueIndex">Internal index of the value (as retrieved by GetValueIndex)</param>
    /// <param name="objectIds">Id's of objects from which the value is to be removed</param>    
    public void RemoveFeatureValueString(int valueIndex, IEnumerable<long> objectIds)
    {
        var valueId = GetValueId(valueIndex);

        foreach (var objectId in objectIds)
        {
            m_commands.RemoveFeatureString(objectId, valueId);
        }
    }

    #endregion

    /// <summary>
    /// Maps the local index to the store's value id; the index must come from GetValueIndex.
    /// </summary>
    private int GetValueId(int valueIndex)
    {
        return m_dbValueIds[valueIndex];
    }
}

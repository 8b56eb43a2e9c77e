/*
 * Checks a versioned cached byte array and reads its fields in order with a cursor that starts
 * after the version byte.
 */
namespace calnera.objectstore.featureprovider.utils;

public class ValueExtractor
{
    public Boolean IsValid { get; init; }

    public ValueExtractor (Byte [] data, Byte currentVersion, Int32 resultSize)
    {
        m_data = data;
        m_index = 1;

        if (data == null)
        {
            IsValid = false;
            return;
        }

        // resultSize counts the version byte too. For example, a version plus three doubles is 25
        // bytes.
        if (data.Length != resultSize)
        {
            IsValid = false;
            return;
        }

        if (data [0] != currentVersion)
        {
            IsValid = false;
            return;
        }

        IsValid = true;
    }

    /// <summary>
    /// The getters do not check IsValid, so callers must test it before reading.
    /// </summary>
    public Byte GetByte ()
    {
        var result = m_data [m_index];
        m_index++;
        return result;
    }

    public Double GetDouble ()
    {
        var result = ValueConverter.ToDouble (m_data, m_index);
        m_index += 8;
        return result;
    }

    public Int64 GetInt64 ()
    {
        var result = ValueConverter.ToInt64 (m_data, m_index);
        m_index += 8;
        return result;
    }

    byte [] m_data;
    int m_index;
}

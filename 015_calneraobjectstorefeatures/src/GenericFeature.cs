/*
 * Holds a fixed-length row of typed values, one slot per entry of the type array given at
 * construction, and converts the row to and from a compact byte form. Setters check the slot's
 * declared type and throw InvalidOperationException on a mismatch. Getters return NaN or null for
 * empty slots and for types they cannot express. Dates are stored as DateTime.ToBinary longs and
 * time spans as tick counts, so both travel through the same nullable 64-bit path as integers and
 * IDs. ToBytes writes the slots in order and FromBytes reads them back in the same order,
 * tolerating input that ends early.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace calnera.objectstore.features
{
  public class GenericFeature : IFeature
  {
    /// <summary>
    /// Declared type of each slot; fixed at construction, and its length is Count.
    /// </summary>
    private readonly ValueDataType[] m_types;
    /// <summary>
    /// Boxed slot values, the same length as m_types; every slot starts null until it is set.
    /// </summary>
    private readonly object[] m_values;

    public GenericFeature(ValueDataType[] types)
    {
      // Throws before any state is built, so an instance has at least one slot and no Other or
      // Undefined types.
      CheckTypes(types);

      m_types = types;
      m_values = new object[types.Length];
    }

    public static GenericFeature FromBytes(ValueDataType[] types, byte[] bytes)
    {
      // Null input gives null rather than an exception; an empty byte array gives an instance with
      // all slots null.
      if (types is null || bytes is null)
      {
        return null;
      }

      var feat = new GenericFeature(types);
      feat.FromBytes(bytes);
      return feat;
    }

    public int Count => m_types.Length;

    public double GetDoubleValue(int index)
    {
      if (m_values[index] is null)
      {
        return double.NaN;
      }

      // Integer and Int32 slots widen to double; any other type, such as Boolean or DateTime,
      // yields NaN rather than a conversion.
      switch (m_types[index])
      {
        case ValueDataType.Double:
          return (double)m_values[index];

        case ValueDataType.Integer:
          return (long)m_values[index];
        
        case ValueDataType.Int32:
          return (int)m_values[index];

        default:
          return double.NaN;
      }
    }

    public long? GetInt64Value(int index)
    {
      if (m_values[index] is null)
      {
        return null;
      }

      // Booleans come back as 1 or 0, and DateTime and TimeSpan as their raw stored longs; Double
      // and String slots, among others, give null.
      switch (m_types[index])
      {
        case ValueDataType.Integer:
        case ValueDataType.Id:
        case ValueDataType.DateTime:
        case ValueDataType.TimeSpan:
          return (long)m_values[index];

        case ValueDataType.Int32:
          return (int)m_values[index];

        case ValueDataType.Boolean:
          return (bool)m_values[index] ? 1 : 0;

        default:
          return null;
      }
    }

    public string GetStringValue(int index)
    {
      // Works for any slot type by calling ToString on the stored object, so a DateTime slot
      // yields its binary long as text, not a formatted date.
      return m_values[index]?.ToString();
    }

    public DateTime? TryGetDateTime(int index)
    {
      var value = m_values[index];

      if (value is null)
      {
        return null;
      }

      if (m_types[index] == ValueDataType.DateTime)
      {
        // Reverses the ToBinary encoding used by SetValue, which keeps the DateTimeKind along with
        // the ticks.
        return DateTime.FromBinary((long)value);
      }

      return null;
    }

    public TimeSpan? TryGetTimeSpan(int index)
    {
      if (m_values[index] is null)
      {
        return null;
      }

      if (m_types[index] == ValueDataType.TimeSpan)
      {
        return new TimeSpan((long)m_values[index]);
      }

      return null;
    }

    public bool? TryGetBool(int index)
    {
      if (m_values[index] is null)
      {
        return null;
      }

      if (m_types[index] == ValueDataType.Boolean)
      {
        return (bool)m_values[index];
      }

      return null;
    }

    public ValueDataType GetType(int index)
    {
      return m_types[index];
    }

    public void SetValue(int index, double value)
    {
      if (m_types[index] == ValueDataType.Double)
      {
        m_values[index] = value;
        return;
      }

      throw new InvalidOperationException();
    }

    /// <summary>
    /// A null value stored for Boolean stays null; Int32 accepts only
    /// values in int range.
    /// </summary>
    public void SetValue(int index, long? value)
    {
      var type = m_types[index];

      switch (type)
      {
        case ValueDataType.Integer:
        case ValueDataType.Id:
        case ValueDataType.DateTime:
        case ValueDataType.TimeSpan:
          m_values[index] = value;
          return;

        case ValueDataType.Boolean:
          m_values[index] = value.HasValue ? (object)(value.Value != 0) : null;
          return;

        case ValueDataType.Int32:
          if (value.HasValue)
          {
            // The range check before the cast stops silent truncation: 3,000,000,000 throws
            // instead of wrapping to a negative int.
            if (value.Value <= int.MaxValue && value.Value >= int.MinValue)
            {
              m_values[index] = (int)value.Value;
            }
            else
            {
              throw new ArgumentOutOfRangeException($"Cannot convert given value '{value.Value}' to int32 because it is out of range.");
            }
          }
          else
          {
            m_values[index] = null;
          }
          return;

        default:
          throw new InvalidOperationException();
      }
    }

    public void SetValue(int index, int value)
    {
      var type = m_types[index];

      if (type == ValueDataType.Int32)
      {
        m_values[index] = value;
        return;
      }

      if (type == ValueDataType.Boolean)
      {
        // Any nonzero int stores true, so 2 and -1 both become true.
        m_values[index] = value != 0;
        return;
      }

      throw new InvalidOperationException();
    }

    public void SetValue(int index, DateTime value)
    {
      if (m_types[index] == ValueDataType.DateTime)
      {
        // Stored as the ToBinary long, so GetInt64Value, TryGetDateTime and the byte format all
        // see one 64-bit value.
        m_values[index] = value.ToBinary();
        return;
      }

      throw new InvalidOperationException();
    }

    public void SetValue(int index, TimeSpan value)
    {
      if (m_types[index] == ValueDataType.TimeSpan)
      {
        m_values[index] = value.Ticks;
        return;
      }

      throw new InvalidOperationException();
    }

    public void SetValue(int index, bool value)
    {
      if (m_types[index] == ValueDataType.Boolean)
      {
        m_values[index] = value;
        return;
      }

      throw new InvalidOperationException();
    }

    public void SetValue(int index, string value)
    {
      var type = m_types[index];

      switch (type)
      {
        case ValueDataType.String:
        case ValueDataType.Color:
          m_values[index] = value;
          return;

        default:
          throw new InvalidOperationException();
      }
    }

    public byte[] ToBytes()
    {
      using var stream = new MemoryStream();
      using var writer = new BinaryWriter(stream);

      // Slots are written in declaration order with no type tags, so a reader needs the same type
      // array to decode them.
      for (int i = 0; i < m_types.Length; ++i)
      {
        byte dbValueType = ValueDataTypeUtil.GetDbValueType(m_types[i]);

        switch (dbValueType)
        {
          case 3: // doubles
            // An unset double writes NaN, which FromBytes reads back as NaN rather than null.
            writer.Write(GetDoubleValue(i));
            break;

          case 1: // longs
          case 2: // sub-typed like ids, bool etc.
            var longValue = GetInt64Value(i);
            // Booleans go through here as 1, 0 or null; FromBytes reads a fixed 9 bytes for each
            // such slot.
            writer.Write(NullableInt64ToBytesConverter.ToBytes(longValue));
            break;

          case 4: // string
            var stringValue = GetStringValue(i);
            if (stringValue is null)
            {
              // A length of -1 marks a null string; an empty string writes length 0 and reads back
              // as empty.
              writer.Write(-1);
            }
            else
            {
              var encodedString = Encoding.UTF8.GetBytes(stringValue);
              writer.Write(encodedString.Length);
              writer.Write(encodedString);
            }
            break;
        }
      }

      return stream.ToArray();
    }

    /// <summary>
    /// Fills the slots of this instance in place from bytes laid out as ToBytes writes them; the
    /// bytes must follow the same type array.
    /// </summary>
    public void FromBytes(byte[] bytes)
    {
      using var stream = new MemoryStream(bytes);
      using var reader = new BinaryReader(stream);
      for (int i = 0; i < m_types.Length; ++i)
      {
        // stop reading if already at end of input stream (may happen if input is from an older version with less features)
        if (reader.BaseStream.Position == reader.BaseStream.Length)
        {
          return;
        }

        byte dbValueType = ValueDataTypeUtil.GetDbValueType(m_types[i]);

        switch (dbValueType)
        {
          case 3: // doubles
            SetValue(i, reader.ReadDouble());
            break;

          case 1: // longs
          case 2: // sub-typed like ids, bool etc.
            {
              // Must match the size NullableInt64ToBytesConverter writes, or every following slot
              // is read from the wrong offset.
              var storedSize = 9; // 1 byte for null + 8 for the value
              var nullableLongValue = NullableInt64ToBytesConverter.FromBytes(reader.ReadBytes(storedSize));
              SetValue(i, nullableLongValue);
            }
            break;

          case 4: // string
            {
              var length = reader.ReadInt32();
              if (length == -1)
              {
                SetValue(i, (string)null);
              }
              else
              {
                byte[] data = reader.ReadBytes(length);
                SetValue(i, Encoding.UTF8.GetString(data));
              }
            }
            break;
        }
      }
    }

    private static void CheckTypes(ValueDataType[] types)
    {
      if (types is null)
      {
        throw new ArgumentNullException(nameof(types));
      }

      if (types.Length == 0)
      {
        throw new ArgumentException("Argument 'types' may not be empty.");
      }

      // Catches arbitrary integers cast to ValueDataType, which the Contains checks below would
      // not reject.
      if (types.Any(t => !Enum.IsDefined(typeof(ValueDataType), t)))
      {
        throw new ArgumentException("Argument 'types' contains invalid value types.");
      }

      if (types.Contains(ValueDataType.Other) || types.Contains(ValueDataType.Undefined))
      {
        throw new ArgumentOutOfRangeException("Argument 'types' contains unsupported value types.");
      }
    }
  }
}

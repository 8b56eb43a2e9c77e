/*
 * Holds a list of channel indices, where -1 marks a mapping to ignore. The list round-trips as a
 * space-separated string through its TypeConverter: ConvertFrom uses Parse and ConvertTo uses
 * ToString.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace importhandler
{
	public class ChannelArrayTypeConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;
			return base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string s = value as string;
			if (s != null)
				return ChannelArray.Parse(s);
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string)) {
				ChannelArray ca = value as ChannelArray;
				if (ca != null)
					return ca.ToString();
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}

	[TypeConverter(typeof(ChannelArrayTypeConverter))]
	class ChannelArray
	{
		private readonly int[] m_channels;
		private string m_stringValue;

		/// <summary>
		/// Lets a plain int be used wherever a ChannelArray is expected, giving a one-element
		/// array.
		/// </summary>
		public static implicit operator ChannelArray(int singleChannel)
		{
			return new ChannelArray(singleChannel);
		}

		public ChannelArray(int[] channels)
		{
			if (channels == null)
				throw new NullReferenceException();

			m_channels = channels;
			m_stringValue = null;
		}
		public ChannelArray(int singleChannel)
		{
			m_channels = new int[] { singleChannel };
			m_stringValue = null;
		}

		public int[] Channels
		{
			get
			{
				return m_channels;
			}
		}

		public override string ToString()
		{
			// The joined string is built on the first call and then cached; for [0, -1, 2] it is
			// "0 -1 2".
			if(m_stringValue == null)
				m_stringValue = String.Join(" ", m_channels);
			return m_stringValue;
		}

		/// <summary>
		/// Splits on single spaces and parses each entry, so "0 -1 2" gives [0, -1, 2]. Values
		/// below -1 are rejected, and so is an array holding only -1 entries, since it would map
		/// nothing. Consecutive spaces yield an empty entry, which int.Parse rejects with a
		/// FormatException.
		/// </summary>
		public static ChannelArray Parse(string value)
		{
			if (value == null)
				throw new NullReferenceException();

			string[] channelStrings = value.Split(' ');
			if (channelStrings.Length == 0)
				throw new FormatException();

			int[] channels = new int[channelStrings.Length];

			for (int i = 0; i < channelStrings.Length; i++) {
				channels[i] = int.Parse(channelStrings[i].Trim());
				if (channels[i] < -1)
					throw new FormatException("Negative channel indices are not allowed, expecting -1 which is used to ignore a mapping!");
			}

			// check if at least one channel index is non-negative
			bool hasIndex = false;
			for (int i = 0; i < channelStrings.Length; i++) {
				if (channels[i] != -1) {
					hasIndex = true;
					break;
				}
			}
			if (!hasIndex)
				throw new FormatException("Channel array doesn't contain any valid channel index!");

			return new ChannelArray(channels);
		}
	}

}

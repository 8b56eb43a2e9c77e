using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace imagecore.interop
{
	/// <summary>A property whose value a change replaced.</summary>
	public class ChangedValueEntry
	{
		public ChangedValueEntry(string name, string oldValue, string newValue)
		{
			Name = name;
			OldValue = oldValue;
			NewValue = newValue;
		}

		public string Name { get; }
		public string OldValue { get; }
		public string NewValue { get; }
	}

	/// <summary>
	/// One entry of an image stack's audit trail: who did what when, with the properties and
	/// changed values the operation reports.
	/// </summary>
	public class AuditTrailEntry
	{
		public long Id { get; set; }
		public string User { get; set; } = Environment.UserName;
		public DateTime Time { get; set; } = DateTime.UtcNow;
		public string Operation { get; set; }

		public List<KeyValuePair<string, string>> Properties { get; } = new List<KeyValuePair<string, string>>();
		public List<ChangedValueEntry> ChangedValues { get; } = new List<ChangedValueEntry>();

		public void AddProperty(string name, object value) => AddProperty(name, System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
		public void AddProperty(string name, string value)
		{
			Properties.Add(new KeyValuePair<string, string>(name, value));
		}

		public void AddChange(string name, string oldValue, string newValue)
		{
			ChangedValues.Add(new ChangedValueEntry(name, oldValue, newValue));
		}

		/// <summary>The stored value: the operation, then one line per property or change.</summary>
		internal string Serialize()
		{
			var sb = new StringBuilder();
			sb.Append(Escape(User)).Append('\t').Append(Time.ToUniversalTime().ToString("o")).Append('\t').Append(Escape(Operation));
			foreach (var p in Properties)
				sb.Append("\nP\t").Append(Escape(p.Key)).Append('\t').Append(Escape(p.Value));
			foreach (var c in ChangedValues)
				sb.Append("\nC\t").Append(Escape(c.Name)).Append('\t').Append(Escape(c.OldValue)).Append('\t').Append(Escape(c.NewValue));
			return sb.ToString();
		}

		internal static AuditTrailEntry Deserialize(long id, string value)
		{
			var lines = value.Split('\n');
			var head = lines[0].Split('\t');
			var entry = new AuditTrailEntry { Id = id, User = Unescape(head[0]), Operation = head.Length > 2 ? Unescape(head[2]) : "" };
			if (head.Length > 1 && DateTime.TryParse(head[1], null, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime time))
				entry.Time = time;
			foreach (var line in lines.Skip(1))
			{
				var f = line.Split('\t').Select(Unescape).ToArray();
				if (f[0] == "P" && f.Length == 3) entry.AddProperty(f[1], f[2]);
				else if (f[0] == "C" && f.Length == 4) entry.AddChange(f[1], f[2], f[3]);
			}
			return entry;
		}

		private static string Escape(string s) => (s ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");

		private static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					char n = s[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n);
				}
				else sb.Append(s[i]);
			}
			return sb.ToString();
		}
	}

	/// <summary>Reads and writes the audit trail of an image stack.</summary>
	public static class AuditTrail
	{
		public static long Add(calnera.browser.ImageStackPtr stack, AuditTrailEntry entry)
		{
			string time = entry.Time.ToUniversalTime().ToString("o");
			NativeMethods.Check(NativeMethods.Audittrail_Add(stack.Handle, entry.User, time, entry.Serialize(), out long id));
			entry.Id = id;
			return id;
		}

		public static unsafe AuditTrailEntry[] GetEntries(calnera.browser.ImageStackPtr stack)
		{
			NativeMethods.Check(NativeMethods.Audittrail_Count(stack.Handle, out int count));
			var result = new AuditTrailEntry[count];
			for (int i = 0; i < count; i++)
			{
				NativeMethods.Check(NativeMethods.Audittrail_GetAt(stack.Handle, i, out long id, out byte* value, out int size));
				result[i] = AuditTrailEntry.Deserialize(id, Encoding.UTF8.GetString(value, size));
			}
			return result;
		}
	}
}

/*
 * Describes one script parameter: its name, type tag, default, optional range and current value,
 * serialized with Newtonsoft.Json except for the description. The runner turns each definition
 * into a Python keyword argument, and the scripting support exposes it as a typed property, both
 * keyed on the type tags below.
 */
using System;

using Newtonsoft.Json;

namespace calnera.analysis.operations.python
{
	public class ParameterDefinition : IEquatable<ParameterDefinition>
	{
        #region Constans

        /// <summary>
        /// The tags are matched by exact, case-sensitive string comparison; a Type outside these
        /// five makes the scripting support throw NotImplementedException.
        /// </summary>
        public const string StringParam  = "str";
        public const string FileParam    = "file";
        public const string IntegerParam = "int";
        public const string FloatParam   = "float";
        public const string BooleanParam = "bool";

		#endregion

		#region Properties

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		[JsonIgnore]
		public string Description
		{
			get { return m_description; }
			set { m_description = value; }
		}

		public string DefaultValue
		{
			get { return m_defaultValue; }
			set { m_defaultValue = value; }
        }

        public double? Min
        {
            get { return m_min; }
            set { m_min = value; }
        }

        public double? Max
        {
            get { return m_max; }
            set { m_max = value; }
        }

        /// <summary>
		/// Specifies the data type of the parameter value.
		/// Available types: str, file, int, float, bool
		/// </summary>
        /// <example>"Example: Type = "bool"</example>
		public string Type
		{
			get { return m_type; }
			set { m_type = value; }
		}

		public string Value
		{
			// Falls back to the default while no value has been set, so assigning null restores
			// the default.
			get { return m_value ?? m_defaultValue; }
			set { m_value = value; }
		}

		#endregion
		#region Attributes

		private string m_name;
		private string m_description;
		private string m_type;
		private string m_defaultValue;
		private string m_value;
        private double? m_min;
        private double? m_max;

		#endregion
		#region Methods

		public bool Equals( ParameterDefinition other )
		{
			// Compares only the declaration and ignores m_value, so two definitions that differ
			// only in their current value are equal.
			return m_defaultValue == other.m_defaultValue &&
			       m_min == other.m_min && m_max == other.m_max &&
			       m_name == other.m_name && m_type == other.m_type && m_description == other.m_description;
		}

		#endregion
	}
}

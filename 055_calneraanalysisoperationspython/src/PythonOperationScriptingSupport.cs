/*
 * Extends the base scriptable-property support so that each script parameter of an
 * IPythonScriptingOperation appears as a property named after the parameter. Type, read, write,
 * get and set look up a parameter by exact name first and otherwise defer to the base class;
 * HasProperty and EnumerateProperties combine both sources. Values are stored as strings on
 * ParameterDefinition. They are converted to int, double, string or bool by the type tag on read,
 * and back to an invariant-culture string on write.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using calnera.analysis.core;

namespace calnera.analysis.operations.python
{
	/// <summary>    Provides support for scriptable properties. </summary>
	[ System.Reflection.Obfuscation( Exclude = true ) ]
	public class PythonOperationScriptingSupport : OperationScriptingSupport
	{
		public PythonOperationScriptingSupport( Type operationType ) : base( operationType )
		{
		}

		public override void EnumerateProperties( Operation operation, ICollection<string> names )
		{
			// Base names come first and parameter names are appended; a name present in both is
			// added twice.
			base.EnumerateProperties( operation, names );

			var pythonOperation = operation as IPythonScriptingOperation;
			if ( pythonOperation?.Parameters != null )
			{
				foreach ( var param in pythonOperation.Parameters )
				{
					names.Add( param.Name );
				}
			}
		}

		public override bool HasProperty( Operation operation, string name )
		{
			if ( base.HasProperty( operation, name ) )
			{
				return true;
			}

			var pythonOperation = operation as IPythonScriptingOperation;
			// The base check runs first, so a base property with a parameter's name still reports
			// true.
			return pythonOperation?.Parameters != null && pythonOperation.Parameters.Any( param => param.Name == name );
		}

		public override Type GetPropertyType( Operation operation, string name )
		{
			var pythonOperation = operation as IPythonScriptingOperation;
			// When two parameters share a name, FirstOrDefault picks the first; a parameter also
			// takes precedence over a base property of the same name.
			var param = pythonOperation?.Parameters?.FirstOrDefault( p => p.Name == name );

			if ( param != null )
			{
				switch ( param.Type )
				{
					case ParameterDefinition.IntegerParam:
						return typeof( int );
					case ParameterDefinition.FloatParam:
						return typeof( double );
					case ParameterDefinition.StringParam:
					case ParameterDefinition.FileParam:
						return typeof( string );
					case ParameterDefinition.BooleanParam:
						return typeof( bool );
					default:
						// Unknown tags throw instead of falling back to the base type.
						throw new NotImplementedException( "Unknown type: " + param.Type );
				}
			}

			return base.GetPropertyType( operation, name );
		}

		public override bool CanReadProperty( Operation operation, string name )
		{
			var pythonOperation = operation as IPythonScriptingOperation;
			var param = pythonOperation?.Parameters?.FirstOrDefault( p => p.Name == name );

			if ( param != null )
			{
				return true;
			}

			return base.CanReadProperty( operation, name );
		}

		public override bool CanWritePropeprty( Operation operation, string name )
		{
			var pythonOperation = operation as IPythonScriptingOperation;
			var param = pythonOperation?.Parameters?.FirstOrDefault( p => p.Name == name );
			if ( param != null )
			{
				return true;
			}

			return base.CanWritePropeprty( operation, name );
		}

		public override object GetPropertyValue( Operation operation, string name )
		{
			var pythonOperation = operation as IPythonScriptingOperation;
			var param = pythonOperation?.Parameters?.FirstOrDefault( p => p.Name == name );

			if ( param != null )
			{
				switch ( param.Type )
				{
					case ParameterDefinition.IntegerParam:
						// Parse throws when the stored string does not fit the tag, for example an
						// int parameter holding "abc".
						return int.Parse( param.Value );
					case ParameterDefinition.FloatParam:
						return double.Parse( param.Value, CultureInfo.InvariantCulture );
					case ParameterDefinition.StringParam:
					case ParameterDefinition.FileParam:
						return param.Value;
					case ParameterDefinition.BooleanParam:
						// Accepts "True" or "false" in any case, which covers the values
						// SetPropertyValue stores.
						return bool.Parse( param.Value );
					default:
						throw new NotImplementedException( "Unknown type: " + param.Type );
				}
			}

			return base.GetPropertyValue( operation, name );
		}

		public override void SetPropertyValue( Operation operation, string name, object value )
		{
			var pythonOperation = operation as IPythonScriptingOperation;
			var param = pythonOperation?.Parameters?.FirstOrDefault( p => p.Name == name );

			if ( param != null )
			{
				// Exact type match: a float parameter set with the int 3 is rejected and needs the
				// double 3.0.
				if ( value.GetType() == GetPropertyType( operation, name ) )
				{
					// Example: 0.5 is stored as "0.5" whatever the current culture, matching the
					// invariant parsing on read and in the runner.
					param.Value = Convert.ToString( value, CultureInfo.InvariantCulture );
					operation.NotifyPropertiesChanged();
				}
				else
				{
					throw new ArgumentException( "Invalid type of value. Fllowing type is expected: " + param.Type );
				}
			}
			else
			{
				base.SetPropertyValue( operation, name, value );
			}
		}

	}
}

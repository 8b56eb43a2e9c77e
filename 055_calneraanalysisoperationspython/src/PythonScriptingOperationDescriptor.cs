/*
 * Builds operation descriptors for Python scripting operation types from their OperationAttribute,
 * and creates operation instances by reflection. CreateFromType checks the type. The constructor
 * copies the identifier, names, description, help id, category and usage from the attribute and
 * attaches PythonOperationScriptingSupport, so script parameters become scriptable properties.
 */
using System;

using calnera.analysis.core;
using calnera.analysis.design;


namespace calnera.analysis.operations.python
{
	public class PythonScriptingOperationDescriptor : OperationDescriptor
	{
		public static OperationDescriptor CreateFromType( Type operationType )
		{
			// Both conditions must hold: the type derives from Operation and implements
			// IPythonScriptingOperation.
			if ( !operationType.IsSubclassOf( typeof( Operation ) ) ||
				 !typeof( IPythonScriptingOperation ).IsAssignableFrom( operationType ) )
			{
				throw new ArgumentException(
					"The provided type parameter is not a subclass of Operation or IPythonScriptingOperation!" );
			}

			return new PythonScriptingOperationDescriptor( operationType );
		}

		protected PythonScriptingOperationDescriptor( Type operationType )
			: base( operationType.FullName )
		{
			m_operationType = operationType;

			if ( Attribute.IsDefined( operationType, typeof( OperationAttribute ) ) )
			{
				var attribute =
					Attribute.GetCustomAttribute( operationType, typeof( OperationAttribute ) ) as OperationAttribute;

				// Identifier and Name are required, and an empty string fails as a missing one
				// does.
				if ( string.IsNullOrEmpty( attribute.Identifier ) )
				{
					throw new ArgumentException( "Identifier is missing in OperationAttribute!" );
				}

				if ( string.IsNullOrEmpty( attribute.Name ) )
				{
					throw new ArgumentException( "Name is missing in OperationAttribute!" );
				}

				m_identifier = attribute.Identifier;
				m_name = attribute.Name;
				// Short name falls back to the full name.
				m_shortName = string.IsNullOrEmpty( attribute.ShortName ) ? m_name : attribute.ShortName;
				m_description = attribute.Description;
				m_helpId = attribute.HelpId;
				m_category = OperationCategory.FindByIdentifier( attribute.CategoryId );
				m_usage = attribute.Usage;
			}
			else
			{
				throw new ArgumentException( "OperationAttribute is missing!" );
			}

            m_scriptingSupport = new PythonOperationScriptingSupport(operationType);

        }

		public override Operation CreateInstance()
		{
			try
			{
				// Needs a public constructor that takes the descriptor, as both operations
				// declare; MissingMethodException is rethrown unchanged.
				return Activator.CreateInstance( m_operationType, this ) as Operation;
			}
			catch ( Exception )
			{
				throw;
			}
		}

		private Type m_operationType;
	}
}

/*
 * Builds operation descriptors from a type's OperationAttribute and creates operation instances of
 * that type through reflection. Create checks that the attribute is present and has an identifier
 * and name, then copies its metadata into the descriptor. CreateInstance passes the descriptor
 * itself to the operation's constructor.
 */
using System;
using System.Reflection;
using calnera.analysis.core;
using calnera.analysis.design;

namespace calnera.analysis.intern;

internal class TypeOperationDescriptor : OperationDescriptor
{
    private readonly Type m_operationType;

    internal static OperationDescriptor Create(Type operationType)
    {
        if (Attribute.IsDefined(operationType, typeof(OperationAttribute)))
        {
            var attribute = (OperationAttribute) Attribute.GetCustomAttribute(operationType, typeof(OperationAttribute));

            if (String.IsNullOrEmpty(attribute.Identifier))
            {
                throw new ArgumentException("Identifier is missing in OperationAttribute!");
            }
            if (String.IsNullOrEmpty(attribute.Name))
            {
                throw new ArgumentException("Name is missing in OperationAttribute!");
            }

            return new TypeOperationDescriptor(attribute.Identifier, operationType, attribute)
            {
                PipelineSpecCategory = attribute.PipelineSpecCategory
            };
        }

        // Types without the attribute are rejected, as are attributes with an empty identifier or
        // name.
        throw new ArgumentException("OperationAttribute is missing!");
    }

    private TypeOperationDescriptor(string identifier, Type operationType, OperationAttribute attribute) : base(identifier)
    {
        m_operationType = operationType;
        m_name          = attribute.Name;
        // An empty short name falls back to the full name, so a short name is always set.
        m_shortName     = string.IsNullOrEmpty(attribute.ShortName) ? attribute.Name : attribute.ShortName;
        m_description   = attribute.Description;
        m_helpId        = attribute.HelpId;
        m_category      = OperationCategory.FindByIdentifier(attribute.CategoryId);
        m_usage         = attribute.Usage;
        m_scriptingSupport = new OperationScriptingSupport(operationType);
    }

    public override Operation CreateInstance()
    {
        // The operation type needs a constructor that accepts this descriptor; Activator throws if
        // no matching constructor exists.
        return (Operation) Activator.CreateInstance(m_operationType, this);
    }
}

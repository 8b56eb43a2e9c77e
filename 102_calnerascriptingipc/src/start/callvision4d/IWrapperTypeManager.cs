/*
 * Answers type questions for scripting: direct serialization, Python type names, whether a wrapper
 * is needed, creating a wrapper, and the null value for wrapped types.
 */
using System;

#nullable enable
namespace calnera.scripting.ipc.start.callvision4d {

    public interface IWrapperTypeManager {

        bool CanBeDirectlySerialized(Type t);

        bool NeedsAWrapper(Type t);

        bool IsTypeDirectlySupported(Type t, out string? pythonTypeName);

        bool TryCreateWrapperFor(object instance, out object? createdWrapper, out string? pythonTypeName);

        object GetNullValueForWrappedType(Type t);


    }

}

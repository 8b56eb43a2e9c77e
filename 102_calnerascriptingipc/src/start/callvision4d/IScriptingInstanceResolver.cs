using System;

#nullable enable
namespace calnera.scripting.ipc.start.callvision4d
{
    /// <summary>
    /// Provides access to a pool of existing object instances that are mapped to the external system. A call to an instance member needs a callable obejct.
    /// </summary>
    public interface IScriptingInstanceResolver : IDisposable
    {
        /// <summary>
        /// Checks for a given type id there needs to be an id mapping for instances sent to the external system (python or other).
        /// </summary>
        /// <param name="t">The requested type for which the check is made.</param>
        /// <returns>true if instances of this type are mapped.</returns>
        bool NeedsIdMapping(Type t);

        /// <summary>
        /// You must use this API when returning object instances to the external system.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="instanceId"></param>
        /// <param name="pythonTypeToCreate"></param>
        void RegisterOrGetIdForObject(object instance, out uint instanceId, out string pythonTypeToCreate); //used when sending instances to external system.

        /// <summary>
        /// Get an object instance (that was returned earlier by RegisterOrGetIdForObject).
        /// </summary>
        /// <param name="instanceId"></param>
        /// <param name="found"></param>
        /// <returns></returns>
        bool GetObjectForId(uint instanceId, out object found); //used when resolving instances coming from external system.

        /// <summary>
        /// Gives the object that stands for null for a wrapped type; this can differ from a plain
        /// null.
        /// </summary>
        object GetNullValueForWrappedType(Type t);

        /// <summary>
        /// Tells whether instances of this type must be wrapped before they are sent out.
        /// </summary>
        bool NeedsAWrapper(Type type);

    }

}

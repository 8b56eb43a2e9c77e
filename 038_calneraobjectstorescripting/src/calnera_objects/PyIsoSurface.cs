/*
 * Exposes an existing surface object to scripts. The only constructor takes a SurfaceObject, and
 * surfaces take no children. Both creating and changing a surface through the base-class hooks
 * throw NotSupportedException, so scripts can see surfaces but neither build nor edit them.
 */
using System.Collections.Generic;

using calnera.browser;
using calnera.browser.commands;
using calnera.ImageAbstraction;
using calnera.objectstore.commands;

using TeltaTec.Scripting;

namespace calnera.objectstore.scripting.calnera_objects;

/// <summary>
/// Original surface type for calnera object store
/// </summary>
[ScriptingType("calnera_objects.IsoSurface", BaseType = "calnera_objects.StorageObject")]
[ScriptingDoc(
@"This type represents an iso surface object."
)]
[ScriptingTypeScope(TeltaTec.Scripting.ScriptingTypeScope.FullAPI)]
[ScriptingTypeScope(TeltaTec.Scripting.ScriptingTypeScope.OperationAPI)]
internal class PyIsoSurface : PyStorageObject
{
    /// <inheritdoc/>
    public override bool ChildrenAllowed => false;

    /// <summary>
    /// ctor
    /// </summary>
    public PyIsoSurface(SurfaceObject surface) : base(surface)
    {
    }

    /// <inheritdoc/>
    protected override AbstractCreateObjectCommand CreateSpecificObject(Document document, IImage5D image, ScopeID scopeId, bool useAnalysis)
    {
        // Any attempt to create a surface from a script fails here, before any command is built.
        throw new System.NotSupportedException("Creating Iso surfaces via scripting is currently not supported.");
    }

    /// <inheritdoc/>
    protected override List<Command> UpdateObjectCore(Document document, IImage5D image, ScopeID scopeId, bool useAnalysis)
    {
        // Updating an existing surface fails the same way, so no command list is ever returned.
        throw new System.NotSupportedException("Changing Iso surfaces via scripting is currently not supported.");
    }
}

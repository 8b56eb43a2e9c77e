namespace calnera.eveviewer.palettes;

/// <summary>Names the viewer's dialogs give the objects they work on.</summary>
internal static class ObjectHandlerUtilities
{
    /// <summary>"surfaces" when only surface objects are meant, else "objects" (segments are meshed first).</summary>
    public static string GetObjectsName(bool surfaceOnly) => surfaceOnly ? "surfaces" : "objects";
}

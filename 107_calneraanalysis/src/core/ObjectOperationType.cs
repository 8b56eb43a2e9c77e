namespace calnera.analysis.core
{
    /// <summary>
    /// Kinds of object operation; Custom comes last, so appending before it shifts its ordinal
    /// value.
    /// </summary>
    public enum ObjectOperationType
    {
        ObjectSource,
        ObjectModification,
        Modify = ObjectModification, // the name the trace-to-segment conversion (092) uses
        PythonScript,
        Custom
    };
}

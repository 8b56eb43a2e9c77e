using System;

namespace ContainerApps.Repository.ImportExport;

/// <summary>Represents a result after a Container App Export operation</summary>
public record ImportResult
{
    /// <summary>Creates a new instance</summary>
    /// <param name="succeeded">An array af succeeded container app ids</param>
    /// <param name="errors">An array of errors</param>
    public ImportResult(Guid[] succeeded, string[] errors)
    {
        // The arrays are stored by reference, not copied.
        Succeeded = succeeded;
        Errors = errors;
    }

    /// <summary>Gets the succeeded container app ids</summary>
    public Guid[] Succeeded { get; }

    /// <summary>Gets the errors</summary>
    public string[] Errors { get; }
}

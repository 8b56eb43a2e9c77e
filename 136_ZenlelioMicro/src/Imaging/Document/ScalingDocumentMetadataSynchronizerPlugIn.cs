using System;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Imaging.Document;

/// <summary>
/// Adapter between calibration settings and assets.
/// </summary>
[PlugIn(typeof(IDocumentMetadataSynchronizerPlugIn))]
public class ScalingDocumentMetadataSynchronizerPlugIn : IDocumentMetadataSynchronizerPlugIn
{
    /// <summary>
    /// Determines whether this <see cref="IDocumentMetadataSynchronizerPlugIn"/> [can process] the object of a specific document type.
    /// </summary>
    /// <param name="documentType">Type of the document.</param>
    public bool SupportsDocumentType(Type documentType)
    {
        // Only the exact Scaling type is accepted; derived types do not match.
        return documentType == typeof(Scaling);
    }

    /// <summary>
    /// Updates the document property values from metadata.
    /// </summary>
    public void UpdateDocumentFromMetadata(DocumentBase document, AssetMetadata metadata)
    {
    }

    /// <summary>
    /// Updates the metadata from document property.
    /// </summary>
    public void UpdateMetadataFromDocument(AssetMetadata metadata, DocumentBase document)
    {
        // A document that is not Scaling throws, even though callers are expected to check
        // SupportsDocumentType first.
        var scaling = document as Scaling;
        if (scaling == null)
        {
            throw new NotSupportedException();
        }

        // Only these three properties go into the asset metadata; the metadata-to-document
        // direction does nothing.
        metadata.SetValue("Scaling.CameraAdapter", scaling.CameraAdapter);
        metadata.SetValue("Scaling.CameraPixelDistance", scaling.CameraPixelDistance);
        metadata.SetValue("Scaling.Reflector", scaling.Reflector);
    }
}

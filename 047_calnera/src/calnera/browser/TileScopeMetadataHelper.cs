/*
 * Reads and writes the marker that flags an image scope as a tile scope: a metadata entry named
 * ScopeType with the string value TileScope, bound to the scope's id. Both operations use the
 * document's default image when no scope is given, and return false for a null document. Reading
 * queries a metadata store opened on the document and disposed right away. Writing goes through
 * the browser's command execution.
 */
using System.Runtime.InteropServices;
using calnera.ImageAbstraction;
using imagecore.metadata;

namespace calnera.browser
{
  internal class TileScopeMetadataHelper
  {
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool checkForTileScopeTypeInMetadata(Document document, IImage5D? scope)
    {
      if (document == null)
        return false;
      bool flag = false;
      if (scope == null)
        scope = document.ImageContainer.DefaultImage;
      MetadataQuery query = new MetadataQuery();
      query.ScopeId = scope.Id;
      query.Name = "ScopeType";
      // Only the string value is requested, because that is the only part compared below.
      query.Parts = MetadataEntryParts.StringValue;
      using (imagecore.metadata.IMetadataStore metadataStore = document.CreateMetadataStore())
      {
        MetadataEntry metadataEntry = metadataStore.QueryFirst(query);
        // Only the first matching entry is checked; a missing entry or any other string gives
        // false.
        if (metadataEntry != null && metadataEntry.StringValue == "TileScope")
          flag = true;
      }
      return flag;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool checkForTileScopeTypeInMetadata(Document document)
    {
      return TileScopeMetadataHelper.checkForTileScopeTypeInMetadata(document, document.ImageContainer.DefaultImage);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool writeTileScopeTypeToMetadata(Document document, IImage5D? scope)
    {
      if (document == null)
        return false;
      if (scope == null)
        scope = document.ImageContainer.DefaultImage;
      MetadataEntry metadataEntry = new MetadataEntry();
      metadataEntry.Region = new MetadataRegion();
      metadataEntry.Region.ScopeId = scope.Id;
      metadataEntry.Name = "ScopeType";
      // The entry is tagged TileSorter in addition to its name and value.
      metadataEntry.SetTag("TileSorter");
      metadataEntry.StringValue = "TileScope";
      // The result is whatever ExecuteCommand reports for the add-metadata command.
      return Browser.ExecuteCommand((commands.Command) new commands.AddMetadataCommand(document, metadataEntry));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool writeTileScopeTypeToMetadata(Document document)
    {
      return TileScopeMetadataHelper.writeTileScopeTypeToMetadata(document, document.ImageContainer.DefaultImage);
    }
  }
}

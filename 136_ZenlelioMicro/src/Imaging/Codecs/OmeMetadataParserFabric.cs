/*
 * Decodes the bytes as UTF-8 text, loads them into an XDocument and removes the root's xmlns:OME
 * prefix declaration. It then picks a parser by the root's default namespace: the _201606 schema
 * version gets Ome201606MetadataParser and any other version gets the base OmeMetadataParser.
 */
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Zenlelio.Micro.Imaging.Resources;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Imaging.Codecs
{
  internal class OmeMetadataParserFabric
  {
    public static OmeMetadataParser Create(byte[] data)
    {
      string overview = System.Text.Encoding.UTF8.GetString(data);

      try
      {
        XDocument document;
        using (var textReader = new StringReader(overview))
        {
          document = XDocument.Load(textReader);
        }

        // ルート OME 宣言要素から xmlns:OME の宣言属性を削除。
        document.Root.Attributes(XNamespace.Xmlns + "OME").Remove();

        // ルートの名前空間を取得し、schemaバージョンを決定。
        XElement rootNode = document.Root;
        string rootNamespace = rootNode.GetDefaultNamespace().NamespaceName;
        OmeSchemaVersion schemaVersion = OmeMetadataParser.GetSchemaVersion(rootNamespace);

        if (schemaVersion == OmeSchemaVersion._201606)
        {
          return new Ome201606MetadataParser(document);
        }
        return new OmeMetadataParser(document);
      }
      catch (XmlException e)
      {
        var msg = ResourceStrings.OMEProcessingException_OMEImportFormat;
        throw new OMEImportExportException(msg, e);
      }
    }
  }
}

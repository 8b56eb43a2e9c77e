/*
 * Serializes an ImportExportDefinition into the XML that ImportExportDefinitionReader reads. Each
 * target overload builds a new XmlDocument through the XmlDocument overload and then saves it to
 * the target. That overload writes, in order, the input locators, the output locators, the pixel
 * mapping group, the post commands and the options, all in one namespace. This order lets mapping
 * regions refer back to locators by id when read. Operators write their own settings through their
 * descriptors.
 */
using calnera.browser.importexport;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace importcore.xml
{
    public class ImportExportDefinitionWriter
    {
        public ImportExportDefinitionWriter()
        {
        }
        
        public void Save(ImportExportDefinition model, Stream stream)
        {
            XmlDocument document = new XmlDocument();
            Save(model, document);
            // XmlDocument.Save to a stream or file uses the encoding named in the declaration,
            // which here is UTF-8.
            document.Save(stream);
        }
        
        public void Save(ImportExportDefinition model, string filename)
        {
            XmlDocument document = new XmlDocument();
            Save(model, document);
            document.Save(filename);
        }

        public void Save(ImportExportDefinition model, TextWriter textWriter)
        {
            XmlDocument document = new XmlDocument();
            Save(model, document);
            // When saving to a TextWriter, the writer's own encoding decides the output bytes.
            document.Save(textWriter);
        }

        public void Save(ImportExportDefinition model, XmlWriter xmlWriter)
        {
            XmlDocument document = new XmlDocument();
            Save(model, document);
            document.Save(xmlWriter);
        }

        public void Save(ImportExportDefinition model, XmlDocument xmlDocument)
        {
            // Every element this writer creates shares this namespace, apart from the timestamp
            // elements; the reader matches local names and ignores it.
            string namespaceUri = "http://www.calnera.com/ImportExportDefinition";

            // Any content already in the passed document is discarded before writing.
            xmlDocument.RemoveAll();
            xmlDocument.AppendChild( xmlDocument.CreateXmlDeclaration( "1.0", "UTF-8", "yes" ) );
            xmlDocument.AppendChild( xmlDocument.CreateComment("This is an automatically generated Import Export Definition created by the " + calnera.Browser.Product.GetApplicationName()+"" ) );
            xmlDocument.AppendChild( xmlDocument.CreateElement( "ImportExportDefinition", namespaceUri ) );

            foreach ( ImageLocator imageLocator in model.Inputs )
            {
                XmlElement resourceElement = xmlDocument.CreateElement( "InputImageLocator", namespaceUri );
                xmlDocument.DocumentElement.AppendChild( resourceElement );
                SaveImageLocator( imageLocator, resourceElement );
            }

            foreach ( ImageLocator imageLocator in model.Outputs )
            {
                XmlElement resourceElement = xmlDocument.CreateElement( "OutputImageLocator", namespaceUri );
                xmlDocument.DocumentElement.AppendChild( resourceElement );
                SaveImageLocator( imageLocator, resourceElement );                
            }

            // The group element is always written, even when it has no mappings or operators.
            SavePixelMappingGroup(model.Root, xmlDocument.DocumentElement);

            // Post commands
            foreach ( string postCommand in model.PostCommands )
            {
                XmlElement postCommandElement = xmlDocument.CreateElement( "PostCommand", namespaceUri );
                postCommandElement.SetAttribute( "id", postCommand );
                xmlDocument.DocumentElement.AppendChild(postCommandElement);
            }

            // Options 
            if ( model.Options.Count > 0 )
            {
                // An empty options dictionary writes no Option elements.
                foreach ( KeyValuePair<string,string> kv in model.Options )
                {
                    XmlElement optionElement = xmlDocument.CreateElement("Option", namespaceUri);
                    xmlDocument.DocumentElement.AppendChild(optionElement);
                    optionElement.SetAttribute("name", kv.Key);
                    // A null value writes the element without a value attribute, which the reader
                    // turns back into null.
                    if ( kv.Value != null )
                    {
                        optionElement.SetAttribute("value", kv.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Writes mappings first and the group's operators after them, taking the namespace from
        /// the parent element.
        /// </summary>
        private void SavePixelMappingGroup(PixelMappingGroup group, XmlElement parentXmlElement)
        {
            string namespaceUri = parentXmlElement.NamespaceURI;
            XmlElement pixelMappingGroupXmlElement = parentXmlElement.OwnerDocument.CreateElement( "PixelMappingGroup", namespaceUri );
            parentXmlElement.AppendChild( pixelMappingGroupXmlElement );           
            foreach ( PixelMapping pixelMapping in group.Mappings )
            {
                SavePixelMapping(pixelMapping, pixelMappingGroupXmlElement);
            }

            foreach ( IOperator op in group.Operators )
            {
                SaveOperator(op, pixelMappingGroupXmlElement);
            }
        }
        
        private void SavePixelMapping(PixelMapping mapping, XmlElement parentXmlElement)
        {
            string namespaceUri = parentXmlElement.NamespaceURI;
            XmlDocument document = parentXmlElement.OwnerDocument;
            XmlElement mappingElement = document.CreateElement( "PixelMapping", namespaceUri );
            parentXmlElement.AppendChild( mappingElement );

            // The attribute is left out for Default, and on reading its absence is handed to
            // ApplyChannelSettingsModeConverter as null.
            if ( mapping.ApplyChannelSettings != ApplyChannelSettingsMode.Default )
                mappingElement.SetAttribute( "applychannelsettings", ApplyChannelSettingsModeConverter.ToInvariantString( mapping.ApplyChannelSettings ) );

            // Writes the six values joined by ';', for example {1, 0, 0, 1, 10, 20} as
            // "1;0;0;1;10;20", which is the six-part form the reader requires; Transform must hold
            // at least six entries here.
            if ( mapping.TransformRequired )
            {
                string[] stringConvTransform = new string[6];
                for ( int i=0; i<6; i++ )
                {
                    stringConvTransform[i] = XmlConvert.ToString( mapping.Transform[i] );
                }
                mappingElement.SetAttribute( "transform", String.Join(";",stringConvTransform) );
            }

            XmlElement inputRegionElement = document.CreateElement( "InputRegion", namespaceUri );
            mappingElement.AppendChild( inputRegionElement );
            // Needs Input.ImageLocator to be set; its Identifier is what the reader resolves back
            // through FindInput.
            inputRegionElement.SetAttribute( "imagelocator_ref", mapping.Input.ImageLocator.Identifier );
            inputRegionElement.SetAttribute( "x", XmlConvert.ToString(mapping.Input.X) );
            inputRegionElement.SetAttribute( "y", XmlConvert.ToString(mapping.Input.Y) );
            inputRegionElement.SetAttribute( "z", XmlConvert.ToString(mapping.Input.Z) );
            inputRegionElement.SetAttribute( "t", XmlConvert.ToString(mapping.Input.T) );
            inputRegionElement.SetAttribute( "width", XmlConvert.ToString(mapping.Input.Width) );
            inputRegionElement.SetAttribute( "height", XmlConvert.ToString(mapping.Input.Height) );
            inputRegionElement.SetAttribute( "channel", ChannelArrayConverter.ToInvariantString( mapping.Input.Channels ) );
            inputRegionElement.SetAttribute( "scope", XmlConvert.ToString(mapping.Input.Scope) );

            // The output region carries no width or height, matching what the reader reads for it.
            XmlElement outputRegionElement = document.CreateElement( "OutputRegion", namespaceUri );
            mappingElement.AppendChild( outputRegionElement );
            outputRegionElement.SetAttribute( "imagelocator_ref", mapping.Output.ImageLocator.Identifier );
            outputRegionElement.SetAttribute( "x", XmlConvert.ToString(mapping.Output.X) );
            outputRegionElement.SetAttribute( "y", XmlConvert.ToString(mapping.Output.Y) );
            outputRegionElement.SetAttribute( "z", XmlConvert.ToString(mapping.Output.Z) );
            outputRegionElement.SetAttribute( "t", XmlConvert.ToString(mapping.Output.T) );
            outputRegionElement.SetAttribute( "channel", ChannelArrayConverter.ToInvariantString(mapping.Output.Channels) );
            outputRegionElement.SetAttribute( "scope", XmlConvert.ToString(mapping.Output.Scope) );
            
            // finally save the operators
            foreach ( IOperator op in mapping.Operators )
            {               
                // Operators come after both regions, where the reader looks for them as siblings
                // of OutputRegion.
                SaveOperator(op, mappingElement);
            }
        }

        private void SaveOperator(IOperator op, XmlElement parentXmlElement)
        {
            // An operator without a descriptor is skipped, since its id and settings both come
            // from the descriptor.
            if ( op == null || op.Descriptor == null )
                return;

            string namespaceUri = parentXmlElement.NamespaceURI;
            XmlElement operatorElement = parentXmlElement.OwnerDocument.CreateElement( "Operator", namespaceUri );
            // This id is what LoadOperator later looks up in the registry to recreate the
            // operator.
            operatorElement.SetAttribute( "id", op.Descriptor.Identifier );
            parentXmlElement.AppendChild( operatorElement );

            op.Descriptor.SaveSettings(op, operatorElement);
        }

        private void SaveImageLocator(ImageLocator imageLocator, XmlElement locatorXmlElement)
        {
            locatorXmlElement.SetAttribute( "id", imageLocator.Identifier );
            locatorXmlElement.SetAttribute( "filename", imageLocator.ResourcePath );
            locatorXmlElement.SetAttribute( "mediahandler", imageLocator.MediaHandlerId );
            OutputImageLocator outputImageLocator = imageLocator as OutputImageLocator;
            if ( outputImageLocator != null )
                locatorXmlElement.SetAttribute( "writemode", WriteModeConverter.ToInvariantString(outputImageLocator.WriteMode) );

            // Scope
            if ( outputImageLocator != null )
            {
                // Each scope becomes a child element with its index, identifier and common
                // attributes.
                foreach ( IEDScope scope in outputImageLocator.AllScopes )
                {
                    XmlElement scopeElement = locatorXmlElement.OwnerDocument.CreateElement( "Scope", locatorXmlElement.NamespaceURI );
                    locatorXmlElement.AppendChild( scopeElement );
                    scopeElement.SetAttribute( "index", XmlConvert.ToString(scope.IEDIndex) );
                    scopeElement.SetAttribute( "identifier", scope.Identifier );
                    SaveScopeAttributes(scope, scopeElement);
                }
            }

            // Media Handler Parameter
            if ( imageLocator.MediaHandlerParameter != null )
            {                
                // One element is written per parameter, with the key as the attribute name, so
                // keys must be valid XML names.
                foreach ( KeyValuePair<string,string> keyValue in imageLocator.MediaHandlerParameter )
                {
                    XmlElement parameterXmlNode = locatorXmlElement.OwnerDocument.CreateElement("MediaHandlerParameter", locatorXmlElement.NamespaceURI);
                    locatorXmlElement.AppendChild(parameterXmlNode);
                    parameterXmlNode.SetAttribute(keyValue.Key, keyValue.Value);
                }
            }
        }

        private void SaveScopeAttributes(CommonScopeAttributes scopeAttributes, XmlElement scopeAttributesElement)
        {
            scopeAttributesElement.SetAttribute( "frameDistance", TimeValue.ToInvariantString(scopeAttributes.FrameDistance) );
            scopeAttributesElement.SetAttribute( "pixelSizeX", LengthValue.ToInvariantString(scopeAttributes.SizeX) );
            scopeAttributesElement.SetAttribute( "pixelSizeY", LengthValue.ToInvariantString(scopeAttributes.SizeY) );
            scopeAttributesElement.SetAttribute( "pixelSizeZ", LengthValue.ToInvariantString(scopeAttributes.SizeZ) );
            scopeAttributesElement.SetAttribute( "pixeltype", PixelTypeConverter.ToInvariantString( scopeAttributes.PixelType ) );

            //timestamps
            if(scopeAttributes.TimeStamps.Count > 0)
            {
                // Written only when there are timestamps, and created without a namespace, unlike
                // its siblings; the reader matches by name, so it is still found.
                XmlElement timeStampsElement = scopeAttributesElement.OwnerDocument.CreateElement("TimeStamps");
                scopeAttributesElement.AppendChild(timeStampsElement);
                foreach(KeyValuePair<int, DateTime> timeStamp in scopeAttributes.TimeStamps)
                {
                    XmlElement timeStampElement = timeStampsElement.OwnerDocument.CreateElement("TimeStamp");
                    timeStampElement.SetAttribute("t", timeStamp.Key.ToString());
                    // Invariant "G" formatting keeps whole seconds only, so fractional seconds and
                    // DateTime.Kind do not survive a save and reload.
                    timeStampElement.SetAttribute("value", timeStamp.Value.ToString(CultureInfo.InvariantCulture));
                    timeStampsElement.AppendChild(timeStampElement);
                }
            }
        }
    }
} // namespace

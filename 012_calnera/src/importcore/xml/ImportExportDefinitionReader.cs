/*
 * Fills an existing ImportExportDefinition from XML written by ImportExportDefinitionWriter. Each
 * source overload builds an XmlReader and hands it to the XmlReader overload. That overload walks
 * the nodes and dispatches on element names alone, so namespaces play no part. Pixel mapping
 * regions find their image locators by id, so locator elements must precede the PixelMappingGroup
 * in the document, as the writer emits them. Operators are created and configured by descriptors
 * looked up in the import/export registry. Region integers that are missing or malformed fall back
 * to defaults, while scope indexes and transforms must parse.
 */
using calnera.browser.importexport;
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace importcore.xml
{
    public class ImportExportDefinitionReader
    {
        public ImportExportDefinitionReader()
        {
        }
        
        public void Load(ImportExportDefinition model, Stream stream)
        {
            XmlReaderSettings settings = CreateSettings();
            // With the default CloseInput setting, disposing this reader leaves the caller's
            // stream open.
            using ( XmlReader xmlReader = XmlReader.Create(stream, settings) )
            {
                Load(model, xmlReader);
            }
        }

        public void Load(ImportExportDefinition model, string filename)
        {
            XmlReaderSettings settings = CreateSettings();
            // Here the XmlReader opens the file itself and closes it on dispose.
            using ( XmlReader xmlReader = XmlReader.Create(filename, settings) )
            {
                Load(model, xmlReader);
            }
        }

        public void Load(ImportExportDefinition model, TextReader textReader)
        {
            XmlReaderSettings settings = CreateSettings();
            using ( XmlReader xmlReader = XmlReader.Create(textReader, settings) )
            {
                Load(model, xmlReader);
            }
        }

        public void Load(ImportExportDefinition model, XmlDocument xmlDocument)
        {
            // XmlNodeReader does not use CreateSettings, so comment and whitespace nodes reach the
            // loop; it only reacts to elements, so they are passed over.
            using ( XmlReader xmlReader = new XmlNodeReader(xmlDocument) )
                Load(model, xmlReader);
        }

        public void Load(ImportExportDefinition model, XmlReader reader)
        {            
            // An input with no node at all throws; otherwise the do-while makes sure the first
            // node read is examined too.
            if ( !reader.Read() )
                throw new Exception("could not parse document");

            do
            {
                // The tests are separate ifs, but an element name can match at most one of them.
                if ( reader.NodeType == XmlNodeType.Element )
                {
                    if ( reader.Name == "InputImageLocator" )
                    {
                        InputImageLocator inputImageLocator = new InputImageLocator(model);
                        LoadImageLocator(inputImageLocator, reader);
                        model.Inputs.Add(inputImageLocator);
                    }

                    if ( reader.Name == "OutputImageLocator" )
                    {
                        OutputImageLocator outputImageLocator = new OutputImageLocator(model);
                        LoadImageLocator(outputImageLocator, reader);
                        model.Outputs.Add(outputImageLocator);
                    }

					if ( reader.Name == "PixelMappingGroup" )
                    {
                        // Inputs are sorted by id before any mapping calls FindInput on them.
                        model.SortInputById();
                        // Disposing the subtree reader moves the outer reader to the group's end
                        // tag, so the mappings and operators inside it are not visited again by
                        // this loop.
                        using ( XmlReader subtree = reader.ReadSubtree() ) {
                            LoadPixelMappingGroup(model.Root, subtree);
                        }
                    }

                    if ( reader.Name == "PostCommand" )
                    {
                        string id = reader.GetAttribute("id");
                        // A PostCommand without a usable id is dropped.
                        if ( !String.IsNullOrEmpty(id) )
                            model.PostCommands.Add(id);
                    }

                    if ( reader.Name == "Option" )
                    {
                        string name = reader.GetAttribute("name");
                        string value = reader.GetAttribute("value");
                        // An empty name is dropped, a repeated name overwrites the earlier value,
                        // and a missing value attribute is stored as null.
                        if ( !string.IsNullOrEmpty(name) )
                            model.Options[name] = value;
                    }
                }
            }
            while( reader.Read() );
        }

        private static XmlReaderSettings CreateSettings()
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreComments = true;
            settings.IgnoreProcessingInstructions = true;
            settings.IgnoreWhitespace = true;
            // With no resolver, no external DTDs or entities are fetched while parsing.
            settings.XmlResolver = null;
            return settings;
        }

        /// <summary>
        /// Visits every node of the group subtree and dispatches on name, adding each mapping to
        /// the group before its content is read.
        /// </summary>
        private void LoadPixelMappingGroup(PixelMappingGroup pixelMappingGroup, XmlReader xmlReader)
        {
            while( xmlReader.Read() )
            {
                if (xmlReader.Name == "PixelMapping" )
                {
                    PixelMapping mapping = new PixelMapping( pixelMappingGroup.Definition );
				    mapping.Parent = pixelMappingGroup;
                    pixelMappingGroup.Mappings.Add(mapping);
                    LoadPixelMapping(mapping, xmlReader);
                }

                if ( xmlReader.Name == "Operator" )
                {
                    IOperator newOp = LoadOperator(xmlReader);
                    if ( newOp != null )
                        pixelMappingGroup.Operators.Add(newOp);
                }
            }
        }

        private void LoadPixelMapping(PixelMapping pixelMapping, XmlReader xmlReader)
        {
            // One shared array is used as the channel default, so Input and Output may end up
            // referring to the same instance.
            int[] defaultChannelArray = new int[]{ 0 };

            pixelMapping.ApplyChannelSettings = ApplyChannelSettingsModeConverter.FromInvariantString( xmlReader.GetAttribute( "applychannelsettings" ) );
            string transformStr = xmlReader.GetAttribute("transform");
            string[] transStrArray = (transformStr == null) ? null : transformStr.Split(';');

            if ( transStrArray != null && transStrArray.Length == 6 )
            {
                pixelMapping.Transform = new double[6];
                for ( int i=0; i<6; i++ )
                {
                    pixelMapping.Transform[i] = XmlConvert.ToDouble( transStrArray[i] );
                }
            }

            // A mapping without an InputRegion descendant keeps only its attributes.
            if ( !xmlReader.ReadToDescendant("InputRegion") )
                return;

            string imageLocatorId = xmlReader.GetAttribute("imagelocator_ref");
            InputImageLocator inputIL = pixelMapping.Definition.FindInput(imageLocatorId);
            // An imagelocator_ref that matches no input leaves the input region unset.
            if ( inputIL != null )
            {
                pixelMapping.Input.X = getInt32(xmlReader, "x");
                pixelMapping.Input.Y = getInt32(xmlReader, "y");
                pixelMapping.Input.Z = getInt32(xmlReader, "z");
                pixelMapping.Input.T = getInt32(xmlReader, "t");
                pixelMapping.Input.Channels = getInt32Array(xmlReader, "channel", defaultChannelArray);
                pixelMapping.Input.Scope = getInt32(xmlReader, "scope");
                pixelMapping.Input.Width = getInt32(xmlReader, "width");
                pixelMapping.Input.Height = getInt32(xmlReader, "height");
                pixelMapping.Input.ImageLocator = inputIL;
            }
            
            // OutputRegion is looked for only among the siblings that follow InputRegion.
            if ( !xmlReader.ReadToNextSibling("OutputRegion") )
                return;

            imageLocatorId = xmlReader.GetAttribute("imagelocator_ref");
            // Linear search over the outputs by identifier; the first match wins, and output
            // regions have no width or height.
            foreach ( OutputImageLocator imageLocator in pixelMapping.Definition.Outputs )
            {
                if ( imageLocator.Identifier == imageLocatorId )
                {
                    pixelMapping.Output.X = getInt32(xmlReader, "x");
                    pixelMapping.Output.Y = getInt32(xmlReader, "y");
                    pixelMapping.Output.Z = getInt32(xmlReader, "z");
                    pixelMapping.Output.T = getInt32(xmlReader, "t");
                    pixelMapping.Output.Channels = getInt32Array(xmlReader, "channel", defaultChannelArray);
                    pixelMapping.Output.Scope = getInt32(xmlReader, "scope");
                    pixelMapping.Output.ImageLocator = imageLocator;
                    break;
                }
            }

            // Operators are read only as siblings after OutputRegion; ids unknown to the registry
            // are skipped.
            while ( xmlReader.ReadToNextSibling("Operator") )
            {
                IOperator newOp = LoadOperator(xmlReader);
                if ( newOp != null )
                    pixelMapping.Operators.Add(newOp);
            };
        }

        private void LoadImageLocator(ImageLocator imageLocator, XmlReader xmlReader)
        {
            // Attributes that are absent come back as null from GetAttribute and are stored as
            // null.
            imageLocator.Identifier = xmlReader.GetAttribute( "id" );
            imageLocator.ResourcePath = xmlReader.GetAttribute( "filename" );
            imageLocator.MediaHandlerId = xmlReader.GetAttribute( "mediahandler" );
            OutputImageLocator outputImageLocator = imageLocator as OutputImageLocator;
            if(outputImageLocator != null)
            {
                outputImageLocator.WriteMode = WriteModeConverter.FromInvariantString(xmlReader.GetAttribute("writemode"));
            }

            XmlReader innerReader = xmlReader.ReadSubtree();
            // The first Read puts the subtree reader on the locator element itself, so the loop
            // below sees only its descendants.
            innerReader.Read();
            while (innerReader.Read())
            {
                if ( innerReader.NodeType != XmlNodeType.Element )
                    continue;

                // Scope elements count only under output locators; inside input locators they are
                // ignored.
                if ( innerReader.Name == "Scope" && outputImageLocator != null )
                {
                    IEDScope scope = new IEDScope(imageLocator.Definition);
                    outputImageLocator.AllScopes.Add( scope );
                    // XmlConvert.ToInt32 throws on a missing or non-integer index, which aborts
                    // the whole Load.
                    scope.IEDIndex = XmlConvert.ToInt32(innerReader.GetAttribute("index"));
                    scope.Identifier = innerReader.GetAttribute("identifier");
                    scope.Name = innerReader.GetAttribute("name");

                    LoadScopeAttributes(scope, innerReader);

                    //timestamps
                    if(innerReader.ReadToDescendant("TimeStamps"))
                    {
                        // A TimeStamp whose t is not an integer, or whose value does not parse
                        // with the invariant culture, is skipped without error, and a repeated t
                        // overwrites the earlier entry.
                        if(innerReader.ReadToDescendant("TimeStamp")) do
                        {
                            int t;
                            DateTime timeStamp;
                            if(int.TryParse(innerReader.GetAttribute("t"), out t) && DateTime.TryParse(innerReader.GetAttribute("value"), CultureInfo.InvariantCulture, DateTimeStyles.None, out timeStamp))
                                scope.TimeStamps[t] = timeStamp;
                        } while(innerReader.ReadToNextSibling("TimeStamp"));
                    }
                }

                if ( innerReader.Name == "MediaHandlerParameter" )
                {
                    imageLocator.MediaHandlerParameter = new Parameters();
                    // Every attribute of the element becomes one name/value entry in the
                    // parameters.
                    while ( innerReader.MoveToNextAttribute() )
                    {
                        imageLocator.MediaHandlerParameter.Add(innerReader.Name, innerReader.Value);
                    }

                    // Moves back from the last attribute to the element so the next Read continues
                    // from there.
                    innerReader.MoveToElement();
                }
            }
        }

        private void LoadScopeAttributes(CommonScopeAttributes scopeAttributes, XmlReader xmlReader)
        {
            scopeAttributes.FrameDistance = TimeValue.FromInvariantString( xmlReader.GetAttribute( "frameDistance" ) );
            scopeAttributes.SizeX = LengthValue.FromInvariantString( xmlReader.GetAttribute( "pixelSizeX" ) );
            scopeAttributes.SizeY = LengthValue.FromInvariantString( xmlReader.GetAttribute( "pixelSizeY" ) );
            scopeAttributes.SizeZ = LengthValue.FromInvariantString( xmlReader.GetAttribute( "pixelSizeZ" ) );
            scopeAttributes.PixelType = PixelTypeConverter.FromInvariantString( xmlReader.GetAttribute( "pixeltype" ) );
        }

        /// <summary>
        /// Returns null for an id unknown to the registry, and callers then skip it. Any exception
        /// while loading settings is swallowed, and the operator is returned as created. The
        /// subtree is loaded into its own XmlDocument so LoadSettings receives the Operator element
        /// as DocumentElement.
        /// </summary>
        private IOperator LoadOperator(XmlReader xmlReader)
        {
            ImportExportRegistry registry = ImportExportCore.ImportExportRegistry;
            string opId = xmlReader.GetAttribute("id");
            OperationDescriptor opDesc = registry.GetOperationDesriptor(opId);
            if ( opDesc == null )
                return null;

            IOperator op = opDesc.CreateInstance();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(xmlReader.ReadSubtree());
                if ( op != null )
                    opDesc.LoadSettings(op, doc.DocumentElement);
            }
            catch
            {
            }
            return op;
        }

        int getInt32(XmlReader xmlReader, string attributeName)
        {
            return getInt32(xmlReader, attributeName, 0);
        }

        /// <summary>
        /// A null reader, a null name, a missing or empty value, or a value XmlConvert rejects all
        /// yield the default: "12" gives 12, while "abc" or "3.5" give 0 when called through the
        /// two-argument overload.
        /// </summary>
        int getInt32(XmlReader xmlReader, string attributeName, int defaultValue)
        {
            if ( xmlReader == null )
                return defaultValue;

            if ( attributeName == null )
                return defaultValue;

            string attributeValue = xmlReader.GetAttribute(attributeName);
            if ( String.IsNullOrEmpty(attributeValue) )
                return defaultValue;

            try
            {
                return XmlConvert.ToInt32( attributeValue );
            }
            catch( Exception )
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Returns the default when the converter yields null or an empty array; how a missing
        /// attribute converts is left to ChannelArrayConverter.
        /// </summary>
        int[] getInt32Array(XmlReader xmlReader, string attributeName, int[] defaultValue)
        {
            if ( xmlReader == null )
                return defaultValue;

            if ( attributeName == null )
                return defaultValue;

            int[] intArray = ChannelArrayConverter.FromInvariantString( xmlReader.GetAttribute(attributeName) );
            if ( intArray == null || intArray.Length == 0 )
                return defaultValue;
            
            return intArray;
        }
    }
} // namespace

/*
 * Builds the tile array from an XML description in three passes. First it indexes every input
 * element by its id, then it creates each output region and indexes it by id, and finally it
 * creates each tile with the input element and output region named by its attributes. Ids that are
 * missing or unknown give null to the tile factory; a repeated input or output id makes
 * Dictionary.Add throw. The Tiles array is replaced only after every tile is created, so a failure
 * partway through keeps the previous array.
 */
using System.Xml;
using System.Collections.Generic;

namespace calnera.alignment
{
    /// <summary>
    /// Collection of n-D image tile along with its references to input and output
    /// </summary>
    public class Tileset
    {
        #region Properties

        public Tile[] Tiles
        {
            get { return tiles; }
            set { tiles = value; }
        }

        private Tile[] tiles = null;

        #endregion
        #region Methods
        #region Load

        public void Load(string xmlFileName)
        {
            XmlDocument document = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            document.XmlResolver = null;
            document.Load(xmlFileName);

            Load(document);
        }

        /// <summary>
        /// A null document leaves Tiles unchanged.
        /// </summary>
        public void Load(XmlDocument xmlDocument)
        {
            XmlElement element = null;

            OutputRegion lastOutput = null;

            if (xmlDocument != null)
            {
                // Inputs are kept as raw XML, while outputs are built at once, so tiles sharing an
                // output id share one OutputRegion object.
                Dictionary<string, XmlElement> inputDic = new Dictionary<string, XmlElement>();
                Dictionary<string, OutputRegion> outputDic = new Dictionary<string, OutputRegion>();

                List<Tile> tiles = new List<Tile>();

                
                // Collect input and output elements (XmlElements) in a dictionary...
                foreach (XmlElement inputElement in xmlDocument.SelectNodes("//input"))
                {
                    // A missing id attribute gives the empty string, so two id-less inputs collide
                    // on Add.
                    string id = inputElement.GetAttribute("id");
                    inputDic.Add(id, inputElement);
                }

                foreach (XmlElement outputElement in xmlDocument.SelectNodes("//output"))
                {
                    string id = outputElement.GetAttribute("id");
                    OutputRegion output = Module1.Tileset_CreateOutput(outputElement);
                    outputDic.Add(id, output);
                }

                #region Tiles

                // The // path matches tile elements at any depth, in document order, and that
                // order becomes the array order.
                foreach (XmlElement tileElement in xmlDocument.SelectNodes("//tile"))
                {
                    element = null;
                    lastOutput = null;

                    inputDic.TryGetValue(tileElement.GetAttribute("input"),
                                         out element);
                    outputDic.TryGetValue(tileElement.GetAttribute("output"),
                                          out lastOutput);

                    Tile tile = Module1.Tileset_CreateTile(tileElement, element, lastOutput);
                    tiles.Add(tile);
                }
                #endregion

                // Replaced in a single assignment, so readers never see a partly built array.
                this.tiles = tiles.ToArray();
            }
        }
        #endregion
        #endregion
    }
}

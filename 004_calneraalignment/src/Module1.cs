using calnera.ImageAbstraction;
using System;
using System.Drawing;
using System.Xml;
using browser = calnera.browser;

namespace calnera.alignment {

    internal static class Module1 {

        /// <summary>
        /// Reads an integer attribute and never throws: a null element or name, a missing or empty
        /// attribute, or text XmlConvert cannot parse all give the default.
        /// </summary>
        internal static int Tileset_GetInt32(XmlElement xmlElement, string attributeName, int defaultValue) {
            if(xmlElement == null) {
                return defaultValue;
            }
            if(attributeName == null) {
                return defaultValue;
            }
            string value = xmlElement.GetAttribute(attributeName);
            if(string.IsNullOrEmpty(value)) {
                return defaultValue;
            }
            try {
                return XmlConvert.ToInt32(value);
            } catch(Exception) {
                return defaultValue;
            }
        }

        /// <summary>
        /// Builds the output region from the output element. When the stack cannot be opened or the
        /// scope index is out of range, Scope stays null while plane and frame are still set.
        /// </summary>
        internal static OutputRegion Tileset_CreateOutput(XmlElement outputElement) {
            OutputRegion output = new OutputRegion();
            string stackPath = outputElement.GetAttribute("stack");
            browser.Document document = calnera.Browser.DocumentHandler.getDocumentForFile(stackPath, false);
            int scopeIndex = Tileset_GetInt32(outputElement, "scope", 0);
            IImage5D scope = null;
            if(document != null) {
                IImageContainer container = document.ImageContainer;
                if(scopeIndex >= 0 && scopeIndex < container.ImageCount) {
                    scope = container.GetImageAt(scopeIndex);
                }
            }
            int plane = Tileset_GetInt32(outputElement, "plane", 0);
            int frame = Tileset_GetInt32(outputElement, "frame", 0);
            output.Document = document;
            output.Scope = scope;
            output.Plane = plane;
            output.Frame = frame;
            return output;
        }

        internal static StackInputRegion Tileset_CreateInput(XmlElement tileElement, XmlElement inputElement) {
            if(inputElement == null) {
                return null;
            }
            StackInputRegion input = new StackInputRegion();
            string stackPath = inputElement.GetAttribute("stack");
            browser.Document document = calnera.Browser.DocumentHandler.getDocumentForFile(stackPath, false);
            int scopeIndex = Tileset_GetInt32(inputElement, "scope", 0);
            // Tile-level attributes override the shared input element, each defaulting to the
            // input element's value. For example, input scope="2" with tile inputscope="5" gives
            // 5, and with no inputscope it gives 2.
            scopeIndex = Tileset_GetInt32(tileElement, "inputscope", scopeIndex);
            IImage5D scope = null;
            if(document != null) {
                IImageContainer container = document.ImageContainer;
                if(scopeIndex >= 0 && scopeIndex < container.ImageCount) {
                    scope = container.GetImageAt(scopeIndex);
                }
            }
            int plane = Tileset_GetInt32(inputElement, "plane", 0);
            plane = Tileset_GetInt32(tileElement, "inputplane", plane);
            int frame = Tileset_GetInt32(inputElement, "frame", 0);
            frame = Tileset_GetInt32(tileElement, "inputframe", frame);
            int x = Tileset_GetInt32(inputElement, "x", 0);
            x = Tileset_GetInt32(tileElement, "inputx", x);
            int y = Tileset_GetInt32(inputElement, "y", 0);
            y = Tileset_GetInt32(tileElement, "inputy", y);
            // Width and height use the tile's own "width"/"height" (the same attributes as the
            // tile bounds), not an "input"-prefixed name.
            int width = Tileset_GetInt32(inputElement, "width", 0);
            width = Tileset_GetInt32(tileElement, "width", width);
            int height = Tileset_GetInt32(inputElement, "height", 0);
            height = Tileset_GetInt32(tileElement, "height", height);
            input.Document = document;
            input.Scope = scope;
            input.Plane = plane;
            input.Frame = frame;
            // With no x, y, width or height given anywhere, this rectangle is empty, so reading
            // falls back to the tile's bounds.
            input.Bounds = new Rectangle(x, y, width, height);
            return input;
        }

        /// <summary>
        /// The output region is passed in so that every tile of a set writes into the same region;
        /// each tile gets its own input region.
        /// </summary>
        internal static Tile Tileset_CreateTile(XmlElement tileElement, XmlElement inputElement, OutputRegion output) {
            Tile tile = new Tile();
            int x = Tileset_GetInt32(tileElement, "x", 0);
            int y = Tileset_GetInt32(tileElement, "y", 0);
            int width = Tileset_GetInt32(tileElement, "width", 0);
            int height = Tileset_GetInt32(tileElement, "height", 0);
            tile.Bounds = new Rectangle(x, y, width, height);
            tile.Input = Tileset_CreateInput(tileElement, inputElement);
            tile.Output = output;
            return tile;
        }
    }
}

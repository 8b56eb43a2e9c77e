using System;
using System.Collections.Generic;
using System.Drawing;
using calnera.browser.importexport;
using calnera.MediaHandler;

namespace importexportcore.util
{
    /// <summary>
    /// Model class encapsulating a file to open for import and a target file with detailed information like scopes, ...
    /// </summary>
    public class TargetFileInfo
    {
        /// <summary>
        /// Full filename of the target file.
        /// </summary>
        public string Filename;

        /// <summary>
        /// Default write mode of the target file; might be overwritten by the IED.
        /// </summary>
        public WriteModes WriteMode;

        /// <summary>
        /// If there is no pre-defined scope, then the result image will be saved into this scope.
        /// </summary>
        public int DefaultTargetScope;

        /// <summary>
        /// X and Y translation of files to match them in the target image.
        /// </summary>
        public Point Translation;

        /// <summary>
        /// Collection of pre-defined target scopes.
        /// </summary>
        public List<TargetScopeInfo> Scopes;

        /// <summary>
        /// Pixel type of the target file.
        /// </summary>
        public PixelType PixelType;

        /// <summary>
        /// Initializes a new model with given parameters.
        /// </summary>
        public TargetFileInfo()
        {
            // These defaults are an empty file name, overwrite mode, target scope 0, no
            // pre-defined scopes and unsigned 8-bit pixels. Callers set the real values
            // afterwards.
            Filename = String.Empty;
            WriteMode = WriteModes.Overwrite;
            DefaultTargetScope = 0;
            Scopes = new List<TargetScopeInfo>();
            PixelType = PixelType.Unsigned8Bit;
        }

        /// <summary>
        /// Seeks a target scope with a given index in the Scopes list.
        /// </summary>
        /// <param name="scope">The scope to find.</param>
        /// <returns>The targetScope from the file if the index could be found, null otherwise.</returns>
        public TargetScopeInfo FindScope(int scope)
        {
            // find the scope with the added index
            for (int i = 0; i < Scopes.Count; i++)
            {
                // The search is linear and returns the first scope with a matching index, so later
                // duplicates of that index are never found.
                TargetScopeInfo ieds = Scopes[i];
                // is that the one we're looking for?
                if (ieds.Index == scope)
                    return ieds;
            }

            // didn't find it...
            return null;
        }
    }

    /// <summary>
    /// Defines a model of a target scope, a pre-defined format for an input image.
    /// </summary>
    public class TargetScopeInfo
    {
        /// <summary>
        /// The index of the scope, positive integer.
        /// </summary>
        public int Index;

        /// <summary>
        /// The identifier of the target scope object in an IED.
        /// </summary>
        public string Identifier;

        /// <summary>
        /// The name of the scope, e.g. "SEG" for a labeling scope.
        /// </summary>
        public string Name;

        /// <summary>
        /// The pixel type of the scope, describing the pixel format.
        /// </summary>
        public PixelType PixelType;

        /// <summary>
        /// Initializes a new model with given parameters.
        /// </summary>
        public TargetScopeInfo()
        {
            // The defaults are index 0, an empty identifier and name, and unsigned 8-bit pixels.
            Index = 0;
            Identifier = String.Empty;
            Name = String.Empty;
            PixelType = PixelType.Unsigned8Bit;
        }
    }
}

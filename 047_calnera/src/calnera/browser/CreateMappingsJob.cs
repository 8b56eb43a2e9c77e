/*
 * Document job whose helpers relate image scopes to entries of an import/export definition.
 * toArray builds runs of consecutive indices, and getScopeIndex finds a scope's position inside
 * its own container. getInputLocator finds or registers the input locator for a scope's container
 * file in m_ied, so m_ied must be set before that helper runs.
 */
using System;
using System.ComponentModel;
using imagecore;
using imagecore.metadata;
using static calnera.Browser;
using calnera.browser.splitmerge;
using calnera.ImageAbstraction;
using calnera.browser.jobs;
using calnera.browser.jobs.SJobManager;
using BrowserControls;
using BrowserControls.Gallery;
// using MSLogger = imagecore.msNative.Utils.MSLogger; (not in this code base; not used here)
using calnera.browser.addins.MergeSplitCommon;
using ImportExportCore.Properties;
using res = calnera.browser.addins.MenuResources;
using ie = calnera.browser.importexport;

using gal = calnera.browser.gallery;
using ds = System.Data;
using drs = System.Diagnostics;

namespace calnera.browser
{
    class CreateMappingsJob : calnera.browser.jobs.DocumentJob
    {
        private StitchTileParameters m_params;
        private TileSorter m_tileSorter;
        private calnera.browser.importexport.ImportExportDefinition m_ied;

        #region helpers
        /// <summary>
        /// Returns arraySize consecutive values starting at firstValue, and returns an empty array
        /// when the size is zero or negative. Example: toArray(5, 3) gives {5, 6, 7}.
        /// </summary>
        protected int[] toArray(int firstValue, int arraySize)
        {
            if (arraySize <= 0)
                return new int[0];
            else
            {
                int x;
                int[] retVal = new int[arraySize];
                for (x = 0; x < arraySize; x++)
                    retVal[x] = x + firstValue;
                return retVal;
            }
        }

        /// <summary>
        /// Searches the scope's container linearly, comparing by reference. UInt32.MaxValue is the
        /// not-found result, returned both for a null scope and for a scope its container does not
        /// list.
        /// </summary>
        protected uint getScopeIndex(IImage5D scope)
        {
            if (scope == null)
                return UInt32.MaxValue;

            int c;
            IImageContainer container = scope.Container;
            for (c = 0; c < container.ImageCount; c++)
            {
                if (container.GetImageAt(c) == scope)
                    break;
            } // for all scopes

            GC.KeepAlive(this);

            if (c < container.ImageCount)
                return (uint)c;
            else
                return UInt32.MaxValue;
        } // getScopeIndex


        /// <summary>
        /// Matches inputs by exact ResourcePath equality with the container's file name, so
        /// repeated calls for scopes of one file reuse one locator. On a miss, a new locator with a
        /// freshly generated identifier and the sisreader media handler is appended to
        /// m_ied.Inputs. A null scope returns null without touching m_ied.
        /// </summary>
        protected calnera.browser.importexport.InputImageLocator getInputLocator(IImage5D scope)
        {
            if (scope == null)
                return null;
            var path = scope.Container.Filename;
            calnera.browser.importexport.InputImageLocator retVal = null;
            foreach (calnera.browser.importexport.InputImageLocator input in m_ied.Inputs)
            {
                if (input.ResourcePath.Equals(path))
                {
                    retVal = input;
                    break;
                }
            } // foreach input

            if (retVal == null)
            {
                retVal = new calnera.browser.importexport.InputImageLocator(m_ied);
                retVal.ResourcePath = path;
                retVal.Identifier = "TileSorterSource-" + Guid.NewGuid().ToString();
                retVal.MediaHandlerId = "calnera.browser.sisreader";
                m_ied.Inputs.Add(retVal);
            } // if we have no locator so far

            GC.KeepAlive(this);
            return retVal;
        } // getInputLocator

        #endregion

    } // class CreateMappingsJob
}

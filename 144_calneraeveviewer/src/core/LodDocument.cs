/*
 * Serves 2D channel reads for a document from lower-resolution companion files when one of them is
 * large enough. Assigning Document closes the previous set, releasing each lock. It then scans the
 * document's folder for companions, locks and opens each one, records its plane scale and sorts
 * them by XY pixel count. ReadChannelData picks the smallest companion that covers the requested
 * area and otherwise reads from the image passed in.
 */
using calnera.browser;
using calnera.ImageAbstraction;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;

namespace calnera.eveviewer.core
{
    class LodDocument
    {
        public Document Document
        {
            set
            {
                // Compares references, so any == overload on Document is bypassed; assigning the
                // same instance again does not reload.
                if ((object)this.m_document != (object)value)
                {
                    this.Close();
                    this.m_document = value;
                    this.Open();
                }
            }
            get
            {
                return this.m_document;
            }
        }


        public void ReadChannelData(IImage5D image, Rectangle zoomedScopeBounds, Rectangle region, Array targetBuffer, Int32 frame, Int32 plane, Int32 sisChannel, Interpolation interpolation)
        {
            var resolution = (long)zoomedScopeBounds.Width * zoomedScopeBounds.Height;
            // The list is sorted ascending, so the first match is the smallest entry whose pixel
            // count reaches width times height; for example, a 1000x800 request skips a 640x480
            // entry.
            var lodEntry = this.m_lodEntries.FirstOrDefault(x => x.ResolutionXY >= resolution); // can be null

            if (lodEntry == null)
            {
                image.Get2D().ReadArray(zoomedScopeBounds, region, targetBuffer, frame, plane, sisChannel, interpolation);
            }
            else
            {
                // Maps the plane into the companion's Z range; Math.Round uses banker's rounding,
                // so plane 5 at scale 0.5 becomes 2.
                var lodPlane = (Int32)Math.Round(plane * lodEntry.ScaleZ);
                lodEntry.Scope.Get2D().ReadArray(zoomedScopeBounds, region, targetBuffer, frame, lodPlane, sisChannel, interpolation);
            }
        }


        private class LodEntry : IComparable<LodEntry>
        {
            public LodEntry(Document document)
            {
                this.Document = document;
                this.Lock = new DocumentLock(document);
                this.Lock.Label = "EveViewer LOD";
                // The lock is acquired before the image is read and is held until Close releases
                // it.
                this.Lock.Acquire();
                this.Scope = this.Document.ImageContainer.DefaultImage;
                var bounds = this.Scope.Bounds;
                this.ResolutionXY = (long)bounds.SizeX * bounds.SizeY;
            }


            public DocumentLock Lock { private set; get; }
            public Document Document { private set; get; }
            public IImage5D Scope { private set; get; }
            public Int64 ResolutionXY { private set; get; }
            public Double ScaleZ { set; get; }

            public int CompareTo(LodEntry other)
            {
                return this.ResolutionXY.CompareTo(other.ResolutionXY);
            }
        }


        private void Open()
        {
            this.m_lodEntries = new List<LodEntry>();

            if (this.m_document == null){ return; }

            // Any failure ends the scan silently; entries added before it stay in the list,
            // unsorted.
            try
            {
                Double sizeZMain = this.m_document.ImageContainer.DefaultImage.Bounds.SizeZ;
                var mainFolder = Path.GetDirectoryName(this.m_document.getFilePath());
                var mainName = Path.GetFileNameWithoutExtension(this.m_document.getFilePath());
                var mainExt = Path.GetExtension(this.m_document.getFilePath());
                // For a main file named scan.tif the pattern is scan.lod?.tif, so a file such as
                // scan.lod1.tif matches.
                var searchPattern = mainName + ".lod?" + mainExt;
                var lodFiles = Directory.GetFiles(mainFolder, searchPattern);
                foreach (var lodFile in lodFiles)
                {
                    var lodDocument = Browser.DocumentHandler.getDocumentForFile(lodFile, true);
                    if (lodDocument != null)
                    {
                        var lodEntry = new LodEntry(lodDocument);
                        // sizeZMain is a Double, so the division is floating point: 20 companion
                        // planes over 80 main planes give 0.25.
                        lodEntry.ScaleZ = lodEntry.Scope.Bounds.SizeZ / sizeZMain;
                        this.m_lodEntries.Add(lodEntry);
                    }
                }

                // Sorts by ResolutionXY through LodEntry.CompareTo, which the lookup in
                // ReadChannelData relies on.
                this.m_lodEntries.Sort();
            }
            catch
            {
            }
        }

        private void Close()
        {
            foreach(var entry in this.m_lodEntries)
            {
                entry.Lock.Release();
            }

            // Emptied so that later reads fall back to the main image until Open runs again.
            this.m_lodEntries = new List<LodEntry>();
        }


        private List<LodEntry> m_lodEntries = new List<LodEntry>();
        private Document m_document;
    }
}

/*
 * Supplies an isosurface mesher with scalar samples read from a volume data reader, through the
 * IImplicitModel members Bounds, Sample and HasZeroCrossing. Sample maps each ScalarField block
 * from world units to a pixel rectangle and picks the element type from the reader's pixel type.
 * It then reads that rectangle from every source plane the block covers and stores each value
 * minus the iso threshold, so the surface lies where the field crosses zero. Reader, channel,
 * frame, depth scale and threshold are fixed at construction, and Sample needs a non-null reader.
 * SurfaceObjectDefinition only pairs a cached geometry, a live geometry instance and a mesh.
 */
#nullable enable

#nullable disable warnings
using SharpDX;
using System;
using System.Diagnostics.Contracts;
using calnera.browser.legends;
using calnera.browser.jobs;
using calnera.eveviewer;
using calnera.eveviewer.core;
using calnera.eveviewer.geometry.objects;
using calnera.eveviewer.palettes;
using calnera.eveviewer.Services;
using calnera.eveviewer.viewer;
using calnera.ImageAbstraction;
using calnera.units;
using calnera.eve;
using calnera.eve.meshing;
using calnera.eve.model;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.demo;
using calnera.objectstore.meshing;
using calnera.objectstore.meshing.preferences;
using calnera.browser.fragments;
using calnera.browser;
using Mesh = calnera.objectstore.Mesh;
using System.Runtime.InteropServices;
using Texture = calnera.eve.Texture;
using System.Drawing;
using calnera.visionui;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Vector3 = SharpDX.Vector3;
using Rectangle = System.Drawing.Rectangle;



namespace calnera.eveviewer.geometry
{
    internal class SurfaceObjectDefinition
    {
        #region Properties

        public CachedGeometry? SurfaceObject { get; set; }

        public GeometryInstance? LiveGeometry { get; set; }

        public Mesh SurfaceMesh { get; set; }

        #endregion Properties
    }

    internal class MeshDataProviderDC : IImplicitModel
    {
        #region Fields

        private BoundingBox m_dataDimensions;
        private SisDataReader? m_dataReader;
        private float m_zScale;
        private float m_isoThreshold;
        private int m_channel;
        private int m_frame;

        #endregion Fields

        #region Properties

        public BoundingBox Bounds
        {
            // BoundingBox is a value type, so growth is a copy and m_dataDimensions keeps its
            // size; an x range of 0 to 100 is reported as -1 to 101.
            get
            {
                // grow the data dimensions by 1 voxel in each direction,
                // to make sure the mesher doesn't try to extend to infinity everywhere
                var growth = m_dataDimensions;
                growth.Minimum -= 1;
                growth.Maximum += 1;
                return growth;
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// The box spans dataX to dataX + dataW on each axis in sampling units; zScale multiplies a
        /// z offset in those units to give a plane index in the reader's source data.
        /// </summary>
        public MeshDataProviderDC(SisDataReader? dataReader, int dataX, int dataY, int dataZ, int dataW, int dataH, int dataD, float zScale, float isoThreshold, int channel, int frame)
        {
            m_dataDimensions = new BoundingBox( new Vector3(dataX, dataY, dataZ), new Vector3(dataX + dataW, dataY + dataH, dataZ + dataD) );
            m_dataReader = dataReader;
            m_zScale = zScale;
            m_isoThreshold = isoThreshold;

            m_channel = channel;
            m_frame = frame;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// dataBounds covers the whole grown box in pixels from origin 0, while readBounds starts
        /// at the block's corner relative to the grown minimum and spans Size pixels per side. With
        /// spacing 2, a grown width of 102 gives a data width of 51, and a block at x 19 over a
        /// minimum of -1 starts at pixel 10. A pixel type outside the four cases leaves the field
        /// unchanged.
        /// </summary>
        public void Sample(ScalarField scalarField)
        {
            // calculate scaling factor between world coordinates and image coordinates
            double scalingPixelPerWorldX = 1.0 / scalarField.Spacing.X;
            double scalingPixelPerWorldY = 1.0 / scalarField.Spacing.Y;

            var spaceBounds = Bounds;
            var dataBounds = new Rectangle(0,0,
                (int)Math.Round(spaceBounds.Size.X * scalingPixelPerWorldX),
                (int)Math.Round(spaceBounds.Size.Y * scalingPixelPerWorldY)
                );
            var readBounds = new Rectangle(
                (int)Math.Round((scalarField.Bounds.Minimum.X - spaceBounds.Minimum.X) * scalingPixelPerWorldX),
                (int)Math.Round((scalarField.Bounds.Minimum.Y - spaceBounds.Minimum.Y) * scalingPixelPerWorldY),
                scalarField.Size,
                scalarField.Size
                );

            switch (m_dataReader!.GetPixelType())
            {
                case EvePixelType.UInt8:
                    this.internalSample<byte>(scalarField, dataBounds, readBounds);
                    break;
                case EvePixelType.UInt16:
                    this.internalSample<ushort>(scalarField, dataBounds, readBounds);
                    break;
                case EvePixelType.UInt32:
                    this.internalSample<uint>(scalarField, dataBounds, readBounds);
                    break;
                case EvePixelType.Float:
                    this.internalSample<float>(scalarField, dataBounds, readBounds);
                    break;
            }
        }

        /// <summary>
        /// Writes one value per sample into the field's span, plane by plane in the order
        /// loadPlanes produced them. Integer types get 0.5 added, so a byte of 120 with threshold
        /// 100 becomes 20.5, while a float of 120 becomes 20.
        /// </summary>
        private void internalSample<T>(ScalarField scalarField, Rectangle dataBounds, Rectangle readBounds)
        {
            var data = this.loadPlanes<T>(scalarField, dataBounds, readBounds);

            var height = scalarField.Span;
            // if input data is float, no need to translate by 0.5
            float epsilon = typeof(T) != typeof(float) ? 0.5f : 0;
            for (int i = 0; i < height.Length; i++)
            {
                height[i] = Convert.ToSingle(data[i]) - m_isoThreshold + epsilon;
            }
        }

        /// <summary>
        /// Reuses data as a one-plane buffer and appends each plane to planes, so plane i starts at
        /// element i times the plane length. BlockCopy counts bytes, hence the element size factor:
        /// a 32 by 32 ushort plane occupies 2048 bytes.
        /// </summary>
        private T[] loadPlanes<T>(ScalarField scalarField, Rectangle dataBounds, Rectangle readBounds)
        {
            var data = new T[readBounds.Width * readBounds.Height];
            var planes = new T[data.Length * scalarField.Size];
            for (int i = 0; i < scalarField.Size; i++)
            {
                // transform to data coordinates
                var worldPositionZ = scalarField.RasterToWorld(new Vector3(0, 0, i)).Z;
                // Converts the plane's world z to a source plane index; the comparison below
                // excludes the top edge, so the index equal to the scaled depth is not read.
                var dataZ = (int)Math.Round((worldPositionZ - m_dataDimensions.Minimum.Z) * m_zScale);
                // With zScale 2, a plane 10 units above the minimum reads source plane 20.
                // Out-of-range planes are zeroed instead, which also keeps the previous plane's
                // values out of the reused buffer.
                if (dataZ >= 0 && dataZ < (int)Math.Round(m_dataDimensions.Size.Z * m_zScale))
                {
                    // The runtime type test selects the matching typed read, and the as cast
                    // yields the same array already allocated as T[].
                    if (typeof(T) == typeof(byte))
                    {
                        m_dataReader!.ReadUInt8(dataBounds, readBounds, m_frame, dataZ, m_channel, data as byte[]);
                    }
                    else if (typeof(T) == typeof(ushort))
                    {
                        m_dataReader!.ReadUInt16(dataBounds, readBounds, m_frame, dataZ, m_channel, data as ushort[]);
                    }
                    else if (typeof(T) == typeof(uint))
                    {
                        m_dataReader!.ReadUInt32(dataBounds, readBounds, m_frame, dataZ, m_channel, data as uint[]);
                    }
                    else if (typeof(T) == typeof(float))
                    {
                        m_dataReader!.ReadSingle(dataBounds, readBounds, m_frame, dataZ, m_channel, data as float[]);
                    }
                }
                else
                {
                    // falls to background
                    Array.Clear(data, 0, data.Length);
                }

                Buffer.BlockCopy(data, 0, planes, data.Length * i * Marshal.SizeOf(typeof(T)), data.Length * Marshal.SizeOf(typeof(T)));
            }

            return planes;
        }

        /// <summary>
        /// Returns true for every region, so no region is ruled out by this test.
        /// </summary>
        public bool HasZeroCrossing(BoundingBox region)
        {
            return true;
        }

        #endregion Methods
    }
}

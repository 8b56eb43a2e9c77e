using System;
using calnera.analysis.core;
using calnera.analysis.runner;
using calnera.ImageAbstraction;
using System.Drawing;

namespace calnera.analysis;

/// <summary>
/// This class copies an input volume that could be zoomed in case of pyramid to a given output volume.
/// Actually not  multi-channel image is supported and lts go in itterating way to give good performance.
/// </summary>
public class CopyImageFilter(
    VoxelStorage inputStorage,
    ChannelIdentifier[] inputChannels,
    Rectangle scaledInputRect,
    Rectangle readInputRect,
    VoxelStorage outputStorage,
    ChannelIdentifier[] outputChannels,
    Rectangle outputRect,
    IReaderWriterMetricFactory metricFactory = null)
{
    private readonly VoxelStorage m_inputStorage = inputStorage;
    private readonly VoxelStorage m_outputStorage = outputStorage;
    private readonly ChannelIdentifier[] m_inputChannels = inputChannels;
    private readonly ChannelIdentifier[] m_outputChannels = outputChannels;
    private readonly Rectangle m_scaledInputRect = scaledInputRect;
    private readonly Rectangle m_readInputRect = readInputRect;
    private readonly Rectangle m_outputRect = outputRect;

    private readonly IReaderWriterMetricFactory m_metricFactory = metricFactory;

    public int TileSizeX { get; set; } = 2048;

    public int TileSizeY { get; set; } = 2048;


    /// <summary>
    /// Copies an input volume that could be zoomed in case of pyramid to a given output volume.
    /// Actually not  multi-channel image is supported.
    /// </summary>
    /// <param name="srcT"></param>
    /// <param name="srcZ"></param>
    /// <param name="dstT"></param>
    /// <param name="dstZ"></param>
    /// <param name="monitor"></param>
    public void Run(int srcT, int srcZ, int dstT, int dstZ, IProgressMonitor monitor)
    {
        // iterate some blocks over the storage and copy it all
        var tileSizeX = Math.Min(TileSizeX, m_readInputRect.Width);
        var tileSizeY = Math.Min(TileSizeY, m_readInputRect.Height);

        // compare zoomed input region and output region
        var processWidth = Math.Min(m_readInputRect.Width, m_outputRect.Width);
        var processHeight = Math.Min(m_readInputRect.Height, m_outputRect.Height);

        // compare input and output channels
        var processChannels = Math.Min(m_inputChannels.Length, m_outputChannels.Length);

        // One buffer sized for a full tile is reused for every tile and channel; edge tiles use
        // only part of it.
        var pixeltype = m_inputStorage.GetPixelType().Info().CreateArray(tileSizeX * tileSizeY);

        // calculate region to be read and written.
        var readRect = m_readInputRect;
        var writeRect = m_outputRect;

        // calculate tile size and count to estimate workload
        var vTiles = (processHeight - 1) / tileSizeY + 1;
        var hTiles = (processWidth - 1) / tileSizeX + 1;
        monitor.BeginTask("Copy data", hTiles * vTiles); // Workload is tiles estimated by equi sizes

        for (var y = 0; y < processHeight; y += tileSizeY)
        {
            readRect.Y = m_readInputRect.Y + y;
            writeRect.Y = m_outputRect.Y + y;
            // The last row or column is trimmed to what is left, e.g. 5000 - 4096 = 904.
            readRect.Height = writeRect.Height = Math.Min(tileSizeY, processHeight - y);

            for (var x = 0; x < processWidth; x += tileSizeX)
            {
                // Cancellation is checked once per tile, so a tile already started still finishes
                // writing all its channels.
                if (monitor.IsCanceled)
                {
                    return;
                }

                // tile region to be processed
                readRect.X = m_readInputRect.X + x;
                writeRect.X = m_outputRect.X + x;
                readRect.Width = writeRect.Width = Math.Min(tileSizeX, processWidth - x);

                // handle channels separately to avoid increased memory consumption
                for (var c = 0; c < processChannels; c++)
                {
                    // Reads into offset 0 of the shared buffer, which the write on the next line
                    // takes back out before the next channel overwrites it.
                    m_inputStorage.ReadZoomedChannel(m_scaledInputRect, readRect, pixeltype, 0, srcT, srcZ, m_inputChannels[c], BorderHandlingMode.None, m_metricFactory);
                    m_outputStorage.WriteChannelData(pixeltype, 0, writeRect, dstT, dstZ, m_outputChannels[c]);
                }

                // update tile progress
                monitor.Worked();
            }
        }
    }
}

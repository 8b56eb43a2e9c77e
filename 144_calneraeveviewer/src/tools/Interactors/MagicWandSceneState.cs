using System.Drawing;

namespace calnera.eveviewer.tools.Interactors
{
    /// <summary>
    /// The scene the magic wand captured (rendered on black, without overlays) and the engine's per-channel
    /// depth buffers of it: where a click hits data and which channel it hits.
    /// </summary>
    internal struct MagicWandSceneState
    {
        public MagicWandSceneState(Bitmap scene, byte[][] depthMapBuffer)
        {
            Scene = scene;
            Width = scene?.Width ?? 0;
            Height = scene?.Height ?? 0;
            DepthMapBuffer = depthMapBuffer ?? new byte[0][];
        }

        public Bitmap Scene { get; }

        public int Width { get; }

        public int Height { get; }

        /// <summary>Per engine channel, the depth of each pixel's first hit (0: none), row by row.</summary>
        public byte[][] DepthMapBuffer { get; }

        /// <summary>
        /// Whether the location lies on rendered data (inside the scene, not the black background). The channel
        /// is the only one hit there, or -1 when several or none of the depth buffers hold the pixel.
        /// </summary>
        public bool IsValidLocation(Point location, out int eveChannelId)
        {
            eveChannelId = -1;
            if (Scene == null || location.X < 0 || location.Y < 0 || location.X >= Width || location.Y >= Height)
                return false;
            Color c = Scene.GetPixel(location.X, location.Y);
            if (c.R == 0 && c.G == 0 && c.B == 0)
                return false;
            int index = location.Y * Width + location.X;
            for (int channel = 0; channel < DepthMapBuffer.Length; channel++)
            {
                byte[] depth = DepthMapBuffer[channel];
                if (depth == null || index >= depth.Length || depth[index] == 0)
                    continue;
                if (eveChannelId != -1)
                {
                    eveChannelId = -1;
                    break;
                }
                eveChannelId = channel;
            }
            return true;
        }
    }
}

/*
 * Types for reading OpenGL implementation state. GetId names a query, ScissorBox holds a
 * rectangle, and Get.GetString returns a fixed "n/a" for every id.
 */
using System;

namespace calnera.eve.opengl
{
    public class ScissorBox
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
    }

    /// <summary>
    /// Each member's value is the GlConst enumerant itself, so casting to int gives that constant.
    /// </summary>
    public enum GetId
    {
        MaxTextureSize = GlConst.GL_MAX_TEXTURE_SIZE,
        Max3dTextureSize = GlConst.GL_MAX_3D_TEXTURE_SIZE,
        MaxTextureUnits = GlConst.GL_MAX_TEXTURE_IMAGE_UNITS,
        ScissorBox = GlConst.GL_SCISSOR_BOX,
        Vendor = GlConst.GL_VENDOR,
        Renderer = GlConst.GL_RENDERER,
        Version = GlConst.GL_VERSION,
        GlslVersion = GlConst.GL_SHADING_LANGUAGE_VERSION,
        BufferOffsetAlignment = GlConst.GL_UNIFORM_BUFFER_OFFSET_ALIGNMENT
    }

    public class Get
    {
        public static string GetString(GetId id)
        {
            return "n/a";
        }
    }
}

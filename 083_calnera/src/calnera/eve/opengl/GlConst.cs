/*
 * Named OpenGL enumerant values for the wrapper code: the error codes that OglCore.DecodeOGLError
 * switches on, the depth and blend settings that InitializeDefaultValues passes on, and the query
 * names behind the GetId enum.
 */
namespace calnera.eve.opengl
{
    /// <summary>
    /// OpenGL constants used by the wrapper classes
    /// </summary>
    internal static class GlConst
    {
        /// <summary>
        /// Zero means nothing is pending. The error codes rise by one from 0x0500 to 0x0506, which
        /// are the 1280 to 1286 printed in the decoded messages.
        /// </summary>
        public const int GL_NO_ERROR = 0;
        public const int GL_INVALID_ENUM = 0x0500;
        public const int GL_INVALID_VALUE = 0x0501;
        public const int GL_INVALID_OPERATION = 0x0502;
        public const int GL_STACK_OVERFLOW = 0x0503;
        public const int GL_STACK_UNDERFLOW = 0x0504;
        public const int GL_OUT_OF_MEMORY = 0x0505;
        public const int GL_INVALID_FRAMEBUFFER_OPERATION_EXT = 0x0506;

        public const int GL_DEPTH_TEST = 0x0B71;
        public const int GL_LEQUAL = 0x0203;
        public const int GL_SRC_ALPHA = 0x0302;
        public const int GL_ONE_MINUS_SRC_ALPHA = 0x0303;

        public const int GL_MAX_TEXTURE_SIZE = 0x0D33;
        public const int GL_MAX_3D_TEXTURE_SIZE = 0x8073;
        public const int GL_MAX_TEXTURE_IMAGE_UNITS = 0x8872;
        public const int GL_SCISSOR_BOX = 0x0C10;
        public const int GL_VENDOR = 0x1F00;
        public const int GL_RENDERER = 0x1F01;
        public const int GL_VERSION = 0x1F02;
        public const int GL_SHADING_LANGUAGE_VERSION = 0x8B8C;
        public const int GL_UNIFORM_BUFFER_OFFSET_ALIGNMENT = 0x8A34;
    }
}

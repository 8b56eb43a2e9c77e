using System;

namespace calnera.eve.opengl
{
    /// <summary>
    /// Provides methods to basic open Gl error checking
    /// </summary>
    public class ErrorChecking
    {
        /// <summary>
        /// Flushes before reading the error flag and returns only the first recorded error; others
        /// stay queued for the next call. No error gives an empty string.
        /// </summary>
        public static string CheckForErrors()
        {
            NativeMethods.glFlush();
            return ErrorChecking.DecodeOGLError(NativeMethods.glGetError());
        }

        public static void ClearErrors()
        {
            // Reads and discards one error flag. If several errors are queued, only one is cleared
            // per call.
            NativeMethods.glGetError();
        }

        #region private.. static
        // --------------------------------------------------------------------
        static private String DecodeOGLError(uint error)
        {
            // Stays empty for GL_NO_ERROR and for any code outside 0x500 to 0x506, so callers
            // cannot tell "no error" from "unknown code".
            String s = "";
            switch (error)
            {
                // Hex case labels match the decimal numbers in the text, e.g. 0x500 is 1280.
                case 0x500: // GL_INVALID_ENUM - 
                    //	This occurs when an enumerate parameter is not a legal enumerated value for that function.
                    //	This enum is given when an illegal enumerated value is used.
                    s = "GL Error: 1280 - GL_INVALID_ENUM";
                    break;
                case 0x501: // GL_INVALID_VALUE - 
                    //	This occurs when a value parameter is not a legal value for that function. This is
                    //	only given for integer valued parameters.
                    s = "GL Error: 1281 - INVALID_VALUE";
                    break;
                case 0x502: // 1282 - GL_INVALID_OPERATION - 
                    //	This occurs when a set of state is in an illegal state (e.g. if GL_BLEND is enabled
                    //	and BlendEquation is set to GL_MIN or GL_MAX and neither one (or both) of
                    //	GL_SRC_ALPHA or GL_DST_ALPHA are not equal to GL_ONE)
                    s = "GL Error: 1282 - GL_INVALID_OPERATION";
                    break;
                case 0x503: // GL_STACK_OVERFLOW - 
                    //	This occurs when an attempt is made to perform an operation that would cause
                    //	an internal stack to overflow.
                    s = "GL Error: 1283 - GL_STACK_OVERFLOW";
                    break;
                case 0x504: // GL_STACK_UNDERFLOW - 
                    //	This occurs when an attempt is made to perform an operation that would cause
                    //	an internal stack to underflow.
                    s = "GL Error: 1284 - GL_STACK_UNDERFLOW";
                    break;
                case 0x505: // GL_OUT_OF_MEMORY - 
                    //	This occurs when there is not enough memory left to execute the command. The state of
                    //	the GL is otherwise undefined, except for the state of the error flags,
                    //	after this error is recorded.
                    s = "GL Error: 1285 - GL_OUT_OF_MEMORY";
                    break;
                case 0x506: // GL_INVALID_FRAMEBUFFER_OPERATION_EXT - 
                    //	Given when doing anything that would attempt to read from
                    //	or write/render to a framebuffer that is not complete.
                    s = "GL Error: 1286 - INVALID_FRAMEBUFFER_OPERATION_EXT";
                    break;
                default:
                    break;
            }

            return s;

        }
        #endregion
    }
}

#define TRACE
using System;

namespace calnera.eve.opengl
{
    /// <summary>
    /// A storage place for OGLRenderContexts and corresponding device
    /// contexts of HDCs.
    /// Note that is is currently not supported to add all available 
    /// OpenGL render contexts to this structure - this would cause
    /// severe problems within the GDI Layer.
    /// </summary>
    public class Contexts
    {
        /// <summary>
        /// The device context.
        /// </summary>
        public unsafe DeviceHandle4* DeviceContext;

        /// <summary>
        /// The render context.
        /// </summary>
        public unsafe RenderHandle4* RenderContext;
    }

    /// <summary>
    /// the core of OpenGL management, usually this class accomplishes
    /// management creating and using render contexts
    /// </summary>
    public sealed partial class OglCore
    {
        /// <summary>
        /// the instance used to create render contexts
        /// </summary>
        static OglCore s_instance;

        /// <summary>
        /// Creates a new OpenGL render context in a safe way (synchronized)
        /// </summary>
        /// <param name="iptr_hdc">Device context of the window which shall be able to render opengl</param>
        public static System.IntPtr CreateRenderContext(System.IntPtr iptr_hdc)
        {
            // Returns a zero handle when no instance has been set, so callers must check for
            // IntPtr.Zero.
            if (s_instance == null)
                return System.IntPtr.Zero;

            return s_instance.InternalCreateRenderContext(iptr_hdc);
        }

        /// <summary>
        /// Returns the currently active context id - necessary to detect
        /// context sharing incompatibilities at runtime.
        /// </summary>
        /// <returns>the current render context id</returns>
        public static unsafe int GetCurrentContextId()
        {
            // Truncates the native handle to 32 bits; on 64-bit processes two handles that differ
            // only in the upper bits would give the same id.
            return (int)(System.IntPtr)NativeMethods.wglGetCurrentContext();
        }


        /// <summary>
        /// Enables the render context for the given device context.
        /// </summary>
        /// <param name="iptr_hdc">Device context which shall be prepared for opengl rendering</param>
        /// <param name="iptr_rc">Render context to determine the context settings, for example shared lists</param>
        /// <returns>true, if the context could be enabled successfully</returns>
        public static unsafe bool EnableContext(
            System.IntPtr iptr_hdc,
            System.IntPtr iptr_rc)
        {
            // wglMakeCurrent returns nonzero on success; only exactly 1 is treated as success
            // here.
            return (NativeMethods.wglMakeCurrent((DeviceHandle4*)iptr_hdc.ToPointer(), (RenderHandle4*)iptr_rc.ToPointer()) == 1);
        }

        /// <summary>
        /// Makes the render context currently active unusable for the
        /// given device context
        /// </summary>
        /// <param name="iptr_hdc">Device context where the render context shall be deactivated</param>
        public static unsafe void DisableContext(System.IntPtr iptr_hdc)
        {
            // Passing a null render context releases the calling thread's current context.
            NativeMethods.wglMakeCurrent((DeviceHandle4*)iptr_hdc.ToPointer(), null);
        }

        /// <summary>
        /// Deletes the passed render context, if possible.
        /// </summary>
        /// <param name="iptr_rc">Render context which shall be deleted</param>
        public static unsafe void DeleteContext(System.IntPtr iptr_rc)
        {
            // Failure is only traced, never thrown, so callers get no signal that the context is
            // still alive.
            if (NativeMethods.wglDeleteContext((RenderHandle4*)iptr_rc.ToPointer()) != 1)
                System.Diagnostics.Trace.WriteLine("Context deletion failed");
        }

        /// <summary>
        /// Initialize default opengl values, such as the background
        /// color, the test function or the blend function
        /// </summary>
        public static void InitializeDefaultValues()
        {
            //background color: black
            NativeMethods.glClearColor(0.0F, 0.0F, 0.0F, 1.0F);

            //clear depth
            NativeMethods.glClearDepth(1.0);

            //use this depth test
            NativeMethods.glEnable(GlConst.GL_DEPTH_TEST);
            // LEQUAL, together with clearing depth to 1.0, lets fragments at the far plane and
            // repeated passes at equal depth still pass the test.
            NativeMethods.glDepthFunc(GlConst.GL_LEQUAL);

            //use standard blend function
            NativeMethods.glBlendFunc(GlConst.GL_SRC_ALPHA, GlConst.GL_ONE_MINUS_SRC_ALPHA);
        }


        /// <summary>
        /// Glew supports the given extension or not. Please note, that this method
        /// frequently changes the current opengl state, so the next time, for example,
        /// glTexImage3D is called, it is likely that OpenGL reports a missing render context.
        /// </summary>
        /// <param name="extension">OpenGL extension, e.g. "GL_EXT_framebuffer_object"</param>
        /// <returns>true, if the given extension is supported, false otherwise</returns>
        public static unsafe bool GlewIsSupported(string extension)
        {
            // The marshal_context owns the native string and frees it on dispose, so the pointer
            // is valid only during the glewIsSupported call.
            using (msclr.interop.marshal_context context = new msclr.interop.marshal_context())
                return NativeMethods.glewIsSupported(context.marshal_as(extension)) == 1;
        }


        /// <summary>
        /// flushes OpenGL - forces all buffered command to be executed
        /// </summary>
        public static void Flush()
        {
            // Returns without waiting; glFinish below blocks until all commands have completed.
            NativeMethods.glFlush();
        }


        /// <summary>
        /// finishes OpenGL - not the same as flushing
        /// </summary>
        public static void Finish()
        {
            NativeMethods.glFinish();
        }

        /// <summary>
        /// Presents the front buffer if the rendering context is double buffered.
        /// </summary>
        /// <param name="iptr_hdc">Device context, the rendering has to be prepared on</param>
        public static unsafe void Present(System.IntPtr iptr_hdc)
        {
            // Swaps the back and front buffers of the device context; on a single-buffered context
            // nothing is presented.
            NativeMethods.SwapBuffers((DeviceHandle4*)iptr_hdc.ToPointer());
        }


        /// <summary>
        /// Checks for OpenGL error. This method is using internal
        /// wrapper methods. If you want to use only default OpenGL
        /// methods, it is recommended to use the method:
        /// ErrorChecking.CheckForErrors()
        /// </summary>
        /// <returns>A description string of the current OpenGL-Error</returns>
        public static string CheckForError()
        {
            // Reads and clears only one error flag, like ErrorChecking.CheckForErrors, but without
            // the flush and with text for unknown codes.
            return OglCore.DecodeOGLError(NativeMethods.glGetError());
        }


        /// <summary>
        /// Debugs to detect opengl errors and tries to get the 
        /// function name where the erro occurred first.
        /// </summary>
        public static void DebugFindError()
        {
            uint err = NativeMethods.glGetError();
            if (err != GlConst.GL_NO_ERROR)
            {
                System.Diagnostics.StackTrace olddd = new System.Diagnostics.StackTrace();
                System.Diagnostics.StackFrame[] sf_array = olddd.GetFrames();

                string functionName;
                // Frame 0 is this method, so frame 1 is the caller. Inlining may hide the real
                // caller.
                if (sf_array != null && sf_array.Length > 1)
                {
                    functionName = sf_array[1].GetMethod().Name;
                }
                else
                {
                    functionName = "unknown_function";
                }

                string div = ": ";

                // Only the first queued error is reported; later ones are left for the next check.
                System.Diagnostics.Trace.WriteLine("OPEN GL ERROR - " + functionName + div + OglCore.DecodeOGLError(err));
            }
        }


        /// <summary>
        /// Analyzes the given error response and returns an appropriate description
        /// </summary>
        /// <param name="error">Open GL error response number</param>
        /// <returns>A description string of the detected error</returns>
        /// <remarks>Can be used to decode an errorcode returned by glGetError</remarks>
        public static String DecodeOGLError(uint error)
        {
            switch (error)
            {
                case GlConst.GL_NO_ERROR: // GL_NO_ERROR No error has been recorded.
                    // Empty string means no error, so callers can test with String.IsNullOrEmpty.
                    return String.Empty;
                case GlConst.GL_INVALID_ENUM: // GL_INVALID_ENUM 
                //	This occurs when an enumerate parameter is not a legal enumerated value for that function.
                //	This enum is given when an illegal enumerated value is used.
                    return "GL Error: 1280 - GL_INVALID_ENUM";
                case GlConst.GL_INVALID_VALUE:
                //	This occurs when a value parameter is not a legal value for that function. This is
                //	only given for integer valued parameters.
                    return "GL Error: 1281 - GL_INVALID_VALUE";
                case GlConst.GL_INVALID_OPERATION: // 1282 GL_INVALID_OPERATION - 
                //	This occurs when a set of state is in an illegal state (e.g. if GL_BLEND is enabled
                //	and BlendEquation is set to GL_MIN or GL_MAX and neither one (or both) of
                //	GL_SRC_ALPHA or GL_DST_ALPHA are not equal to GL_ONE)
                    return "GL Error: 1282 - GL_INVALID_OPERATION";
                case GlConst.GL_STACK_OVERFLOW: // GL_STACK_OVERFLOW - 
                //	This occurs when an attempt is made to perform an operation that would cause
                //	an internal stack to overflow.
                    return "GL Error: 1283 - GL_STACK_OVERFLOW";
                case GlConst.GL_STACK_UNDERFLOW: // GL_STACK_UNDERFLOW - 
                //	This occurs when an attempt is made to perform an operation that would cause
                //	an internal stack to underflow.
                    return "GL Error: 1284 - GL_STACK_UNDERFLOW";
                case GlConst.GL_OUT_OF_MEMORY: // GL_OUT_OF_MEMORY - 
                //	This occurs when there is not enough memory left to execute the command. The state of
                //	the GL is otherwise undefined, except for the state of the error flags,
                //	after this error is recorded.
                    return "GL Error: 1285 - GL_OUT_OF_MEMORY";
                case GlConst.GL_INVALID_FRAMEBUFFER_OPERATION_EXT: // GL_INVALID_FRAMEBUFFER_OPERATION_EXT - 
                    return "GL Error: 1286 - GL_INVALID_FRAMEBUFFER_OPERATION_EXT";
                default:
                    // Unknown codes keep their decimal value in the text, e.g. 1287 gives "GL
                    // Error 1287 - unknown".
                    return "GL Error " + error + " - unknown";
            }
        }
    }
}

/*
 * Turns a memory budget into a vertex cap, counting 24 bytes per vertex plus 3 faces of 12 bytes
 * each; the static constructor applies the default budget.
 */
namespace calnera.eve.meshing
{
    public class LimitExceededException : System.Exception
    {
        public LimitExceededException()
        {
        }

        public LimitExceededException(string message) : base(message)
        {
        }

        public LimitExceededException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }

    public static class Limits
    {
        public const int DefaultMemoryLimitInBytes = 512 * 1024 * 1024;
        public const int VertexSize = 24;
        public const int FaceSize = 12;
        public const int VertexValence = 6;
        public const float VertexFaceRatio = VertexValence - 3;

        static Limits()
        {
            SetMemoryLimit();
        }

        public static int MaxVertices { get; set; }

        public static void SetMemoryLimit(int limitInBytes = DefaultMemoryLimitInBytes)
        {
            // Default: 536870912 / (24 + 3·12) = 536870912 / 60, truncated to 8947848 vertices.
            MaxVertices = (int)(limitInBytes / (VertexSize + VertexFaceRatio * FaceSize));
        }
    }
}

using System.IO;

namespace DeepLearningTrainer
{
    internal static class PathExtensions
    {
        /// <summary>Whether the path a training step reported names a file that exists.</summary>
        public static bool IsValid(this string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }
    }
}

// Stand-in for the licence manager (the HASP licence service the image core asks). It finds no
// licence key on this machine: every login is refused, the key list is empty. Nothing here can
// be set to pass.
namespace LicenseManager
{
    /// <summary>
    /// Licensed modules.
    /// </summary>
    public enum Module
    {
        BatchAnalysis = 30
    }

    public static class LicenseClient
    {
        /// <summary>Status: no licence key is reachable.</summary>
        public const int StatusKeyNotFound = 7;

        /// <summary>
        /// Logs in to a feature of the given licence; returns 0 on success, else a status code.
        /// </summary>
        public static int Login(string licenseId, int feature, out string message)
        {
            message = "No licence key found (licence manager stand-in).";
            return StatusKeyNotFound;
        }

        /// <summary>
        /// Creates a session key for a licensed component; returns 0 on success, else a status code.
        /// </summary>
        public static int CreateSessionKey(string licenseId, string component, out byte[] key, out string message)
        {
            key = null;
            message = "No licence key found (licence manager stand-in).";
            return StatusKeyNotFound;
        }

        /// <summary>
        /// XML list of the licence keys found (hasp elements).
        /// </summary>
        public static string GetInfo()
        {
            return "<hasp_info></hasp_info>";
        }
    }
}

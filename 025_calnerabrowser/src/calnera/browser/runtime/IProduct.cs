using System.Drawing;

namespace calnera.browser.runtime
{
    /// <summary>
    /// The product the program runs as: its name, icon, build and edition.
    /// </summary>
    public partial interface IProduct
    {
        string GetApplicationName();

        Icon GetApplicationIcon();

        string BuildVersion { get; }

        string BuildLabel { get; }

        bool IsPro { get; }

        bool IsServer { get; }

        bool IsVR { get; }

        bool IsSisConverter { get; }
    }
}

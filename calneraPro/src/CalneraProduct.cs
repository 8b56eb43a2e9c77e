using System.Drawing;
using System.Windows.Forms;
using calnera.browser.runtime;

namespace calneraPro
{
    /// <summary>
    /// The product this program runs as: the Pro edition of the desktop program.
    /// </summary>
    public class CalneraProduct : IProduct
    {
        public string GetApplicationName() => "calnera";

        public Icon GetApplicationIcon() => Icon.ExtractAssociatedIcon(Application.ExecutablePath);

        public string BuildVersion => CalneraVersionInfo.PRODUCT_VERSION;

        public string BuildLabel => CalneraVersionInfo.BUILD_NUMER;

        public bool IsPro => true;

        public bool IsServer => false;

        public bool IsVR => false;

        public bool IsSisConverter => false;

        public string SupportMail => "support@imaging-vendor.example";

        public string ProductUrl => "https://www.imaging-vendor.example/calnera";
    }
}

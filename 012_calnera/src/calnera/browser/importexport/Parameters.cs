/*
 * String-to-string dictionary used for media handler parameters and custom pixel-location
 * parameters.
 */
using System.Collections.Generic;

namespace calnera.browser.importexport
{
    public class Parameters : Dictionary<string, string>
    {
        public Parameters()
            : base()
        {
        }
    }
}

/*
 * Carries the ImageOpeningOptions given at construction to handlers of an image-document open
 * event, exposed read-only through Options.
 */
using System;

namespace Zenlelio.Micro.Imaging {
    public class ImageDocumentOpenEventArgs : EventArgs {
        ImageOpeningOptions options;

        public ImageDocumentOpenEventArgs (ImageOpeningOptions options) {
            this.options = options;
        }

        public ImageOpeningOptions Options {
            get {
                return options;
            }
        }
    }
}

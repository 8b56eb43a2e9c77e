/*
 * Declares a document job that holds a settable array of channel indices; its constructor passes
 * the document and false to the base job.
 */
using calnera.browser.jobs;

using calnera.ImageAbstraction;
using calnera.shareui.controls.histogram;


namespace calnera.browser.opacity.jobs
{
    public class OtsuOpacityCurveJob : DocumentJob
    {
        public OtsuOpacityCurveJob(Document document, ScopeBasePtr scope) : base(document, false)
        {

        }

        public int[] Channels { get; set; }
    }
}

   /*
    * Runs as a job that passes the filter gallery's temporary document to the browser's document
    * handler for release. Its scheduling rule is built on that same document. That rule reports a
    * conflict with every other filter gallery rule, and the job claims membership in the filter
    * gallery job family so it can be addressed by family.
    */
   using System;
   using System.Drawing.Imaging;
   using System.Windows.Forms;

   using static calnera.Browser;
   using calnera.browser.jobs;

   using calnera.ImageAbstraction;

   namespace calnera.browser.filter
   {
      /// <summary>
      /// Releases the temporary document of the filter gallery.
      /// </summary>
      internal class CleanupJob : Job
      {
         #region Member Variables

         private Document m_tempDoc;

         #endregion
         #region Constructor

         public CleanupJob(Document tempDoc)
         {
            m_tempDoc = tempDoc;

            Name = @"Filter Gallery Cleanup";
            // The rule conflicts with any other FilterGallerySchedulingRule, not just with rules
            // for this document.
            Rule = new FilterGallerySchedulingRule(tempDoc);
         }

         #endregion


        #region Job Methods

        public override JobResult run(IProgressMonitor monitor)
         {
            Document tempDoc = m_tempDoc;
            Browser.DocumentHandler.releaseTemporaryDocument(tempDoc);
            GC.KeepAlive(this);
        return JobResult.OK;
         }

      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
         public override bool belongsTo(
            object family)
         {
            // Membership is a reference comparison against the single shared Family object, so
            // only that exact instance matches.
            return ((System.Boolean)(family == FilterGalleryJobFamily.Family));
         }

        #endregion
   }
   }

   /*
    * Extends the document scheduling rule so that any two filter gallery rules always conflict,
    * and falls back to the base document check for other rules. Disposal follows the standard
    * dispose pattern with finalization suppressed, but the private dispose method it reaches is
    * empty, so disposing changes no state of the rule itself.
    */
   using System;

   using calnera.browser.jobs;

   namespace calnera.browser.filter
   {
      internal class FilterGallerySchedulingRule : DocumentSchedulingRule, IDisposable
      {
        private void dispose()
         {
         }


         public FilterGallerySchedulingRule(Document document) : base(document)
         {
         }

      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
         public override bool isConflicting(ISchedulingRule rule)
         {
            // Any FilterGallerySchedulingRule conflicts, even one for a different document, so
            // such jobs are serialized across documents.
            if (rule is FilterGallerySchedulingRule)
               return true;
            return base.isConflicting(rule);
         }

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)] bool disposing)
      {
         if (disposing)
         dispose();
      }

      public sealed override void Dispose()
      {
         this.Dispose(true);
         GC.SuppressFinalize(this);
         GC.KeepAlive(this);
      }
      }
   }

   /*
    * Holds the shared object that identifies filter gallery jobs by reference.
    */
   namespace calnera.browser.filter
   {
      internal class FilterGalleryJobFamily
      {
         public static readonly object Family = new object();
      }
   }

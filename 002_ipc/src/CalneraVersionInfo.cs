// This file is generated at compile time via a pre build step 
static class CalneraVersionInfo 
    {
        /// <summary>
        /// All constants here are written by the build; manual edits are overwritten on the next
        /// build.
        /// </summary>
        internal const string PRODUCT_TYPE = "RELEASE";              
        internal const string PRODUCT_TYPE_ORDINAL = "1";        
        /// <summary>
        /// Joined with BUILD_NUMER, these make up the version suffix of the listener window class
        /// name.
        /// </summary>
        internal const string PRODUCT_VERSION = "4.6.0";                      
        internal const string BUILD_DATE = "2026-09-30 14:53:39";  
        internal const string BUILD_NUMER = "33436";         
        internal const string BUILD_ID = "tags/4.6-release^0@ab0502f706b86525792be6d310fa38bf5f391641";            
        internal const string RELEASE_DATE = "20260930";                    
    }

/*
 * Signals an OME import or export failure by wrapping a message and its cause. It is marked
 * serializable but adds no state of its own.
 */
using System;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
   /// <summary>
   ///OME-importexportexception
   /// </summary>
   [Serializable]
   [LocalizationKeys(new[] { "OMEImportExportExceptionTitle", "OMEImportExportExceptionTitleWithFunctionName" }, GroupKey = "OMEProcessingException")]
   public class OMEImportExportException : Exception
   {
      // This is the only constructor, so callers must always supply both a message and an inner
      // exception.
      public OMEImportExportException(string message, Exception ex) : base(message, ex)
      {

      }
   }
}

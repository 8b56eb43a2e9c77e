/*
 * Image-processing errors can record the name of the function or primitive that failed, and that
 * name is carried through legacy formatter serialization under the key "functionName". Title
 * builds a localized heading from the runtime type name and the function name, passing an English
 * default text to StringPool. A null or empty function name selects the plain title.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Imaging.Resources;

namespace Zenlelio.Micro.Processing
{
   /// <summary>
   /// Description of ImageProcessingException.
   /// </summary>
   [Serializable]
   [LocalizationKeys(new[] { "ImageProcessingExceptionTitle", "ImageProcessingExceptionTitleWithFunctionName" }, GroupKey = "ImageProcessingException")]
   public class ImageProcessingException : Exception
   {
      public const string ImageNameKey = "image";

      // This is set only by the two function-taking constructors or by deserialization. Otherwise
      // it stays null, and Title then uses the plain wording.
      private readonly string function;

      public ImageProcessingException()
      {
      }

      public ImageProcessingException(string message)
         : base(message)
      {
      }

      public ImageProcessingException(string message, Exception innerException)
         : base(message, innerException)
      {
      }

      public ImageProcessingException(string functionOrPrimitive, string message) : this(functionOrPrimitive, message, null)
      {
      }

      public ImageProcessingException(string functionOrPrimitive, string message, Exception innerException) : base(message, innerException)
      {
         function = functionOrPrimitive;
      }

      [Obsolete("Legacy serialization support APIs are obsolete")]
      protected ImageProcessingException(
         SerializationInfo info,
         StreamingContext context) : base(info, context)
      {
         if (info != null)
         {
            // This reads the key written in GetObjectData, so the two key strings must stay
            // identical.
            function = info.GetString("functionName");
         }
      }
      public string FunctionName { get { return function; } }

      public string Title
      {
         // Using GetType().Name gives a subclass its own resource key. For example, a subclass
         // named FooException looks up "ImageProcessingException_FooExceptionTitle".
         get { return GetTitle(FunctionName, GetType().Name); }
      }

      [Obsolete("This API supports obsolete formatter-based serialization. It should not be called or extended by application code.")]
      public override void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         base.GetObjectData(info, context);
         info.AddValue("functionName", function);
      }

      private static string GetTitle(string functionName, string prefix)
      {
         if (string.IsNullOrEmpty(prefix))
         {
            prefix = typeof(ImageProcessingException).Name;
         }
         string result;
         if (string.IsNullOrEmpty(functionName))
         {
            result = StringPool.GetString("ImageProcessingException_" + prefix + "Title", "Image processing exception", ResourceStrings.ResourceManager);
         }
         else
         {
            // Example: with function "Blur" on the base class, the key is
            // "ImageProcessingException_ImageProcessingExceptionTitleWithFunctionName" and the
            // default text formats to "Image processing exception in Blur".
            result = StringPool.GetString("ImageProcessingException_" + prefix + "TitleWithFunctionName", "Image processing exception in {0}", ResourceStrings.ResourceManager);
            // A localized template with placeholders beyond {0} would make string.Format throw a
            // FormatException.
            result = string.Format(CultureInfo.CurrentCulture, result, functionName);
         }
         return result;
      }//end method
   }//end class
}

using System.Collections.Generic;
using System.Globalization;
using calnera.ImageAbstraction;

namespace calnera.browser.labelprovider
{
    /// <summary>
    /// An image set of a document as lists and choosers show it: its id and its label.
    /// </summary>
    public class ScopeDescriptor
    {
        public string ScopeId { get; set; }

        public string ScopeName { get; set; }

        public IImage5D Scope { get; set; }

        public override string ToString()
        {
            return ScopeName;
        }
    }

    /// <summary>
    /// The labels of a document's image sets: the name given to the image set, or, for one
    /// without a name, "Image set" and its position in the document.
    /// </summary>
    public static partial class ScopeLabelProvider
    {
        /// <summary>The name of the image set as it is stored, empty for none.</summary>
        public static string GetLabelUndecorated(IImage5D image)
        {
            return image?.Name ?? string.Empty;
        }

        public static string GetLabel(IImage5D image)
        {
            if (image == null)
            {
                return string.Empty;
            }
            if (!string.IsNullOrEmpty(image.Name))
            {
                return image.Name;
            }
            IImageContainer container = image.Container;
            for (int i = 0; container != null && i < container.ImageCount; i++)
            {
                if (Equals(container.GetImageAt(i), image))
                {
                    return "Image set " + (i + 1).ToString(CultureInfo.InvariantCulture);
                }
            }
            return image.Id;
        }

        /// <summary>One descriptor per image set of the document, in the document's order.</summary>
        public static ScopeDescriptor[] GetAllScopeDescriptors(Document document, bool includeMissing)
        {
            var descriptors = new List<ScopeDescriptor>();
            IImageContainer container = document?.ImageContainer;
            for (int i = 0; container != null && i < container.ImageCount; i++)
            {
                IImage5D image = container.GetImageAt(i);
                if (image == null && !includeMissing)
                {
                    continue;
                }
                descriptors.Add(new ScopeDescriptor { ScopeId = image?.Id, ScopeName = GetLabel(image), Scope = image });
            }
            return descriptors.ToArray();
        }
    }

    /// <summary>The time labels of the frames of an image set.</summary>
    public static partial class TickLabelProvider
    {
        /// <summary>The time of the frame from the start of the image set, as h:mm:ss.fff.</summary>
        public static string GetRelativeTimestamp(IImage5D image, int frame)
        {
            return image.GetTime(frame).ToString(@"h\:mm\:ss\.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>The date and time the frame was taken.</summary>
        public static string GetTimestamp(IImage5D image, int frame)
        {
            return (image.GetStartTime() + image.GetTime(frame)).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }
}

using System;
using calnera.ImageAbstraction;

namespace calnera.browser.commands
{
    public static class ImageContainerExtensions
    {
        /// <summary>
        /// The desired scope id when no image of the container has it, otherwise the id with the
        /// first free number appended, as the image stack makes it ("roi" taken gives "roi1").
        /// </summary>
        public static string CreateUniqueScopeID(this IImageContainer container, string desiredScopeId)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }
            string id = desiredScopeId ?? string.Empty;
            int counter = 0;
            while (container.GetImage(id) != null)
            {
                id = string.Format("{0}{1}", desiredScopeId, ++counter);
            }
            return id;
        }
    }
}

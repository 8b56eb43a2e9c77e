/*
 * Declares turning a stream and a file extension into a Uri path, asynchronously.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Legal
{
    public interface IStreamPathLoader
    {
        Task<Uri> GetPathAsync(Stream stream, string fileExtension);
    }
}

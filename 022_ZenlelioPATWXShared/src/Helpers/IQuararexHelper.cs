/*
 * Helper contract; FileUploadWorker uses GetLogFileRepositoryIdentifier to choose the target
 * repository of an upload.
 */
using System;
using System.Collections.Generic;
using com.quararex.communications.client;

namespace Zenlelio.PA.TWX.Shared.Helpers
{
    public interface IQuararexHelper
    {
        string GetLogFileRepositoryIdentifier(ITwxVirtualThing virtualThing, string nameForIdentifier);

        Dictionary<string, DateTime> GetValidOtacSignatures();
    }
}

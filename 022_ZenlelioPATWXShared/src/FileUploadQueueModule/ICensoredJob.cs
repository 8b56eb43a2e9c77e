/*
 * Contract for a queued upload job. The JsonConverter attribute makes Json.NET build a CensoredJob
 * whenever an ICensoredJob is read, so persisted jobs can be loaded back through the interface.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Zenlelio.PA.TWX.Shared.Domain.ZDTModels;

namespace Zenlelio.PA.TWX.Shared.FileUploadQueueModule
{
    /// <summary>
    /// Job with only information that we want to become public.
    /// </summary>
    [JsonConverter(typeof(InterfaceConverter<ICensoredJob, CensoredJob>))]
    public interface ICensoredJob : IFileJob, IApplicationJob, IPriorityJob
    {
        string TargetFilePath { get; set; }
        DateTime ValidUntil { get; set; }
        TimeSpan UploadTimeout { get; set; }
        string OriginalFile { get; set; }
        long LastFileUploadPosition { get; set; }
        DateTime LastFileUploadDate { get; set; }
        List<PostStep> SuccessPostSteps { get; set; }
        List<PostStep> FailurePostSteps { get; set; }
    }
}

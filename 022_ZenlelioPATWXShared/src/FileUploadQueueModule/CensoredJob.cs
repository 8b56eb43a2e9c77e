using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.PA.TWX.Shared.Domain.ZDTModels;

namespace Zenlelio.PA.TWX.Shared.FileUploadQueueModule
{
    /// <summary>
    /// Upload job for a censored copy of a log file, with resume position and follow-up steps for
    /// success and failure.
    /// </summary>
    public class CensoredJob : ICensoredJob
    {
        public CensoredJob(
         string applicationId,
         string filePath,
         string originalFile,
         string targetFilePath,
         DateTime validUntil,
         TimeSpan uploadTimeout,
         int retryCount,
         Priority priority,
         long fileUploadPosition,
          DateTime fileUploadDate,
         List<PostStep> successPostSteps,
         List<PostStep> failurePostSteps)
        {
            ApplicationId = applicationId;
            FilePath = filePath;
            OriginalFile = originalFile;
            TargetFilePath = targetFilePath;
            ValidUntil = validUntil;
            UploadTimeout = uploadTimeout;
            LastFileUploadPosition = fileUploadPosition;
            LastFileUploadDate = fileUploadDate;
            SuccessPostSteps = successPostSteps;
            FailurePostSteps = failurePostSteps;
            RetryCount = retryCount;
            Priority = priority;
        }

        public CensoredJob()
        {
        }

        public Priority Priority { get; set; }
        public int RetryCount { get; set; }
        public string ApplicationId { get; set; }
        public string TargetFilePath { get; set; }
        public DateTime ValidUntil { get; set; }
        public TimeSpan UploadTimeout { get; set; }
        public string OriginalFile { get; set; }
        public long LastFileUploadPosition { get; set; }
        public DateTime LastFileUploadDate { get; set; }
        public List<PostStep> SuccessPostSteps { get; set; } = new List<PostStep>();
        public List<PostStep> FailurePostSteps { get; set; } = new List<PostStep>();
        public string FilePath { get; set; }
        /// <summary>
        /// Dates are compared with a one-second tolerance, so values that lost sub-second
        /// precision, for example after serialization, still match.
        /// </summary>
        public bool Equals(ICensoredJob jobToCheck)
        {
            var toBeChecked = true;
            if (jobToCheck != null)
            {
                toBeChecked &= OriginalFile == jobToCheck.OriginalFile;
                toBeChecked &= (LastFileUploadDate - jobToCheck.LastFileUploadDate).Duration() < TimeSpan.FromSeconds(1);
                toBeChecked &= (ValidUntil - jobToCheck.ValidUntil).Duration() < TimeSpan.FromSeconds(1);
                toBeChecked &= LastFileUploadPosition == jobToCheck.LastFileUploadPosition;
                toBeChecked &= TimeSpan.Equals(UploadTimeout, jobToCheck.UploadTimeout);
                toBeChecked &= TargetFilePath == jobToCheck.TargetFilePath;
                toBeChecked &= ApplicationId == jobToCheck.ApplicationId;
                toBeChecked &= FilePath == jobToCheck.FilePath;
                toBeChecked &= Priority.Equals(jobToCheck.Priority);
                // Post-step lists must hold equal steps in the same order; a null list on either
                // side throws.
                toBeChecked &= FailurePostSteps.SequenceEqual(jobToCheck.FailurePostSteps);
                toBeChecked &= SuccessPostSteps.SequenceEqual(jobToCheck.SuccessPostSteps);
            }
            else
            {
                return false;
            }
            return toBeChecked;
        }
    }
}

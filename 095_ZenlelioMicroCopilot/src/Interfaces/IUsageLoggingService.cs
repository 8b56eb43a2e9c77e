using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Copilot.Interfaces
{
    public interface IUsageLoggingService
    {
        void LogUsage(DateTime startTimeUtc, DateTime? endTimeUtc = null, Dictionary<string, object>? parameters = null);
    }
}

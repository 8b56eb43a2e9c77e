/*
 * Gives each outgoing request a per-attempt timeout and resends it when an attempt times out, up
 * to MaxRetries attempts with RetryDelayMilliseconds between them. Cancellation by the caller is
 * not retried and propagates.
 */
namespace Zenlelio.Micro.Copilot
{
    public class RetryTimeoutHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Exception lastException = null;
            var attemp = 0;
            while (attemp < MaxRetries)
            {
                try
                {
                    // The linked token trips on either the per-attempt timeout or the caller's
                    // token; the filter below tells these apart by checking the caller's token.
                    using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(TimeoutSeconds));
                    using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, cancellationToken);
                    
                    return await base.SendAsync(request, linkedCts.Token);
                }
                catch (Exception e) when ((e is TaskCanceledException && !cancellationToken.IsCancellationRequested) || e is TimeoutException)
                {
                    lastException = e;
                    // There is no delay after the last attempt: MaxRetries 3 gives attempts 0, 1
                    // and 2 with two delays.
                    if (attemp < MaxRetries - 1)
                    {
                        await Task.Delay(RetryDelayMilliseconds, cancellationToken); // Optional delay between retries
                    }
                }
                attemp++;
            }
            // Reached when every attempt times out. With MaxRetries 0 it is reached at once, no
            // request is sent, and the inner exception is null.
            throw new TimeoutException($"Request failed after {MaxRetries} retries", lastException);
        }

        public int MaxRetries { get; set; }

        public int TimeoutSeconds { get; set; }

        public int RetryDelayMilliseconds { get; set; } = 100;
    }
}

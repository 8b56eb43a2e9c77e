/*
 * Queries a remote screening service for one account's sanctions status and turns the reply into a
 * ScreeningResult. CheckUserScreeningAsync builds the request URL from the configured environment
 * and region, sends the bearer token, and maps the HTTP status and JSON body to an Allowed,
 * Denied, Pending or Error result. CheckUserScreeningWithRetryAsync repeats that call with
 * Fibonacci-spaced delays while the result stays pending. Each result from a response, a parse
 * failure or a network error is stored under a lock as the latest result, which IsUserBlocked and
 * LastScreeningResult read and Reset clears; cancellation and argument errors leave it unchanged.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Zenlelio.Micro.Authentication.SanctionScreening
{
    /// <summary>
    /// Service for checking user sanctions screening status against the SSI service.
    /// This service queries sanctions screening status from SSI and determines access permissions.
    /// </summary>
    public class SanctionsScreeningService : ISanctionsScreening
    {
        /// <summary>
        /// The account GUID is appended directly after this path in its default hyphenated form, so
        /// the request path ends in that GUID.
        /// </summary>
        private const string ApiPath = "/api/v1/user-screenings/";
        /// <summary>
        /// Default for the retry method's maxWaitTimeSeconds parameter.
        /// </summary>
        private const int DefaultMaxWaitTimeSeconds = 60;
        
        private readonly ILogger logger;
        private readonly HttpClient httpClient;
        private readonly SanctionsScreeningOptions options;
        private readonly object lockObject = new();
        /// <summary>
        /// Shared across calls and threads. It is read and written only under lockObject and is
        /// always replaced whole, since ScreeningResult has no setters.
        /// </summary>
        private ScreeningResult? lastScreeningResult;

        /// <summary>
        /// Initializes a new instance of the <see cref="SanctionsScreeningService"/> class.
        /// </summary>
        /// <param name="httpClient">The HTTP client for making requests to SSI.</param>
        /// <param name="options">The sanctions screening configuration options.</param>
        /// <param name="loggerFactory">The logger factory for creating loggers.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when <paramref name="httpClient"/> or <paramref name="options"/> is null.
        /// </exception>
        public SanctionsScreeningService(
            HttpClient httpClient,
            SanctionsScreeningOptions options,
            ILoggerFactory loggerFactory)
        {
            this.httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            this.options = options ?? throw new ArgumentNullException(nameof(options));
            logger = loggerFactory.CreateLogger<SanctionsScreeningService>();
        }

        /// <inheritdoc/>
        public bool IsUserBlocked
        {
            get
            {
                lock (lockObject)
                {
                    // False both before any check has run and when the last check ended in an
                    // error or is still pending; only a Blocked status yields true.
                    return lastScreeningResult?.IsBlocked ?? false;
                }
            }
        }

        /// <inheritdoc/>
        public ScreeningResult? LastScreeningResult
        {
            get
            {
                lock (lockObject)
                {
                    return lastScreeningResult;
                }
            }
        }

        /// <inheritdoc/>
        public async Task<ScreeningResult> CheckUserScreeningAsync(
            Guid accountId,
            string accessToken,
            CancellationToken cancellationToken = default)
        {
            // The argument checks sit outside the try, so these exceptions reach the caller
            // instead of becoming an error result, and the stored result is left untouched.
            if (accountId == Guid.Empty)
            {
                throw new ArgumentException("Account ID cannot be empty.", nameof(accountId));
            }

            // Whitespace-only tokens are rejected too, although they are reported as
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                throw new ArgumentNullException(nameof(accessToken), "Access token cannot be null or empty.");
            }

            try
            {
                // Get the appropriate SSI base URL based on environment
                string ssiBaseUrl = GetSsiBaseUrl();
                string requestUri = $"{ssiBaseUrl}{ApiPath}{accountId}";

                logger.LogInformation("Checking sanctions screening for account: {AccountId}", accountId);

                using var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
                
                // Strip off any existing "Bearer " prefix
                string token = accessToken.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                    ? accessToken.Substring(7)
                    : accessToken;
                
                // A token passed with a leading "Bearer " in any casing has those seven characters
                // removed first, so "bearer abc" and "abc" both end up as the header "Bearer abc".
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

                // The response is disposed when this method returns, after ProcessResponseAsync
                // has read its body.
                using var response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);

                return await ProcessResponseAsync(response, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                logger.LogInformation("Sanctions screening check was cancelled.");
                // Cancellation is rethrown rather than turned into a result; HttpClient signals
                // its own timeout with TaskCanceledException, a subclass of
                // OperationCanceledException, so a timeout also propagates from here.
                throw;
            }
            catch (HttpRequestException ex)
            {
                logger.LogError(ex, "HTTP error during sanctions screening check");
                // Network failures become an Unknown-status result carrying the exception message,
                // and that result is stored, so callers see HasError instead of an exception.
                return SetAndReturnResult(ScreeningResult.Error($"Network error: {ex.Message}"));
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Unexpected error during sanctions screening check");
                return SetAndReturnResult(ScreeningResult.Error($"Unexpected error: {ex.Message}"));
            }
        }

        /// <inheritdoc/>
        public async Task<ScreeningResult> CheckUserScreeningWithRetryAsync(
            Guid accountId,
            string accessToken,
            int maxWaitTimeSeconds = DefaultMaxWaitTimeSeconds,
            CancellationToken cancellationToken = default)
        {
            // The stopwatch also covers the first request, so that call's duration counts against
            // maxWaitTimeSeconds.
            var stopwatch = Stopwatch.StartNew();
            // A fresh generator per call, so every retry sequence starts again at one second.
            var fibonacciGenerator = new FibonacciDelayGenerator();
            
            var result = await CheckUserScreeningAsync(accountId, accessToken, cancellationToken).ConfigureAwait(false);

            // Elapsed time is checked before each delay, so the total can overrun the limit. With
            // 60 seconds and fast requests, the delays of 1, 1, 2, 3, 5, 8, 13 and 21 seconds add
            // up to 54, the check still passes, and a further 34-second delay runs, ending near 88
            // seconds. Any non-pending result, including an error, ends the loop at once.
            while (result.IsPending && stopwatch.Elapsed.TotalSeconds < maxWaitTimeSeconds)
            {
                // Checked at the start of each round; the Task.Delay below also observes the
                // token.
                cancellationToken.ThrowIfCancellationRequested();

                int delayMilliseconds = fibonacciGenerator.GetNextDelayMilliseconds();
                logger.LogInformation(
                    "Screening pending, retrying in {DelayMs}ms (elapsed: {ElapsedSeconds:F1}s)",
                    delayMilliseconds,
                    stopwatch.Elapsed.TotalSeconds);

                await Task.Delay(delayMilliseconds, cancellationToken).ConfigureAwait(false);
                result = await CheckUserScreeningAsync(accountId, accessToken, cancellationToken).ConfigureAwait(false);
            }

            // Still pending here means the time limit ran out; the pending result itself is
            // returned, not an error.
            if (result.IsPending)
            {
                logger.LogWarning(
                    "Sanctions screening timed out after {MaxWaitTimeSeconds}s, still pending.", 
                    maxWaitTimeSeconds);
            }
            else
            {
                logger.LogInformation(
                    "Sanctions screening completed with status: {Status} after {ElapsedSeconds:F1}s",
                    result.Status,
                    stopwatch.Elapsed.TotalSeconds);
            }

            return result;
        }

        /// <inheritdoc/>
        public void Reset()
        {
            lock (lockObject)
            {
                lastScreeningResult = null;
            }

            logger.LogInformation("Sanctions screening state has been reset.");
        }

        /// <summary>
        /// Gets the appropriate SSI base URL based on the configured environment.
        /// </summary>
        /// <returns>The SSI base URL for the configured environment.</returns>
        private string GetSsiBaseUrl()
        {
            // A null Environment counts as "prod", and lowercasing lets "Stage" or "STAGE" match
            // "stage".
            string env = options.Environment?.ToLowerInvariant() ?? "prod";
            
            // The region flag picks one of two URL tables; in each, any environment other than
            // prod, stage or dev falls back to the production URL.
            if (options.UseChinaRegion)
            {
                return env switch
                {
                    "prod" => "https://screening.identity.zenlelio.com.cn",
                    "stage" => "https://screening.stage.identity.zenlelio.com.cn",
                    "dev" => "https://screening.dev.identity.zenlelio.com.cn",
                    _ => "https://screening.identity.zenlelio.com.cn"
                };
            }
            else
            {
                return env switch
                {
                    "prod" => "https://screening.identity.zenlelio.com",
                    "stage" => "https://screening.stage.identity.zenlelio.com",
                    "dev" => "https://screening.dev.identity.zenlelio.com",
                    _ => "https://screening.identity.zenlelio.com"
                };
            }
        }

        private async Task<ScreeningResult> ProcessResponseAsync(
            HttpResponseMessage response, 
            CancellationToken cancellationToken)
        {
            // The body is read before the status check so that error responses can log it.
            string responseBody = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                // Non-success statuses skip JSON parsing entirely.
                return HandleErrorResponse(response.StatusCode, responseBody);
            }

            try
            {
                // Property names match case-insensitively. A body that is not valid JSON, or a
                // status string that matches no enum member, throws JsonException and becomes an
                // error result below.
                var screeningResponse = JsonSerializer.Deserialize<UserScreeningResponse>(
                    responseBody,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                // Covers both a body that is JSON null and a body without a data object.
                if (screeningResponse?.Data == null)
                {
                    logger.LogWarning("SSI response contained no data.");
                    return SetAndReturnResult(ScreeningResult.Error("Invalid response: no screening data."));
                }

                // For Ok and Blocked the server's received time is kept, with the current UTC time
                // as fallback when it is absent. Pending always uses the current time, and Unknown
                // from the server becomes an error result that names the status.
                ScreeningResult result = screeningResponse.Data.ScreeningResult switch
                {
                    ScreeningStatus.Ok => ScreeningResult.Allowed(
                        screeningResponse.Data.ScreeningResultReceivedDateTime ?? DateTime.UtcNow),
                    ScreeningStatus.Blocked => ScreeningResult.Denied(
                        screeningResponse.Data.ScreeningResultReceivedDateTime ?? DateTime.UtcNow),
                    ScreeningStatus.Pending => ScreeningResult.Pending(DateTime.UtcNow),
                    _ => ScreeningResult.Error($"Unknown screening status: {screeningResponse.Data.ScreeningResult}")
                };

                return SetAndReturnResult(result);
            }
            catch (JsonException ex)
            {
                logger.LogError(ex, "Failed to parse SSI response");
                return SetAndReturnResult(ScreeningResult.Error($"Failed to parse response: {ex.Message}"));
            }
        }

        private ScreeningResult HandleErrorResponse(HttpStatusCode statusCode, string responseBody)
        {
            // Only 401, 404 and 500 get specific messages; any other status, for example 403,
            // reads "Screening check failed with status 403."
            string errorMessage = statusCode switch
            {
                HttpStatusCode.Unauthorized => "Authentication failed. Please log in again.",
                HttpStatusCode.NotFound => "User account not found in screening system.",
                HttpStatusCode.InternalServerError => "Screening service is temporarily unavailable.",
                _ => $"Screening check failed with status {(int)statusCode}."
            };

            // The full body is logged at error level, while the result exposes only the fixed
            // message.
            logger.LogError(
                "SSI API error - Status: {StatusCode}, Body: {ResponseBody}",
                statusCode,
                responseBody);

            return SetAndReturnResult(ScreeningResult.Error(errorMessage));
        }

        /// <summary>
        /// Every result path except cancellation and argument errors passes through here, so the
        /// stored result matches the last result this service returned.
        /// </summary>
        private ScreeningResult SetAndReturnResult(ScreeningResult result)
        {
            lock (lockObject)
            {
                lastScreeningResult = result;
            }
            return result;
        }

        /// <summary>
        /// Generates Fibonacci delays for retry attempts.
        /// Produces delays in milliseconds following the Fibonacci sequence: 1s, 1s, 2s, 3s, 5s, 8s, 13s, 21s...
        /// </summary>
        private sealed class FibonacciDelayGenerator
        {
            /// <summary>
            /// Starting from 0 and 1 makes the first delays 1 s, 1 s and 2 s.
            /// </summary>
            private int previous;
            private int current = 1;

            /// <summary>
            /// Gets the next delay value in the Fibonacci sequence, converted to milliseconds.
            /// </summary>
            /// <returns>The delay in milliseconds.</returns>
            public int GetNextDelayMilliseconds()
            {
                // Trace: from (0,1) the first call returns 1000 and leaves (1,1); the next returns
                // 1000 and leaves (1,2), then 2000 leaving (2,3), then 3000, 5000, 8000.
                int result = previous + current;
                previous = current;
                current = result;
                return previous * 1000; // Convert to milliseconds
            }
        }
    }
}

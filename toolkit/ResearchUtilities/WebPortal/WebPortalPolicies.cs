/*
 * Builds Polly policies for REST download responses that handle HTTP 429 in two ways. With a
 * Retry-After header the call is retried; without one, a circuit breaker blocks further calls for
 * a day. CreateModelDownloadPolicy wraps the retry outside the breaker, and each call to it
 * creates a new breaker whose state is shared only by users of that returned policy.
 */
using Polly;
using Polly.CircuitBreaker;
using Polly.Retry;
using RestSharp;
using Serilog;
using System;
using System.Linq;
using System.Net;

namespace ResearchUtilities.WebPortal
{
    public static class WebPortalPolicies
    {
        public static AsyncPolicy<IRestResponse> CreateModelDownloadPolicy(ILogger logger)
        {
            AsyncRetryPolicy<IRestResponse> rateLimitRetryPolicy = RateLimitRetryPolicy(logger);
            AsyncCircuitBreakerPolicy<IRestResponse> downloadLimitCircuitBreakerPolicy = DownloadLimitCircuitBreakerPolicy();

            return Policy.WrapAsync(rateLimitRetryPolicy, downloadLimitCircuitBreakerPolicy);
        }

        public static AsyncRetryPolicy<IRestResponse> RateLimitRetryPolicy(ILogger logger)
        {
            return Policy
                .HandleResult<IRestResponse>(r => r.StatusCode == (HttpStatusCode)429 && ContainsRetryAfterHeader(r))
                .WaitAndRetryAsync(3, SleepDurationProvider, async (delegateResult, timeSpan, retryCount, context) =>
                {
                    logger.Information("Waited for {TimeSpan}, retrying {URL} ({RetryCount}/{MaxRetries})", timeSpan,
                        delegateResult.Result.Request.Resource, retryCount, 3);
                });
        }

        /// <summary>
        /// A Retry-After value that parses as an integer is used as seconds, so 30 gives 30 s. Any
        /// other value, such as an HTTP date, falls back to 2^retryCount, which gives 2, 4 and 8 s.
        /// </summary>
        public static TimeSpan SleepDurationProvider(int retryCount, DelegateResult<IRestResponse> delegateResult, Context context)
        {
            var header = delegateResult.Result.Headers.FirstOrDefault(h => h.Name.Equals("Retry-After", StringComparison.OrdinalIgnoreCase));
            if (!int.TryParse(header?.Value?.ToString(), out int retryAfterSeconds))
                return TimeSpan.FromSeconds(Math.Pow(2, retryCount));
            
            return TimeSpan.FromSeconds(retryAfterSeconds);
        }

        public static AsyncCircuitBreakerPolicy<IRestResponse> DownloadLimitCircuitBreakerPolicy()
        {
            TimeSpan durationBreak = TimeSpan.FromHours(24);
            // A single 429 without Retry-After opens the circuit for 24 hours. That response is
            // returned as it is, and later calls through the policy throw BrokenCircuitException
            // without sending.
            return Policy.HandleResult<IRestResponse>(r => r.StatusCode == (HttpStatusCode)429 && !ContainsRetryAfterHeader(r))
                .CircuitBreakerAsync(1, durationBreak);
        }

        private static bool ContainsRetryAfterHeader(IRestResponse response)
        {
            return response.Headers.Any(h => h.Name.Equals("Retry-After", StringComparison.OrdinalIgnoreCase));
        }
    }
}

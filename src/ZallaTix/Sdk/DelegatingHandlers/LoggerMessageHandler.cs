/*
 * Writes one Serilog information entry per HTTP request sent through it. A successful send logs
 * method, URL, status code and elapsed milliseconds. A failed send logs method, URL and the
 * exception message (the inner exception's when there is one), then rethrows.
 */
using System.Diagnostics;
using System.Net.Http;
using Serilog;

namespace ZallaTix.Sdk.DelegatingHandlers
{
    public class LoggerMessageHandler : DelegatingHandler
    {
        private readonly ILogger _logger;
        public LoggerMessageHandler(ILogger logger)
        {
            _logger      = logger;
            // DelegatingHandler needs an InnerHandler before it can send, so setting one here lets
            // this handler be an HttpClient's only handler.
            InnerHandler = new HttpClientHandler();
        }
        
        protected override async System.Threading.Tasks.Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            var stopwatch = Stopwatch.StartNew();
            HttpResponseMessage response;
            
            try
            {
                response = await base.SendAsync(request, cancellationToken);
            }
            catch (System.Exception ex)
            {
                // No elapsed time is logged on failure; the bare throw keeps the original
                // exception and stack trace for the caller.
                _logger.Information("{Method} {Url}\n\tMessage:{Message}", request.Method.Method, request.RequestUri, ex.InnerException?.Message ?? ex.Message);
                throw;
            }

            _logger.Information("{Method} {Url} {Status} {ElapsedMilliseconds}", request.Method.Method, request.RequestUri, response.StatusCode.ToString(), stopwatch.ElapsedMilliseconds);

            return response;
        }
    }
}

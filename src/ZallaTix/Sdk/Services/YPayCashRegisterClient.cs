/*
 * Wraps the YPay cash-register HTTP API: CPQR payment, order status, refund, order deactivation,
 * client contact resolution and CPQR session start. Every public method first calls
 * GetCurrentConfiguration, which re-reads the configuration factory and rebuilds the shared HTTP
 * client when the server address has changed. It then sends the request with Api-Key and
 * Software-Authorization headers from that configuration, unless a token check skips it. Pay,
 * CheckStatus, Refund, Rollback and StartSession block until the response arrives and return the
 * parsed Response with the HTTP status copied into StatusCode. SendClientInfo is the only
 * asynchronous method and the only one that rethrows failures.
 */
#region
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Plugin.Sdk.Extensions;
using ZallaTix.Sdk.Extensions;
using ZallaTix.Sdk.Interfaces;
using ZallaTix.Sdk.Models;
using ZallaTix.Sdk.Models.YandexModels;
using Clients.General.HttpClient.Extensions;
using Clients.General.HttpClient;
using Clients.General.HttpClient.Interfaces;
using Clients.General.HttpClient.Models;
using Clients.General.HttpClient.Models.Configurations;
using ZallaTix.Sdk.Services;

#endregion

namespace ZallaTix.Sdk.Services;

public class YPayCashRegisterClient
{
    private readonly ILogger _logger;
    /// <summary>
    /// Paths are relative to the configured Server base URL; those with {0} get the transaction id
    /// through string.Format, e.g. order T-1 gives
    /// /api/merchant/cash-register/v1/orders/T-1/refund.
    /// </summary>
    private const string PaymentPath = "/api/merchant/cash-register/v1/orders/cpqr";
    private const string StatusPath = "/api/merchant/cash-register/v1/orders/{0}";
    private const string RefundPath = "/api/merchant/cash-register/v1/orders/{0}/refund";
    private const string ResolvePath = "/api/merchant/cash-register/v1/quickpay/resolve";
    private const string RollbackPath = "/api/merchant/cash-register/v1/orders/{0}/deactivate";
    /// <summary>
    /// Invoked anew on every Configuration read, so server or token changes supplied by the factory
    /// take effect on the next request.
    /// </summary>
    private readonly Func<YPayConfiguration> _configurationFactory;
    private readonly IGenericHttpClient.Factory _httpFactory;
    /// <summary>
    /// One options instance shared across client builds: GetCurrentConfiguration overwrites its
    /// BaseUrl in place and passes this same object to the factory again.
    /// </summary>
    private HttpClientOptions _clientOptions;
    /// <summary>
    /// Replaced whenever GetCurrentConfiguration sees a new server, so later requests go to the new
    /// base URL.
    /// </summary>
    private IGenericHttpClient _httpClient;

    /// <summary>
    /// Not cached: each read invokes the factory, so the constructor below calls it twice.
    /// </summary>
    private YPayConfiguration Configuration => _configurationFactory.Invoke();

    public YPayCashRegisterClient(ILogger logger,
        IGenericHttpClient.Factory factory,
        Func<YPayConfiguration> configurationFactory)
    {
        _configurationFactory = configurationFactory;
        _httpFactory = factory;
        _logger = logger;

        // Base URL comes from the configuration at construction time; the 20-second timeout
        // persists across rebuilds because only BaseUrl is changed later.
        _clientOptions = new HttpClientOptions
        {
            BaseUrl = Configuration.Server,
            Timeout = 20.Seconds()
        };

        _logger.Debug("YPayClient инициализирован на {0}", Configuration.Server);
        _httpClient = factory.Invoke(_clientOptions);
    }

    /// <summary>
    /// Only the server is compared. If the options hold server A and the factory now returns server
    /// B, the change is logged, BaseUrl becomes B and a new client is built. Token changes need no
    /// rebuild because callers read the tokens from the returned object on each request.
    /// </summary>
    private YPayConfiguration GetCurrentConfiguration()
    {
        var configuration = Configuration;

        if (_clientOptions.BaseUrl == configuration.Server)
            return configuration;

        _logger.Debug("YPayClient изменён с {0} на {1}", _clientOptions.BaseUrl, configuration.Server);
        _clientOptions.BaseUrl = configuration.Server;
        _httpClient = _httpFactory.Invoke(_clientOptions);
        
        return configuration;
    }

    public Response<PaymentResponse> Pay(
        string zallaTixTransactionId, 
        string? quickpayId,
        string posId,
        string cachierId,
        decimal sum,
        string cpqrPayload,
        CancellationToken cancellationToken = default)
    {
        // The configuration captured here supplies the headers, so one request uses one snapshot
        // even if the factory result changes during the call.
        var configuration = GetCurrentConfiguration();

        HttpResponse<Response<PaymentResponse>>? response = null;

        try
        {
            var request = new Order(zallaTixTransactionId, sum, 1, cpqrPayload, quickpayId, posId, cachierId);

            // Result blocks the calling thread; an exception from the task surfaces here as an
            // AggregateException and is handled by the catch below.
            response = _httpClient.ExecuteAsync<Response<PaymentResponse>>(r =>
            {
                r.Body = request;
                r.ContentType = ContentType.Json;
                r.Method = HttpMethod.Post;
                r.Path = PaymentPath;
                r.Headers = new Dictionary<string, object>
                {
                    {"Authorization", $"Api-Key {configuration.AuthorizationToken}"},
                    {"Software-Authorization", configuration.SoftwareAuthorization },
                };
            }, cancellationToken).Result;

            // On success the typed body is returned with the numeric HTTP status copied into it,
            // e.g. 200.
            if (response.IsSuccess)
            {
                response.Body.StatusCode = (int)response.StatusCode;
                return response.Body;
            }
          
            // On a non-success status the raw text is parsed again into the same Response shape,
            // so an error payload still reaches the caller: a 400 with a JSON error body returns
            // that body with StatusCode 400. If parsing yields null, null is returned.
            response.Body = response.BodyRaw.ConvertTo<Response<PaymentResponse>>();
            if (response?.Body != null)
            {
                response.Body.StatusCode = (int)response.StatusCode;
            }
            return response.Body;
        }
        catch (Exception e)
        {
            // If the exception came before response was assigned, for example from ExecuteAsync
            // itself, this returns null; otherwise it returns whatever the raw body parses to,
            // with StatusCode left unset.
            _logger.Error(e, "Pay Error");
            return response?.BodyRaw.ConvertTo<Response<PaymentResponse>>();
        }
    }

    /// <summary>
    /// Sends a GET with no body, the order addressed by the transaction id in the path; success and
    /// error handling match Pay.
    /// </summary>
    public Response<StatusResponse> CheckStatus(string zallaTixTransactionId,
        CancellationToken cancellationToken = default)
    {
        var configuration = GetCurrentConfiguration();
        HttpResponse<Response<StatusResponse>>? response = null;

        try
        {
            response = _httpClient.ExecuteAsync<Response<StatusResponse>>(r =>
            {
                r.Method = HttpMethod.Get;
                r.Path = string.Format(StatusPath, zallaTixTransactionId);
                r.Headers = new Dictionary<string, object>
                {
                    {"Authorization", $"Api-Key {configuration.AuthorizationToken}"},
                    {"Software-Authorization", configuration.SoftwareAuthorization },
                };
            }, cancellationToken).Result;

            if (response.IsSuccess)
            {
                response.Body.StatusCode = (int)response.StatusCode;
                return response.Body;
            }
          
            response.Body = response.BodyRaw.ConvertTo<Response<StatusResponse>>();
            if (response?.Body != null)
            {
                response.Body.StatusCode = (int)response.StatusCode;
            }
            return response.Body;
        }
        catch (Exception e)
        {
            _logger.Error(e, "CheckStatus Error");
            return response?.BodyRaw.ConvertTo<Response<StatusResponse>>();
        }
    }

    /// <summary>
    /// Sends a PUT with a JSON body for the given amount to the order named by the transaction id;
    /// result handling matches Pay.
    /// </summary>
    public Response<RefundResponse> Refund(string zallaTixTransactionId,
        decimal sum,
        CancellationToken cancellationToken = default)
    {
        var configuration = GetCurrentConfiguration();
        HttpResponse<Response<RefundResponse>>? response = null;

        try
        {
            response = _httpClient.ExecuteAsync<Response<RefundResponse>>(r =>
            {
                r.Body = new RefundRequest
                {
                    ExternalOperationId = Guid.NewGuid().ToString(),
                    RefundAmount = sum.ToString(CultureInfo.InvariantCulture)
                };
                r.Method = HttpMethod.Put;
                r.Path = string.Format(RefundPath, zallaTixTransactionId);
                r.ContentType = ContentType.Json;
                r.Headers = new Dictionary<string, object>
                {
                    {"Authorization", $"Api-Key {configuration.AuthorizationToken}"},
                    {"Software-Authorization", configuration.SoftwareAuthorization },
                };
            }, cancellationToken).Result;

            if (response.IsSuccess)
            {
                response.Body.StatusCode = (int)response.StatusCode;
                return response.Body;
            }
          
            response.Body = response.BodyRaw.ConvertTo<Response<RefundResponse>>();
            if (response?.Body != null)
            {
                response.Body.StatusCode = (int)response.StatusCode;
            }
            return response.Body;
        }
        catch (Exception e)
        {
            _logger.Error(e, "Refund Error");
            return response?.BodyRaw.ConvertTo<Response<RefundResponse>>();
        }
    }
    
    /// <summary>
    /// POSTs to the deactivate path with no body; result handling matches Pay.
    /// </summary>
    public Response<RollbackResponse> Rollback(string zallaTixTransactionId, 
        CancellationToken cancellationToken = default)
    {
        var configuration = GetCurrentConfiguration();
        HttpResponse<Response<RollbackResponse>>? response = null;

        try
        {
            response = _httpClient.ExecuteAsync<Response<RollbackResponse>>(r =>
            {
                r.Method = HttpMethod.Post;
                r.Path = string.Format(RollbackPath, zallaTixTransactionId);
                r.Headers = new Dictionary<string, object>
                {
                    {"Authorization", $"Api-Key {configuration.AuthorizationToken}"},
                    {"Software-Authorization", configuration.SoftwareAuthorization },
                };
            }, cancellationToken).Result;

            if (response.IsSuccess)
            {
                response.Body.StatusCode = (int)response.StatusCode;
                return response.Body;
            }
          
            response.Body = response.BodyRaw.ConvertTo<Response<RollbackResponse>>();
            if (response?.Body != null)
            {
                response.Body.StatusCode = (int)response.StatusCode;
            }
            return response.Body;
        }
        catch (Exception e)
        {
            _logger.Error(e, "Rollback Error");
            return response?.BodyRaw.ConvertTo<Response<RollbackResponse>>();
        }
    }

    /// <summary>
    /// Failures are logged and rethrown, so the caller sees a failed send; an empty API key skips
    /// the request entirely.
    /// </summary>
    public async Task SendClientInfo(string clientPhone, string clientEmail = null, string code = null, CancellationToken cancellationToken = default)
    {
        // Read before the try block, so an exception from the factory or the client rebuild
        // propagates without the SendClientInfo log entry.
        var configuration = GetCurrentConfiguration();
        
        try
        {
            _logger.Verbose("Sending client info: {0}", configuration.Server);
        
            if (string.IsNullOrEmpty(configuration.AuthorizationToken))
            {
                _logger.WithoutSentry().Error("Авторизационный токен пуст, отправка запроса пропущена");
                return;
            }

            var headers = new Dictionary<string, object>
            {
                {"Authorization", $"Api-Key {configuration.AuthorizationToken}"},
                {"Software-Authorization", configuration.SoftwareAuthorization},
            };

            // Awaited instead of blocked on; the body is requested as a plain string and is not
            // inspected.
            var response = await _httpClient.ExecuteAsync<string>(r =>
            {
                r.Method = HttpMethod.Post;
                r.Path = ResolvePath;
                r.Headers = headers;
                r.ContentType = ContentType.Json;
                // Blank or whitespace code and email are sent as null instead of empty strings,
                // while the phone passes through NormalizePhone on every call.
                r.Body = new ResolveRequest
                {
                    Code = string.IsNullOrWhiteSpace(code) ? null : code,
                    Email = string.IsNullOrWhiteSpace(clientEmail) ? null : clientEmail,
                    Phone = clientPhone.NormalizePhone()
                };
            }, cancellationToken);

            // A failed response is turned into a thrown exception, using the Exception object the
            // client attached to it, so the catch below logs and rethrows it.
            if (!response.IsSuccess)
                throw response.Exception!;
        }
        catch (Exception e)
        {
            _logger.Error(e, "SendClientInfo Error");
            throw;
        }
    }

    /// <summary>
    /// Checks both tokens before any request and returns null without calling the API when either
    /// is empty, so callers must handle a null result.
    /// </summary>
    public Response<StartSessionResponse> StartSession(string id,
        string cpqrPayload,
        CancellationToken cancellationToken = default)
    {
        var configuration = GetCurrentConfiguration();
        HttpResponse<Response<StartSessionResponse>>? response = null;
        if (string.IsNullOrEmpty(configuration.AuthorizationToken))
        {
            _logger.WithoutSentry().Error("Авторизационный токен пуст, создание сессии пропущено");
            return null!;
        }

        if (string.IsNullOrEmpty(configuration.SoftwareAuthorization))
        {
            _logger.WithoutSentry().Error("Авторизационный токен кассового ПО пуст, создание сессии пропущено");
            return null!;
        }
     
        try
        {
            // Task.Run runs the call on a thread-pool thread and GetAwaiter().GetResult() blocks
            // until it completes, rethrowing the original exception rather than an
            // AggregateException.
            response = Task.Run(async () =>
            {
                return await _httpClient.ExecuteAsync<Response<StartSessionResponse>>(r =>
                {
                    r.Method = HttpMethod.Post;
                    // This path carries no id; the session is identified by the quickpay id and
                    // CPQR payload in the body.
                    r.Path = "/api/merchant/cash-register/v1/cpqr/start-session";
                    r.ContentType = ContentType.Json;
                    r.Body = new StartSessionRequest
                    {
                        CpqrPayload = cpqrPayload,
                        QuickpayId = id
                    };
                    r.Headers = new Dictionary<string, object>
                    {
                        {"Authorization", $"Api-Key {configuration.AuthorizationToken}"},
                        {"Software-Authorization", configuration.SoftwareAuthorization},
                    };
                }, cancellationToken);
            }).GetAwaiter().GetResult();

            if (response.IsSuccess)
            {
                response.Body.StatusCode = (int) response.StatusCode;
                return response.Body;
            }
          
            response.Body = response.BodyRaw.ConvertTo<Response<StartSessionResponse>>();
            if (response?.Body != null)
            {
                response.Body.StatusCode = (int) response.StatusCode;
            }
            return response.Body;
        }
        catch (Exception e)
        {
            // The return value depends on whether a response had arrived, as in Pay.
            _logger.Error(e, "StartSession Error");
            return response?.BodyRaw.ConvertTo<Response<StartSessionResponse>>();
        }
    }
}

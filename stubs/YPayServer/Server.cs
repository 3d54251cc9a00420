// Stand-in for the Yandex Pay cash-register API: a small HttpListener server that keeps CPQR sessions,
// orders and a guest's balance in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace YPayServer
{
    public class Server(string prefix, string apiKey, string softwareKey, decimal balance = 1000m) : IDisposable
    {
        private const string Root = "/api/merchant/cash-register/v1/";

        private readonly HttpListener _listener = new();
        private readonly Dictionary<string, string> _sessions = new();
        private readonly Dictionary<string, ServerOrder> _orders = new();

        /// <summary>One line per request: method, path, status and request body.</summary>
        public List<string> Requests { get; } = new();

        /// <summary>The guest contacts received by quickpay/resolve.</summary>
        public List<JObject> Resolved { get; } = new();

        public static void Main(string[] args)
        {
            using var server = new Server(args[0], args[1], args[2], args.Length > 3 ? decimal.Parse(args[3], CultureInfo.InvariantCulture) : 1000m);
            server.Start();
            Console.WriteLine($"YPayServer: {args[0]}");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    Handle(await _listener.GetContextAsync());
                }
            });
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var body    = new StreamReader(request.InputStream).ReadToEnd();
            (int Status, object Body) answer;
            lock (_orders)
            {
                try
                {
                    answer = Route(request.HttpMethod, request.Url.AbsolutePath, request.Headers, body);
                }
                catch (Exception e)
                {
                    answer = Fail(400, null, e.Message);
                }

                var line = $"{request.HttpMethod} {request.Url.AbsolutePath} {answer.Status} {body}";
                Console.WriteLine(line);
                Requests.Add(line);
            }

            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer.Body));
            context.Response.StatusCode  = answer.Status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private (int, object) Route(string method, string path, System.Collections.Specialized.NameValueCollection headers, string body)
        {
            if (headers["Authorization"] != "Api-Key " + apiKey || headers["Software-Authorization"] != softwareKey)
            {
                return Fail(401, "MERCHANT_AUTH_ERROR", "Wrong API key or software key");
            }

            var json  = body.Length > 0 ? JObject.Parse(body) : new JObject();
            var route = path.StartsWith(Root) ? path.Substring(Root.Length) : "";
            switch (method, route)
            {
                case ("POST", "cpqr/start-session"):
                    return StartSession((string?)json["quickpayId"], (string?)json["cpqrPayload"]);
                case ("POST", "orders/cpqr"):
                    return CreateOrder(json);
                case ("POST", "quickpay/resolve"):
                    return Resolve(json);
            }

            var parts = route.Split('/');
            if (parts[0] != "orders" || parts.Length < 2)
            {
                return Fail(404, null, "No such route");
            }

            if (!_orders.TryGetValue(parts[1], out var order))
            {
                return Fail(404, "ORDER_NOT_FOUND", "Order not found");
            }

            return (method, parts.Length > 2 ? parts[2] : "") switch
            {
                ("GET", "")            => Settle(parts[1], order),
                ("PUT", "refund")      => Refund(order, Amount(json, "refundAmount"), (string?)json["externalOperationId"]),
                ("POST", "deactivate") => Deactivate(parts[1], order),
                _                      => Fail(404, null, "No such route")
            };
        }

        private (int, object) StartSession(string? quickpayId, string? payload)
        {
            if (quickpayId == null || !IsCpqr(payload))
            {
                return Fail(400, null, "quickpayId is missing or cpqrPayload is not a CPQR");
            }

            _sessions[quickpayId] = payload!;
            return Success(new { quickpayId });
        }

        private (int, object) CreateOrder(JObject json)
        {
            var id     = (string?)json["orderId"];
            var amount = Amount(json, "amount");
            if (amount <= 0)
            {
                return Fail(400, "INVALID_AMOUNT", "Amount must be above zero");
            }

            if (id == null || _orders.ContainsKey(id) || !IsCpqr((string?)json["cpqrPayload"]))
            {
                return Fail(400, null, "orderId is missing or used, or cpqrPayload is not a CPQR");
            }

            _orders[id] = new ServerOrder { Amount = amount, QuickpayId = (string?)json["quickpayId"], Payload = (string)json["cpqrPayload"]! };
            return Success(new { orderId = id, paymentStatus = "PENDING" });
        }

        /// <summary>
        /// A pending order is paid once its quickpay id has a session with the same payload.
        /// </summary>
        private (int, object) Settle(string id, ServerOrder order)
        {
            // In this stub, a GET on the order moves a pending order to CAPTURED or FAILED and
            // charges an in-memory balance as soon as a session with the same payload exists. A
            // real payment API only reports status on such a query, and the charge is made on the
            // payer's side.
            if (order.Status == "PENDING" && order.QuickpayId != null
                && _sessions.TryGetValue(order.QuickpayId, out var payload) && payload == order.Payload)
            {
                if (order.Amount > balance)
                {
                    order.Status     = "FAILED";
                    order.ReasonCode = "NOT_ENOUGH_FUNDS";
                }
                else
                {
                    order.Status =  "CAPTURED";
                    balance      -= order.Amount;
                }
            }

            return Success(new { orderId = id, paymentStatus = order.Status, reasonCode = order.ReasonCode });
        }

        private (int, object) Refund(ServerOrder order, decimal amount, string? externalOperationId)
        {
            var left = order.Status is "CAPTURED" or "PARTIALLY_REFUNDED" ? order.Amount - order.Refunded : 0;
            if (amount <= 0 || amount > left)
            {
                return Fail(400, "INVALID_AMOUNT", $"Refund amount must be above zero and at most {left}");
            }

            order.Refunded += amount;
            order.Status   =  order.Refunded == order.Amount ? "REFUNDED" : "PARTIALLY_REFUNDED";
            return Success(new { operation = new { operationId = Guid.NewGuid().ToString(), externalOperationId, operationType = "REFUND", status = "SUCCESS" } });
        }

        private (int, object) Deactivate(string id, ServerOrder order)
        {
            if (order.Status is "CAPTURED" or "PARTIALLY_REFUNDED" or "REFUNDED")
            {
                return Fail(400, null, "A captured order can't be deactivated");
            }

            order.Status = "VOIDED";
            return Success(new { orderId = id, paymentStatus = order.Status });
        }

        private (int, object) Resolve(JObject json)
        {
            if (json["phone"] == null && json["email"] == null && json["code"] == null)
            {
                return Fail(400, null, "A phone, email or code is required");
            }

            Resolved.Add(json);
            return Success(new { });
        }

        private static bool IsCpqr(string? payload) => payload != null && payload.StartsWith("YAQR");

        private static decimal Amount(JObject json, string name) => decimal.Parse((string)json[name]!, CultureInfo.InvariantCulture);

        private static (int, object) Success(object data) => (200, new { status = "success", data });

        private static (int, object) Fail(int status, string? reasonCode, string reason) => (status, new { status = "fail", reasonCode, reason });

        public void Dispose() => _listener.Close();

        private class ServerOrder
        {
            public decimal Amount;
            public decimal Refunded;
            public string? QuickpayId;
            public string Payload = "";
            public string Status = "PENDING";
            public string? ReasonCode;
        }
    }
}

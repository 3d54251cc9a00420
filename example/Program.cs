// The host's and plug-in's part: binds the host stand-ins, loads the library and takes one order
// through scan, payment screen, payment, close and return.
using System;
using System.Globalization;
using System.Threading;
using Ninject;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog;
using ZallaTix.Sdk.DependencyInjection.Ninject;
using ZallaTix.Sdk.Models;
using ZallaTix.Sdk.Processors;
using ZallaTix.Sdk.Workers;

// Five arguments are required. Phone and email are optional sixth and seventh arguments; without a
// phone the order gets no customer.
if (args.Length < 5)
{
    Console.WriteLine("Example.exe <server> <api-key> <software-key> <sum> <scanned-text> [phone] [email]");
    return 1;
}

// These host objects are bound as constants and also driven directly below, so the library and
// this program share the same instances.
var operationService    = new OperationService();
var notificationService = new NotificationService();
var viewManager         = new ViewManager();
var externalDataService = new ExternalDataService();

var kernel = new StandardKernel();
kernel.Bind<ILogger>().ToConstant(new LoggerConfiguration().WriteTo.Console().CreateLogger());
kernel.Bind<IOperationService>().ToConstant(operationService);
kernel.Bind<INotificationService>().ToConstant(notificationService);
kernel.Bind<IExternalDataService>().ToConstant(externalDataService);
kernel.Bind<YPayConfiguration>().ToConstant(new YPayConfiguration { Server = args[0], AuthorizationToken = args[1], SoftwareAuthorization = args[2] });
kernel.Load(new ZallaTixModules());
// The handlers are created when string.Join enumerates them on the next line.
// BarcodeScannedHandler subscribes in its constructor, so without this enumeration the scan raised
// below would reach no handler.
var handlers = kernel.GetAll<IEventsHandler>();
Console.WriteLine($"Обработчики событий: {string.Join(", ", handlers)}");
// Start runs RefundWorker on its one-minute period to resend pending refunds.
kernel.Get<RefundWorker>().Start();

var order = new Order { Number = 1 };
if (args.Length > 5)
{
    var client = new Client
    {
        Phones = new[] { new ClientPhone(args[5], true) },
        Emails = args.Length > 6 ? new[] { new ClientEmail(args[6], true) } : Array.Empty<ClientEmail>()
    };
    var clientId = Guid.NewGuid();
    // Registering the client under a fresh id lets TryGetClientById find it through the order's
    // CustomerIds.
    operationService.Clients[clientId] = client;
    order.CustomerIds = new[] { clientId };
}

// The sum is parsed in invariant culture, so "150.50" means 150.50 on any locale.
var sum           = decimal.Parse(args[3], CultureInfo.InvariantCulture);
// Pay and return share this transactionId, so GetTransactionId gives both the same service id.
var transactionId = Guid.NewGuid();
var processor     = kernel.Get<YPayPaymentProcessor>();

// The order of events matters. The scan stores the payload and the flag, the payment screen then
// starts the session and stores the quickpay id, and only after both can Pay send them.
notificationService.RaiseBarcodeScanned(order, args[4]);
notificationService.RaiseNavigatingToPaymentScreen(order, operationService, viewManager);
Run("Оплата", () => processor.Pay(sum, order, transactionId, operationService));

order.Status = OrderStatus.Closed;
notificationService.RaiseOrderChanged(order);
// Closing the order raises OrderChanged. The loop then waits up to 50 × 100 ms = 5 seconds for a
// value under "sdk.IsSendClientInformation".
for (var wait = 0; wait < 50 && externalDataService.TryGetOrderExternalData("sdk.IsSendClientInformation", order) == null; wait++)
{
    Thread.Sleep(100);
}
Console.WriteLine($"Контакты гостя отправлены: {externalDataService.TryGetOrderExternalData("sdk.IsSendClientInformation", order) ?? "нет"}");

// A return may finish as pending; only a failure throws.
Run("Возврат", () => processor.ReturnPayment(sum, order, transactionId, operationService));
return 0;

// Only PaymentActionFailedException is caught; any other exception ends the program.
static void Run(string name, Action action)
{
    try
    {
        action();
        Console.WriteLine($"{name}: выполнено");
    }
    catch (PaymentActionFailedException e)
    {
        Console.WriteLine($"{name}: {e.Message}");
    }
}

/*
 * Watches order changes and, once an order is closed, sends the customer's contact details through
 * the payment client. The order external data key "sdk.IsSendClientInformation" marks orders
 * already handled, so later closes of the same order are skipped. Client information stored on the
 * order as JSON is tried first. If that is absent or fails, the order's customers are looked up
 * one by one. Sends block on the async client call. The Rx subscription lives until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Awesome.Worker;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Serilog;
using ZallaTix.Sdk.Extensions;
using ZallaTix.Sdk.Interfaces;
using ZallaTix.Sdk.Models;

namespace ZallaTix.Sdk.EventHandlers
{
    [PrecreationAttribute]
    public class OrderChangedHandler : IEventsHandler, IDisposable
    {
        private readonly ILogger           _logger;
        private readonly IYPayClient       _yPayClient;
        private readonly IOperationService _operationService;
        private readonly IExternalDataService _externalDataService;
        
        /// <summary>
        /// Holds the order-change subscription so Dispose can end it.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        /// <summary>
        /// notificationService is used only here to subscribe and is not kept.
        /// </summary>
        public OrderChangedHandler(INotificationService notificationService, IOperationService operationService, 
                                   ILogger logger, IYPayClient client,
                                   IExternalDataService externalDataService)
        {
            _logger               = logger;
            _yPayClient           = client;
            _operationService     = operationService;
            _externalDataService = externalDataService;

            // Each order is throttled on its own: its group ends after one quiet second and passes
            // only the last change of that burst. The Closed filter runs after it, so a closed
            // state that is not the last change of its order's burst is dropped.
            notificationService.OrderChanged.WhereNotNull()
                               .GroupByUntil(q => q.Entity.Id, order => order.Throttle(1.Seconds()))
                               .SelectMany(order => order.TakeLast(1))
                               .Where(q => q.Entity.Status.Equals(OrderStatus.Closed))
                               .Subscribe(OrderChangeHandle)
                               .DisposeWith(_disposables);
        }

        /// <summary>
        /// Any non-blank marker value stops processing, not only "True". The customer path runs
        /// only when the stored-information path returns false.
        /// </summary>
        private void OrderChangeHandle(EntityChangedEventArgs<IOrder> args)
        {
            if (!string.IsNullOrWhiteSpace(_externalDataService.TryGetOrderExternalData("sdk.IsSendClientInformation", args.Entity)))
            {
                return;
            }

            if (SendExtClient(args.Entity))
            {
                return;
            }

            SendIikoClient(args.Entity);
        }

        /// <summary>
        /// Returns true only after a successful send, and only then sets the marker. A missing
        /// value, unparsable JSON, a null result or a failed send is logged where it throws and
        /// returns false, so the caller falls back to the order's customers.
        /// </summary>
        private bool SendExtClient(IOrder order)
        {
            try
            {
                var rawClientInformation = _externalDataService.TryGetOrderExternalData("sdk.ClientInformation", order);

                if (string.IsNullOrWhiteSpace(rawClientInformation))
                {
                    return false;
                }
                
                // ClientInformation supplies Phone, Email and Code. Code is passed only on this
                // path; the customer path leaves it at its default.
                var clientInformation    = rawClientInformation.GetObjectFromJson<ClientInformation>();
                
                // Blocks the subscriber thread until the async send finishes, so a failure
                // surfaces as an exception caught below.
                _yPayClient.SendClientInfo(clientInformation.Phone, clientInformation.Email, clientInformation.Code).ConfigureAwait(false).GetAwaiter().GetResult();
                
                _externalDataService.SetOrderExternalData("sdk.IsSendClientInformation", bool.TrueString, order);
                
                return true;
            }
            catch (Exception ex)
            {
                _logger.WithoutSentry().Warning(ex, "[{method}] Send client information", nameof(SendExtClient));
                return false;
            }
        }

        /// <summary>
        /// Returns false only when the order has no customers. Per-customer failures are logged and
        /// skipped. The marker is still set afterwards, so a failed customer is not retried on a
        /// later close. For example, with two customers where one lookup returns null, one send
        /// happens, one warning is logged and the order is marked.
        /// </summary>
        private bool SendIikoClient(IOrder order)
        {
            if (!order.CustomerIds.Any())
            {
                return false;
            }

            _logger.Verbose("[{method}] Order {number} with {count} client is closed", nameof(SendIikoClient), order.Number, order.CustomerIds.Count());

            foreach (var clientId in order.CustomerIds)
            {
                try
                {
                    var client = _operationService.TryGetClientById(clientId) ??
                                 throw new KeyNotFoundException("Client iiko with id {id} not found");

                    // Sends are sequential and blocking, one call per customer.
                    _yPayClient.SendClientInfo(client.GetPhone(), client.GetEmail())
                               .ConfigureAwait(false)
                               .GetAwaiter()
                               .GetResult();
                }
                catch (Exception ex)
                {
                    _logger.WithoutSentry().Warning(ex, "[{method}] Get client info with id {id} is failed", nameof(SendIikoClient), clientId);
                }
            }
            
            _externalDataService.SetOrderExternalData("sdk.IsSendClientInformation", bool.TrueString, order);
            
            return true;
        }

        /// <summary>
        /// Ends the subscription so no further closed orders are handled.
        /// </summary>
        public void Dispose()
        {
            _disposables?.Dispose();
        }

    }
}

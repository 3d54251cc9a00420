/*
 * Forwards every navigating-to-payment-screen notification to IYPayService. The notification is a
 * tuple of order, point of sale, operation service, view manager and operation context. The
 * subscription is kept until Dispose.
 */
using System;
using System.Reactive.Disposables;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.UI;
using Serilog;
using ZallaTix.Sdk.Interfaces;
using ZallaTix.Sdk.Models;

namespace ZallaTix.Sdk.EventHandlers
{
    [PrecreationAttribute]
    public class ScreenChangeHandler : IEventsHandler, IDisposable
    {
        /// <summary>
        /// Public key name for the order external data entry that marks YPay use.
        /// </summary>
        public const string UseYPayAttributeKey = "sdk.UseYPayAttribute";
        
        private readonly IYPayService            _yPayService;
        private readonly IExternalDataService    _externalDataService;
        private readonly ILogger                 _logger;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        
        public ScreenChangeHandler(IYPayService yPayService, IExternalDataService externalDataService, INotificationService notificationService, ILogger logger)
        {
            _yPayService         = yPayService;
            _externalDataService = externalDataService;
            _logger              = logger;
            notificationService.NavigatingToPaymentScreen.Subscribe(Handler).DisposeWith(_disposables);
        }

        /// <summary>
        /// Passes the whole tuple on unchanged, synchronously on the notification's thread.
        /// </summary>
        private void Handler((Resto.Front.Api.Data.Orders.IOrder , IPointOfSale , IOperationService , IViewManager , Resto.Front.Api.OperationContexts.INavigatingToPaymentScreenOperationContext) arg)
        {
            _yPayService.NavigatingToPaymentScreenHandle(arg);
        }

        /// <summary>
        /// Disposing ends the subscription, so later navigations are no longer forwarded.
        /// </summary>
        public void Dispose()
        {
            _disposables?.Dispose();
        }

    }
}

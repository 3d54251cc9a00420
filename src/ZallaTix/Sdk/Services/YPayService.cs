/*
 * Handles the host's move to the payment screen for orders that the scan handler marked for Yandex
 * Pay. It opens a CPQR session under a new quickpay id and stores that id on the order for
 * YPayPayment.Pay. Unmarked orders pass untouched. A refused session is reported to the cashier
 * through IYPayViewService.
 */
using System;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using ZallaTix.Sdk.Enums;
using ZallaTix.Sdk.EventHandlers;
using ZallaTix.Sdk.Interfaces;

namespace ZallaTix.Sdk.Services
{
    /// <summary>
    /// Starts a CPQR session when an order marked for Yandex Pay reaches the payment screen.
    /// </summary>
    public class YPayService : IYPayService
    {
        public const string QuickpayIdKey = "sdk.QuickpayId";

        private readonly IYPayClient          _client;
        private readonly IExternalDataService _externalDataService;
        private readonly IYPayViewService     _viewService;

        public YPayService(IYPayClient client, IExternalDataService externalDataService, IYPayViewService viewService)
        {
            _client              = client;
            _externalDataService = externalDataService;
            _viewService         = viewService;
        }

        /// <summary>
        /// Stores the new session's quickpay id on the order; a refusal is shown to the cashier.
        /// </summary>
        public void NavigatingToPaymentScreenHandle((IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext) arg)
        {
            var (order, _, _, viewManager, _) = arg;
            // The flag must be exactly the string "True", as BarcodeScannedHandler writes it; any
            // other value, or none, skips the order.
            if (_externalDataService.TryGetOrderExternalData(ScreenChangeHandler.UseYPayAttributeKey, order) != bool.TrueString)
            {
                return;
            }

            // A fresh id is made on every visit, so opening the payment screen again starts a new
            // session; on success the new id replaces the stored one.
            var quickpayId = Guid.NewGuid().ToString();
            var response   = _client.StartSession(quickpayId, _externalDataService.TryGetOrderExternalData(BarcodeScannedHandler.CpqrPayloadKey, order)!);
            // The id is stored only on success. A null response stores nothing and shows nothing,
            // so Pay later reads no quickpay id.
            if (response?.Status == Status.SUCCESS)
            {
                _externalDataService.SetOrderExternalData(QuickpayIdKey, quickpayId, order);
            }
            else if (response != null)
            {
                // The reason text is shown if present; otherwise the reason code's name is shown,
                // or an empty message when the code is null too.
                _viewService.ShowError(viewManager, response.Reason ?? response.ReasonCode.ToString());
            }
        }
    }
}

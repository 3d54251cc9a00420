/*
 * Listens to the host's barcode scans. When the scanned text converts to a Cpqr, it writes two
 * values to the order's external data: the CPQR payload and the Yandex Pay flag. YPayService reads
 * both later, when the order reaches the payment screen, and YPayPayment reads the payload when it
 * pays. The subscription is held in the CompositeDisposable from construction until Dispose.
 */
using System;
using System.Reactive.Disposables;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using ZallaTix.Sdk.Models;
using ZallaTix.Sdk.Processors;

namespace ZallaTix.Sdk.EventHandlers
{
    /// <summary>
    /// A scanned CPQR is stored on the order, which is then marked for Yandex Pay. Other scans are
    /// left alone.
    /// </summary>
    [PrecreationAttribute]
    public class BarcodeScannedHandler : IEventsHandler, IDisposable
    {
        public const string CpqrPayloadKey = "sdk.CpqrPayload";

        private readonly TransformerProcessor _transformerProcessor;
        private readonly IExternalDataService _externalDataService;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public BarcodeScannedHandler(INotificationService notificationService, TransformerProcessor transformerProcessor, IExternalDataService externalDataService)
        {
            _transformerProcessor = transformerProcessor;
            _externalDataService  = externalDataService;
            // Scans are handled only after the handler has been created, because it subscribes
            // here in its constructor; Dispose ends the subscription.
            notificationService.BarcodeScanned.Subscribe(Handler).DisposeWith(_disposables);
        }

        private void Handler((IOrder Order, string Barcode) arg)
        {
            // A null result means the text is not a CPQR, so ordinary barcodes leave the order
            // unchanged.
            var cpqr = _transformerProcessor.Convert<Cpqr>(arg.Barcode);
            if (cpqr == null)
            {
                return;
            }

            _externalDataService.SetOrderExternalData(CpqrPayloadKey, cpqr.Payload, arg.Order);
            // The flag is stored as bool.TrueString ("True"), the exact string YPayService
            // compares against; any other spelling would skip the order.
            _externalDataService.SetOrderExternalData(ScreenChangeHandler.UseYPayAttributeKey, bool.TrueString, arg.Order);
        }

        public void Dispose()
        {
            _disposables?.Dispose();
        }
    }
}

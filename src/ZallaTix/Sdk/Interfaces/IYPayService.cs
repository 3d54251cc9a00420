/*
 * Contract for handling the host's move to the payment screen; the method receives the event tuple
 * exactly as NotificationService.NavigatingToPaymentScreen publishes it.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace ZallaTix.Sdk.Interfaces
{
    public interface IYPayService
    {
        void NavigatingToPaymentScreenHandle((IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext) arg);
    }
}

// Stand-in for the POS host's API (iikoFront, Resto.Front.Api): only the members this library calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public interface IOperationService
    {
        IClient? TryGetClientById(Guid id);
        IUser GetHostUser();
        IPointOfSale GetHostTerminalPointOfSale();
    }

    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
        IObservable<(IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext)> NavigatingToPaymentScreen { get; }
        IObservable<(IOrder Order, string Barcode)> BarcodeScanned { get; }
    }

    public interface IPaymentProcessor
    {
        void Pay(decimal sum, IOrder order, Guid transactionId, IOperationService operationService);
        void ReturnPayment(decimal sum, IOrder order, Guid transactionId, IOperationService operationService);
    }

    public class PaymentActionFailedException(string message) : Exception(message);
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus { New, Bill, Closed, Deleted }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        IReadOnlyList<Guid> CustomerIds { get; }
    }
}

namespace Resto.Front.Api.Data.Common
{
    public class EntityChangedEventArgs<T>(T entity)
    {
        public T Entity { get; } = entity;
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface IPointOfSale { Guid Id { get; } }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser { Guid Id { get; } }
}

namespace Resto.Front.Api.Data.Brd
{
    public interface IClient
    {
        IReadOnlyList<IClientPhone> Phones { get; }
        IReadOnlyList<IClientEmail> Emails { get; }
    }

    public interface IClientPhone
    {
        string PhoneValue { get; }
        bool IsMain { get; }
    }

    public interface IClientEmail
    {
        string EmailValue { get; }
        bool IsMain { get; }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        void ShowOkPopup(string title, string message);
    }
}

namespace Resto.Front.Api.OperationContexts
{
    public interface INavigatingToPaymentScreenOperationContext;
}

// Stand-in for the POS host itself: plain classes that do the host's part in the example and tests.
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public class Order : IOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public IReadOnlyList<Guid> CustomerIds { get; set; } = new List<Guid>();
    }

    public class ClientPhone(string phoneValue, bool isMain) : IClientPhone
    {
        public string PhoneValue => phoneValue;
        public bool IsMain => isMain;
    }

    public class ClientEmail(string emailValue, bool isMain) : IClientEmail
    {
        public string EmailValue => emailValue;
        public bool IsMain => isMain;
    }

    public class Client : IClient
    {
        public IReadOnlyList<IClientPhone> Phones { get; set; } = new List<IClientPhone>();
        public IReadOnlyList<IClientEmail> Emails { get; set; } = new List<IClientEmail>();
    }

    public class User : IUser
    {
        public Guid Id { get; } = Guid.NewGuid();
    }

    public class PointOfSale : IPointOfSale
    {
        public Guid Id { get; } = Guid.NewGuid();
    }

    public class OperationService : IOperationService
    {
        public Dictionary<Guid, IClient> Clients { get; } = new();
        public IUser User { get; } = new User();
        public IPointOfSale PointOfSale { get; } = new PointOfSale();

        public IClient? TryGetClientById(Guid id) => Clients.TryGetValue(id, out var client) ? client : null;
        public IUser GetHostUser() => User;
        public IPointOfSale GetHostTerminalPointOfSale() => PointOfSale;
    }

    public class NotificationService : INotificationService
    {
        private readonly Subject<EntityChangedEventArgs<IOrder>> _orderChanged = new();
        private readonly Subject<(IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext)> _navigatingToPaymentScreen = new();
        private readonly Subject<(IOrder Order, string Barcode)> _barcodeScanned = new();

        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => _orderChanged;
        public IObservable<(IOrder, IPointOfSale, IOperationService, IViewManager, INavigatingToPaymentScreenOperationContext)> NavigatingToPaymentScreen => _navigatingToPaymentScreen;
        public IObservable<(IOrder Order, string Barcode)> BarcodeScanned => _barcodeScanned;

        public void RaiseOrderChanged(IOrder order) => _orderChanged.OnNext(new EntityChangedEventArgs<IOrder>(order));

        /// <summary>
        /// Each event here carries null as the operation context, where the POS host passes a
        /// context object, so any handler that reads it gets null under this stub.
        /// </summary>
        public void RaiseNavigatingToPaymentScreen(IOrder order, IOperationService operationService, IViewManager viewManager) =>
            _navigatingToPaymentScreen.OnNext((order, operationService.GetHostTerminalPointOfSale(), operationService, viewManager, null!));

        public void RaiseBarcodeScanned(IOrder order, string barcode) => _barcodeScanned.OnNext((order, barcode));
    }

    public class ViewManager : IViewManager
    {
        public List<string> Popups { get; } = new();

        /// <summary>
        /// Prints the title and message to the console and keeps only the message in Popups, then
        /// returns at once; the POS host instead shows a popup window on the terminal.
        /// </summary>
        public void ShowOkPopup(string title, string message)
        {
            Console.WriteLine($"{title}: {message}");
            Popups.Add(message);
        }
    }
}

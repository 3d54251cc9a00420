/*
 * Tests the event handlers by raising host notifications. A barcode with the CPQR prefix is stored
 * on the order and marks it for YPay, and entering the payment screen starts a session only for a
 * marked order, showing the server's reason when the session is refused. A closed order's client
 * contacts are sent through quickpay/resolve once, after which an order flag blocks a second send.
 * Order changes are handled in the background, so those tests poll with Host.WaitFor or sleep
 * before asserting. The last cases cover phone normalization.
 */
using Newtonsoft.Json;
using ZallaTix.Sdk.Extensions;

namespace ZallaTix.Sdk.Tests;

public class HandlerTests
{
    /// <summary>
    /// This is the order data key the handler sets to True once the contacts are accepted. The
    /// tests read it directly to see whether the order counts as sent.
    /// </summary>
    private const string SentKey = "sdk.IsSendClientInformation";

    [Fact]
    public void CpqrScanMarksTheOrderAndOtherScansChangeNothing()
    {
        using var host = new Host();
        var scanned    = new Order();
        var other      = new Order();

        host.Notifications.RaiseBarcodeScanned(scanned, "YAQR1234");
        // A retail barcode without the "YAQR" prefix is ignored, so neither key is set on that
        // order.
        host.Notifications.RaiseBarcodeScanned(other, "4601234567893");

        Assert.Equal("YAQR1234", host.Data.TryGetOrderExternalData(BarcodeScannedHandler.CpqrPayloadKey, scanned));
        Assert.Equal(bool.TrueString, host.Data.TryGetOrderExternalData(ScreenChangeHandler.UseYPayAttributeKey, scanned));
        Assert.Null(host.Data.TryGetOrderExternalData(BarcodeScannedHandler.CpqrPayloadKey, other));
        Assert.Null(host.Data.TryGetOrderExternalData(ScreenChangeHandler.UseYPayAttributeKey, other));
    }

    [Fact]
    public void PaymentScreenStartsASessionForAMarkedOrderOnly()
    {
        using var host = new Host();

        // A new order carries no YPay mark, so opening the payment screen sends nothing.
        host.Notifications.RaiseNavigatingToPaymentScreen(new Order(), host.Operations, host.Views);
        Assert.Empty(host.Server.Requests);

        // ScannedOrder scans and then opens the payment screen, giving exactly one start-session
        // request, which carries the quickpay id the handler stored on the order.
        var quickpayId = host.Data.TryGetOrderExternalData(YPayService.QuickpayIdKey, host.ScannedOrder());
        Assert.Contains($"\"quickpayId\":\"{quickpayId}\"", host.Server.Requests.Single());
    }

    [Fact]
    public void RefusedSessionShowsTheReason()
    {
        using var host = new Host();
        var order      = new Order();
        host.Data.SetOrderExternalData(ScreenChangeHandler.UseYPayAttributeKey, bool.TrueString, order);
        // The order is marked, but its payload lacks the "YAQR" prefix, so the server answers 400
        // with its "not a CPQR" reason. The handler shows that reason in a popup and stores no
        // quickpay id.
        host.Data.SetOrderExternalData(BarcodeScannedHandler.CpqrPayloadKey, "4601234567893", order);

        host.Notifications.RaiseNavigatingToPaymentScreen(order, host.Operations, host.Views);

        Assert.Contains("not a CPQR", host.Views.Popups.Single());
        Assert.Null(host.Data.TryGetOrderExternalData(YPayService.QuickpayIdKey, order));
    }

    [Fact]
    public void StoredClientInformationIsSentWithItsCodeOnceTheServiceAccepts()
    {
        using var host = new Host();
        var order      = new Order { Status = OrderStatus.Closed };
        host.Data.SetOrderExternalData("sdk.ClientInformation", JsonConvert.SerializeObject(new ClientInformation { Phone = "+79123456789", Code = "C1" }), order);
        // With the wrong key the server answers 401 before routing, so Resolved stays empty and
        // the sent flag stays unset until a later change is made with the right key.
        host.Configuration.AuthorizationToken = "wrong";

        host.Notifications.RaiseOrderChanged(order);
        // Logs is filled from background threads under its own lock, so it is read under the same
        // lock.
        Host.WaitFor(() => { lock (host.Logs) return host.Logs.Any(l => l.Contains("Send client information")); });
        Assert.Null(host.Data.TryGetOrderExternalData(SentKey, order));

        host.Configuration.AuthorizationToken = "key";
        host.Notifications.RaiseOrderChanged(order);
        Host.WaitFor(() => host.Data.TryGetOrderExternalData(SentKey, order) != null);

        Assert.Equal(bool.TrueString, host.Data.TryGetOrderExternalData(SentKey, order));
        Assert.Equal("C1", (string)host.Server.Resolved.Single()["code"]!);
    }

    [Fact]
    public void CustomersMainPhoneAndEmailAreSent()
    {
        using var host = new Host();
        // Each customer also has a phone and an email that are not marked main, listed first, so
        // only picking the main ones passes.
        var order      = ClosedOrderWithCustomer(host, "8(912)345-67-89", "guest@example.com");

        host.Notifications.RaiseOrderChanged(order);
        Host.WaitFor(() => host.Server.Resolved.Any());

        var resolved = host.Server.Resolved.Single();
        Assert.Equal(("+79123456789", "guest@example.com"), ((string)resolved["phone"]!, (string)resolved["email"]!));
    }

    [Fact]
    public void OrderAlreadySentSendsNothing()
    {
        using var host = new Host();
        var order      = ClosedOrderWithCustomer(host, "9123456789", "guest@example.com");
        host.Data.SetOrderExternalData(SentKey, bool.TrueString, order);

        host.Notifications.RaiseOrderChanged(order);
        // Nothing is expected to happen here, so the test simply gives the background handler a
        // fixed 1.5 s before checking that no request arrived.
        Thread.Sleep(1500);

        Assert.Empty(host.Server.Requests);
    }

    [Fact]
    public void TwoOrdersClosedWithinASecondBothSend()
    {
        using var host = new Host();
        var first      = ClosedOrderWithCustomer(host, "9123456780", "first@example.com");
        var second     = ClosedOrderWithCustomer(host, "9123456781", "second@example.com");

        host.Notifications.RaiseOrderChanged(first);
        host.Notifications.RaiseOrderChanged(second);
        Host.WaitFor(() => host.Server.Resolved.Count == 2);

        // Both orders are handled in the background, so their arrival order isn't fixed and the
        // emails are compared sorted.
        Assert.Equal(new[] { "first@example.com", "second@example.com" }, host.Server.Resolved.Select(r => (string)r["email"]!).OrderBy(e => e));
    }

    /// <summary>
    /// A leading 8 becomes +7, ten bare digits get +7, an existing country code after + is kept,
    /// and blank input gives null.
    /// </summary>
    [Theory]
    [InlineData("8(912)345-67-89", "+79123456789")]
    [InlineData("912 345 67 89", "+79123456789")]
    [InlineData("+375 29 123-45-67", "+375291234567")]
    [InlineData(" ", null)]
    public void NormalizePhone(string phone, string? expected)
    {
        Assert.Equal(expected, phone.NormalizePhone());
    }

    private static Order ClosedOrderWithCustomer(Host host, string mainPhone, string mainEmail)
    {
        var clientId = Guid.NewGuid();
        host.Operations.Clients[clientId] = new Client
        {
            Phones = new[] { new ClientPhone("+79000000000", false), new ClientPhone(mainPhone, true) },
            Emails = new[] { new ClientEmail("other@example.com", false), new ClientEmail(mainEmail, true) }
        };
        return new Order { Status = OrderStatus.Closed, CustomerIds = new[] { clientId } };
    }
}

/*
 * Tests the YPay client against the test server started by Host: one order is taken through
 * session, payment, status, a direct refund and a pending refund, rollback and sending client
 * contacts. A wrong key must still give the fail envelope with its HTTP code. An empty token must
 * send nothing. An unreachable server gives null, and the next call picks up a corrected address.
 * Each test builds its own Host and checks what the server recorded in Requests and Resolved.
 */
namespace ZallaTix.Sdk.Tests;

public class ClientTests
{
    [Fact]
    public async System.Threading.Tasks.Task CallsOfOneOrderReachTheServiceAndAreLogged()
    {
        using var host   = new Host();
        var client       = host.Get<IYPayClient>();
        var order        = new Order();
        var id           = client.GetTransactionId(Guid.NewGuid(), order.Id);

        Assert.Equal("q1", client.StartSession("q1", "YAQR1").Data!.QuickpayId);
        var payment = client.Pay(id, "q1", "pos", "cashier", 100m, "YAQR1", order);
        Assert.Equal((Status.SUCCESS, PaymentStatus.PENDING, 200), (payment.Status, payment.Data!.PaymentStatus, payment.StatusCode));
        Assert.Equal(PaymentStatus.CAPTURED, client.CheckStatus(id).Data!.PaymentStatus);
        Assert.Equal(Status.SUCCESS, client.Refund(id, 40m, order).Data!.Operation!.Status);
        // The two refunds add up to 40 + 60 = 100, the whole order, so the server marks it
        // REFUNDED, and sending the stored pending refund also removes it from the store.
        var refund = client.Refund(client.CreatePendingRefund(id, 60m, order)).Data!.Operation!;
        Assert.Equal((OperationType.REFUND, Status.SUCCESS), (refund.OperationType, refund.Status));
        Assert.DoesNotContain(host.Get<PendingRefundStore>().GetAll(), r => r.TransactionId == id);
        Assert.Equal(PaymentStatus.REFUNDED, client.CheckStatus(id).Data!.PaymentStatus);

        var unpaid = client.GetTransactionId(Guid.NewGuid(), order.Id);
        // With no quickpay id, the server never finds a session for this order, so it stays
        // PENDING, and deactivation is allowed to void it.
        client.Pay(unpaid, null!, "pos", "cashier", 10m, "YAQR1", order);
        Assert.Equal(PaymentStatus.VOIDED, client.Rollback(unpaid).Data!.PaymentStatus);

        await client.SendClientInfo("8 912 345-67-89", "guest@example.com", "C1");
        var resolved = host.Server.Resolved.Single();
        // The phone goes out in +7 form, although it was given with a leading 8 and separators.
        Assert.Equal(("+79123456789", "guest@example.com", "C1"), ((string)resolved["phone"]!, (string)resolved["email"]!, (string)resolved["code"]!));
        // Reading the order here makes the server settle it: session "q1" holds "YAQR1", which
        // matches the order's payload, and 100 does not exceed the balance of 1000, so the order
        // becomes CAPTURED.
        Assert.StartsWith($"\"POST\" {host.Url}api/merchant/cash-register/v1/cpqr/start-session \"OK\" ", host.Logs.First());
    }

    [Fact]
    public void WrongApiKeyGivesTheEnvelopeWithHttpCode()
    {
        using var host = new Host();
        // The server expects "key". Changing the configuration after the host is built is enough,
        // because the client reads it on each call.
        host.Configuration.AuthorizationToken = "wrong";

        var response = host.Get<IYPayClient>().CheckStatus("any");

        Assert.Equal((Status.FAIL, ReasonCode.MERCHANT_AUTH_ERROR, 401), (response.Status, response.ReasonCode, response.StatusCode));
    }

    [Theory]
    [InlineData("", "soft")]
    [InlineData("key", "")]
    public void StartSessionWithAnEmptyTokenSendsNothing(string authorizationToken, string softwareAuthorization)
    {
        using var host = new Host();
        host.Configuration.AuthorizationToken    = authorizationToken;
        host.Configuration.SoftwareAuthorization = softwareAuthorization;

        // With either credential empty, StartSession gives null and no request reaches the server.
        Assert.Null(host.Get<IYPayClient>().StartSession("q1", "YAQR1"));
        Assert.Empty(host.Server.Requests);
    }

    [Fact]
    public async System.Threading.Tasks.Task NoServerGivesNullAndAChangedServerTakesEffectOnTheNextCall()
    {
        using var host = new Host();
        host.Configuration.Server = Host.FreeUrl();
        var client = host.Get<IYPayClient>();

        // With nothing listening, SendClientInfo throws, while CheckStatus gives null instead.
        await Assert.ThrowsAnyAsync<Exception>(() => client.SendClientInfo("9123456789", "guest@example.com"));
        Assert.Null(client.CheckStatus("any"));

        host.Configuration.Server = host.Url;
        Assert.Equal(ReasonCode.ORDER_NOT_FOUND, client.CheckStatus("any").ReasonCode);
        // Only the call made after the address was corrected reached the server, so it logged
        // exactly one request.
        Assert.Single(host.Server.Requests);
    }
}

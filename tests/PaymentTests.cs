/*
 * Tests IYPayPayment and the payment processor end to end against the test server. A scanned order
 * with a started session is captured and then refunded in two parts. An order without a session is
 * rolled back to VOIDED. An amount above the server's balance fails and makes the processor throw.
 * An order without a payload fails before any request. A refund made while the server is
 * unreachable stays pending until the worker sends it, and a refund above what is left is
 * rejected.
 */
using ZallaTix.Sdk.Workers;

namespace ZallaTix.Sdk.Tests;

public class PaymentTests
{
    [Fact]
    public void ScannedOrderIsPaidThenRefundedInTwoParts()
    {
        using var host    = new Host();
        var payment       = host.Get<IYPayPayment>();
        var order         = host.ScannedOrder();
        var transactionId = Guid.NewGuid();

        // The session and the payload match and 100 does not exceed the balance of 1000, so the
        // server captures the order when its status is read.
        var paid = payment.Pay(order, 100m, transactionId, host.Operations);

        Assert.Equal(YandexTransactionStatus.Completed, paid.Status);
        Assert.Equal(YandexTransactionStatus.Completed, payment.Refund(order, 30m, transactionId, host.Operations).Status);
        // The refunds add up to 30 + 70 = 100, the whole amount, so the order ends REFUNDED.
        Assert.Equal(YandexTransactionStatus.Completed, payment.Refund(order, 70m, transactionId, host.Operations).Status);
        Assert.Equal(PaymentStatus.REFUNDED, host.Get<IYPayClient>().CheckStatus(paid.Id).Data!.PaymentStatus);
    }

    [Fact]
    public void OrderWhoseSessionWasNeverStartedIsRolledBack()
    {
        using var host = new Host();

        // Without the payment screen no session is started, so the order never settles and the
        // payment rolls it back; the server then reports VOIDED.
        var transaction = host.Get<IYPayPayment>().Pay(host.ScannedOrder(paymentScreen: false), 100m, Guid.NewGuid(), host.Operations);

        Assert.Equal(YandexTransactionStatus.Rollback, transaction.Status);
        Assert.Equal(PaymentStatus.VOIDED, host.Get<IYPayClient>().CheckStatus(transaction.Id).Data!.PaymentStatus);
    }

    [Fact]
    public void AmountAboveTheBalanceFailsAndTheProcessorThrows()
    {
        // The balance is 100, so paying 150 makes the server mark the order FAILED with
        // NOT_ENOUGH_FUNDS, and the exception message carries both values.
        using var host = new Host(balance: 100m);

        var error = Assert.Throws<PaymentActionFailedException>(() =>
            host.Get<YPayPaymentProcessor>().Pay(150m, host.ScannedOrder(), Guid.NewGuid(), host.Operations));

        Assert.Contains($"{YandexTransactionStatus.Failed}", error.Message);
        Assert.Contains($"{ReasonCode.NOT_ENOUGH_FUNDS}", error.Message);
    }

    [Fact]
    public void OrderWithoutScannedPayloadFailsWithoutRequest()
    {
        using var host = new Host();

        var transaction = host.Get<IYPayPayment>().Pay(new Order(), 100m, Guid.NewGuid(), host.Operations);

        Assert.Equal(YandexTransactionStatus.FailedPaymentToken, transaction.Status);
        Assert.Empty(host.Server.Requests);
    }

    [Fact]
    public void RefundWithTheServiceDownStaysPendingUntilTheWorkerSendsIt()
    {
        using var host    = new Host();
        var payment       = host.Get<IYPayPayment>();
        var order         = host.ScannedOrder();
        var transactionId = Guid.NewGuid();
        var paid          = payment.Pay(order, 100m, transactionId, host.Operations);
        var store         = host.Get<PendingRefundStore>();

        // Pointing at an address where nothing listens makes the refund call fail to connect. The
        // refund comes back as Processing, and one pending refund is stored under the payment's
        // id.
        host.Configuration.Server = Host.FreeUrl();
        Assert.Equal(YandexTransactionStatus.Processing, payment.Refund(order, 100m, transactionId, host.Operations).Status);
        Assert.Single(store.GetAll(), refund => refund.TransactionId == paid.Id);

        host.Configuration.Server = host.Url;
        // With the address restored, a single worker pass sends the stored refund and empties the
        // store.
        host.Get<RefundWorker>().RunOnce();

        Assert.Empty(store.GetAll());
        Assert.Equal(PaymentStatus.REFUNDED, host.Get<IYPayClient>().CheckStatus(paid.Id).Data!.PaymentStatus);
    }

    [Fact]
    public void RefundAboveWhatIsLeftFails()
    {
        using var host    = new Host();
        var order         = host.ScannedOrder();
        var transactionId = Guid.NewGuid();
        host.Get<YPayPaymentProcessor>().Pay(100m, order, transactionId, host.Operations);

        // After capture, 100 − 0 = 100 is left, and 100.01 is above that, so the server answers
        // 400 with INVALID_AMOUNT.
        var refund = host.Get<IYPayPayment>().Refund(order, 100.01m, transactionId, host.Operations);

        Assert.Equal((YandexTransactionStatus.Failed, ReasonCode.INVALID_AMOUNT), (refund.Status, refund.ReasonCode));
    }
}

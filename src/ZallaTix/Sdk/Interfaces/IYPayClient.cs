/*
 * Payment client contract: pay, check status, refund, roll back, start a session, send customer
 * contact details and build transaction ids. Every call returns a Response wrapper synchronously
 * except SendClientInfo, which is a Task.
 */
using System.Threading;
using ZallaTix.Sdk.Models;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using System;

namespace ZallaTix.Sdk.Interfaces
{
	 public interface IYPayClient
	 {
		 Response<PaymentResponse>   Pay(string zallaTixTransactionId, string quickpayId, string posId, string cachierId,
		                                 decimal sum, string cpqrPayload, IOrder order, CancellationToken cancellationToken = default);
		 
		 Response<StatusResponse>    CheckStatus(string zallaTixTransactionId, CancellationToken cancellationToken = default);
		 
		 Response<RefundResponse>    Refund(string zallaTixTransactionId, decimal sum, IOrder order, CancellationToken cancellationToken = default);
		 /// <summary>
		 /// Builds a PendingRefund without sending it; passing the result to the Refund overload
		 /// below performs the refund.
		 /// </summary>
		 PendingRefund               CreatePendingRefund(string transactionId, decimal sum, IOrder order);
		 Response<RefundResponse>    Refund(PendingRefund refund, CancellationToken cancellationToken = default);
		 
		 Response<RollbackResponse>  Rollback(string zallaTixTransactionId, CancellationToken cancellationToken = default);
		 
		 /// <summary>
		 /// code is optional and defaults to null; OrderChangedHandler supplies it only from stored
		 /// client information.
		 /// </summary>
		 System.Threading.Tasks.Task SendClientInfo(string clientPhone, string clientEmail, string  code = null, CancellationToken cancellationToken = default);
		 
		 Response<StartSessionResponse> StartSession(string id, string cpqrPayload, CancellationToken cancellationToken = default);
		 
		 string GetTransactionId(Guid transactionId, Guid orderId);
	 }
}

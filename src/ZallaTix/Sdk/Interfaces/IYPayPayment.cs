/*
 * Payment-level contract: Pay and Refund for an order, sum and transaction Guid, each returning a
 * YandexTransaction, plus a delegate type for validating an external loyalty scan.
 */
using Resto.Front.Api;
using System;
using Resto.Front.Api.Data.Orders;
using ZallaTix.Sdk.Models;

namespace ZallaTix.Sdk.Interfaces
{
	 public delegate bool ExternalLoyaltyValidationSuccess(Guid orderId, string scanValue, IOperationService operationService);
	 public interface IYPayPayment
	 {
		 YandexTransaction Pay(IOrder order, decimal sum, Guid transactionId, IOperationService operationService);
		 YandexTransaction Refund(IOrder order, decimal sum, Guid transactionId, IOperationService operationService);
	 }
}

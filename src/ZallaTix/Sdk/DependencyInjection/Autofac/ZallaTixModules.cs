/*
 * Registers the SDK's screens, payment clients, services, string transformers and refund worker
 * with Autofac. PendingRefundStore, TransformerProcessor and RefundWorker are single instances.
 * Every other registration gets a new instance per dependency.
 */
using Autofac;
using ReactiveUI;
using ZallaTix.Sdk.EventHandlers;
using ZallaTix.Sdk.Extensions;
using ZallaTix.Sdk.Interfaces;
using ZallaTix.Sdk.Models;
using ZallaTix.Sdk.Processors;
using ZallaTix.Sdk.Services;
using ZallaTix.Sdk.Workers;

namespace ZallaTix.Sdk.DependencyInjection.Autofac
{
	 public class ZallaTixModules : Module
	 {
		 protected override void Load(ContainerBuilder builder)
		 {
			 builder.RegisterAssemblyScreens(ThisAssembly);
			 builder.RegisterType<YPayCashRegisterClient>().AsSelf();
			 builder.RegisterType<YPayV1Client>().AsSelf();
			 // One registration serves both the interface and the concrete class, but without
			 // SingleInstance each resolution is a separate object.
			 builder.RegisterType<YPayClientService>().As<IYPayClient>().AsSelf();
			 builder.RegisterType<PendingRefundStore>().AsSelf().SingleInstance();
			 builder.RegisterType<YPayConfigurationProvider>().As<IYPayConfigurationProvider>();
			 
			 builder.RegisterType<YPayService>().As<IYPayService>();
			 builder.RegisterType<YPayPayment>().As<IYPayPayment>();
			 builder.RegisterType<YPayViewService>().As<IYPayViewService>();
			 builder.RegisterType<StringTransformer>().As<IStringTransformer>();
			 // With two IStringTransformer registrations, resolving
			 // IEnumerable<IStringTransformer> yields both, while a single resolution returns the
			 // last registered, CpqrTransformer.
			 builder.RegisterType<CpqrTransformer>().As<IStringTransformer>();
			 builder.RegisterType<TransformerProcessor>().AsSelf().SingleInstance();
			 // With no As clause, Autofac exposes RefundWorker only as its own type.
			 builder.RegisterType<RefundWorker>().SingleInstance();
		 }
	 }
}

/*
 * Registers the SDK's services into Ninject. It first loads the HTTP client module if it is
 * absent. It adds a configuration delegate and a local cache only when the host has not bound
 * them. It then binds the payment clients, services, transformers and workers. Finally it pairs
 * view models with views by name and optionally registers event handlers. RegisterEventHandlers
 * and RegisterScreenChangeHandler must be set before the module is loaded.
 */
using System;
using System.Linq;
using Ninject;
using Ninject.Extensions.Factory;
using Ninject.Modules;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using ReactiveUI;
using ZallaTix.Sdk.EventHandlers;
using ZallaTix.Sdk.Interfaces;
using ZallaTix.Sdk.Models;
using ZallaTix.Sdk.Processors;
using ZallaTix.Sdk.Services;
using ZallaTix.Sdk.Workers;

namespace ZallaTix.Sdk.DependencyInjection.Ninject
{
	 public class ZallaTixModules : NinjectModule
	 {
		 public bool RegisterEventHandlers { get; set; } = true;
		 public bool RegisterScreenChangeHandler { get; set; } = true;
		 public override void Load()
		 {
			 // A NinjectModule's name is its type's full name, so this check stops the HTTP module
			 // from loading twice when the host already did.
			 if (!Kernel.HasModule(typeof(NinjectHttpClientModule).FullName!))
			 {
				 Kernel.Load(new NinjectHttpClientModule());
			 }
			 
			 // The default delegate is a singleton holding the kernel. Each call resolves
			 // YPayConfiguration afresh, so callers see whatever its binding produces at that
			 // moment.
			 if (!Kernel.GetBindings(typeof(Func<YPayConfiguration>)).Any())
			 {
				 Bind<Func<YPayConfiguration>>()
					 .ToMethod(context =>
						 {
							 var kernel = context.Kernel;
							 return () => kernel.Get<YPayConfiguration>();
						 })
					 .InSingletonScope();
			 }
			 
			 Bind<YPayCashRegisterClient>().ToSelf();
			 Bind<YPayV1Client>().ToSelf();
			 // Both service types share one singleton, so IYPayClient and YPayClientService
			 // resolve to the same object.
			 Bind<IYPayClient, YPayClientService>().To<YPayClientService>().InSingletonScope();
			 
			 if (!Kernel.GetBindings(typeof(ILocalCacheService)).Any())
			 {
				 // The parameterless instance method is looked up once, public or not. If it is
				 // missing, loading this module fails with MissingMethodException instead of
				 // failing at first use.
				 var initialize = typeof(LocalCacheService).GetMethod("InitializeDataBase", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, Type.EmptyTypes, null) 
				               ?? throw new MissingMethodException(typeof(LocalCacheService).FullName!, "InitializeDataBase");
				 
				 // Activation runs once for the singleton, so the database is initialized on first
				 // resolution before any caller receives the service.
				 Bind<ILocalCacheService>().To<LocalCacheService>().InSingletonScope()
					                       .OnActivation((service) =>
					                       {
						                       initialize.Invoke(service, null);
					                       });
			 }
			 
			 Bind<PendingRefundStore>().ToSelf().InSingletonScope();
			 
			 Bind<IYPayPayment>().To<YPayPayment>();
			 Bind<IYPayService>().To<YPayService>().InSingletonScope();
			 // Rebind replaces any existing IYPayViewService binding, whether it came from the
			 // host or an earlier module.
			 Rebind<IYPayViewService>().To<YPayViewService>();
			 Bind<IStringTransformer>().To<StringTransformer>();
			 
			 // A second IStringTransformer binding means consumers must request all transformers.
			 // Ninject rejects a single resolution when two bindings match.
			 Bind<IStringTransformer>().To<CpqrTransformer>();
			 Bind<TransformerProcessor>().ToSelf().InSingletonScope();
			 
			 Bind<YPayPaymentProcessor>().ToSelf().InSingletonScope();
			 Bind<RefundWorker>().ToSelf().InSingletonScope();

			var exportedTypes = typeof(ZallaTixModules).Assembly.GetExportedTypes();
			
			 // Every public concrete type ending in "ViewModel" is bound to itself. Its view is
			 // found by replacing "ViewModel" with "View", e.g. PaymentViewModel to PaymentView.
			 // SingleOrDefault throws if two exported types share that view name.
			 foreach (var viewModel in exportedTypes.Where(t => t.IsClass && !t.IsAbstract && t.Name.EndsWith("ViewModel")))
			 {
				 Bind(viewModel).ToSelf();
				 var view = exportedTypes.SingleOrDefault(t => t.IsClass && !t.IsAbstract && t.Name 
				 					  == viewModel.Name.Replace("ViewModel", "View"));

				 if (view is not null)
				 {
					 Bind(typeof(IViewFor<>).MakeGenericType(viewModel))
						 .To(view);
				 }
			 }
			  
			 // Each handler is bound as itself and as IEventsHandler in singleton scope.
			 // ScreenChangeHandler also requires RegisterScreenChangeHandler.
			 if (RegisterEventHandlers)
			 {
				Bind<BarcodeScannedHandler, IEventsHandler>().To<BarcodeScannedHandler>().InSingletonScope();
				Bind<OrderChangedHandler, IEventsHandler>().To<OrderChangedHandler>().InSingletonScope();

				if (RegisterScreenChangeHandler)
				{
					Bind<ScreenChangeHandler, IEventsHandler>().To<ScreenChangeHandler>().InSingletonScope();
				}
			 }
		 }
	 }
}

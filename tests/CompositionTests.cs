/*
 * Checks that the library's dependency-injection modules wire everything together. The Ninject
 * module that Host loads binds the three event handlers, the payment processor and the refund
 * worker, and it binds no handler when handler registration is off. The Autofac module, given a
 * logger, cache, data service, configuration and HTTP client factory registered by hand, resolves
 * the client, the payment service and a configuration provider.
 */
using Autofac;
using Clients.General.HttpClient;
using Clients.General.HttpClient.Interfaces;
using Clients.General.HttpClient.Models.Configurations;
using Serilog;
using ZallaTix.Sdk.DelegatingHandlers;
using ZallaTix.Sdk.DependencyInjection.Autofac;
using ZallaTix.Sdk.Workers;

namespace ZallaTix.Sdk.Tests;

public class CompositionTests
{
    [Fact]
    public void NinjectModuleJoinsTheHandlersProcessorAndWorker()
    {
        using var host = new Host();

        // The handler types are sorted by name, so the test does not depend on the order in which
        // they were bound.
        Assert.Equal(new[] { typeof(BarcodeScannedHandler), typeof(OrderChangedHandler), typeof(ScreenChangeHandler) },
                     host.Kernel.GetAll<IEventsHandler>().Select(h => h.GetType()).OrderBy(t => t.Name));
        Assert.NotNull(host.Get<YPayPaymentProcessor>());
        Assert.NotNull(host.Get<RefundWorker>());
    }

    [Fact]
    public void WithoutEventHandlersNoHandlerIsBound()
    {
        using var host = new Host(registerEventHandlers: false);

        Assert.Empty(host.Kernel.GetAll<IEventsHandler>());
    }

    [Fact]
    public void AutofacModuleResolvesTheClientPaymentAndConfiguration()
    {
        var configuration = new YPayConfiguration { Server = "http://127.0.0.1:1/" };
        var logger        = new LoggerConfiguration().CreateLogger();
        var cache         = new LocalCacheService();
        cache.InitializeDataBase();
        var builder = new ContainerBuilder();
        builder.RegisterModule<ZallaTixModules>();
        builder.RegisterInstance<ILogger>(logger);
        builder.RegisterInstance<ILocalCacheService>(cache);
        builder.RegisterType<ExternalDataService>().As<IExternalDataService>();
        // The registration is a lambda over the local variable, so every resolution reads whatever
        // the variable holds then. The assertion below therefore expects the provider to see the
        // configuration assigned after it was resolved.
        builder.Register(_ => configuration);
        builder.RegisterInstance<IGenericHttpClient.Factory>(options =>
            new GenericHttpClient(options, new SerializeService(new JsonConvertOptions()), new LoggerMessageHandler(logger)));

        using var container = builder.Build();

        Assert.IsType<YPayClientService>(container.Resolve<IYPayClient>());
        Assert.IsType<YPayPayment>(container.Resolve<IYPayPayment>());
        var provider = container.Resolve<IYPayConfigurationProvider>();
        configuration = new YPayConfiguration { Server = "http://127.0.0.1:2/" };
        Assert.Equal("http://127.0.0.1:2/", provider.Current.Server);
    }
}

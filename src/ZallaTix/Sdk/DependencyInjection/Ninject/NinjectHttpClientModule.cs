/*
 * Binds the generic HTTP client stack into Ninject: options, JSON settings, a client factory, the
 * client, a serializer and the logging handler. HttpClientOptions and JsonConvertOptions must be
 * set before the kernel loads this module. HttpClientOptions is bound only when given. JSON
 * options fall back to compact output that omits nulls.
 */
using System.Net.Http;
using Clients.General.HttpClient;
using Clients.General.HttpClient.Interfaces;
using Clients.General.HttpClient.Models.Configurations;
using Ninject;
using Ninject.Extensions.Factory;
using Ninject.Modules;
using Newtonsoft.Json;
using ZallaTix.Sdk.DelegatingHandlers;

namespace ZallaTix.Sdk.DependencyInjection.Ninject
{
    public class NinjectHttpClientModule : NinjectModule
    {
        public HttpClientOptions HttpClientOptions { get; set; }
        public JsonConvertOptions JsonConvertOptions { get; set; }

        public override void Load()
        {
            if (HttpClientOptions != null)
            {
                Bind<HttpClientOptions>().ToConstant(HttpClientOptions);
            }

            // The property is read on first resolution, not during Load, and singleton scope then
            // keeps that instance. Without a value, JSON output has no indentation and drops null
            // members.
            Bind<JsonConvertOptions>().ToMethod(_ => JsonConvertOptions ?? new JsonConvertOptions
                                          {
                                              Formatting       = Formatting.None,
                                              NullValueHandling = NullValueHandling.Ignore
                                          })
                                      .InSingletonScope();

            // ToFactory generates a proxy whose Create method resolves a GenericHttpClient from
            // the kernel.
            Bind<IGenericHttpClientFactory>().ToFactory();
            Bind<IGenericHttpClient>().To<GenericHttpClient>().InTransientScope();
            Bind<ISerializeService>().To<SerializeService>().InTransientScope();
            
            // Exposes the same factory as the IGenericHttpClient.Factory delegate, so consumers
            // may depend on either form; each resolution of the delegate looks up the factory
            // again.
            Bind<IGenericHttpClient.Factory>().ToMethod(ctx =>
            {
                var factory = ctx.Kernel.Get<IGenericHttpClientFactory>();
        
                return options => factory.Create(options);
            });
            
            // Transient, so each resolution gets a new handler. It is also the HttpMessageHandler
            // that GenericHttpClient sends through, so every request is logged.
            Bind<LoggerMessageHandler, HttpMessageHandler>().To<LoggerMessageHandler>().InTransientScope();
        }
    }
}

/*
 * Builds the test host. It starts the test YPay server on a free loopback port with the
 * credentials "key" and "soft". It binds the host service fakes, a mutable configuration and a
 * logger that writes into Logs into a Ninject kernel, then loads the library's module. The global
 * usings serve every test file, and the assembly attribute runs the tests one at a time.
 */
global using System;
global using System.Collections.Generic;
global using System.Linq;
global using System.Threading;
global using Ninject;
global using Plugin.Sdk.Interfaces;
global using Plugin.Sdk.Services;
global using Resto.Front.Api;
global using Resto.Front.Api.Data.Orders;
global using Xunit;
global using ZallaTix.Sdk.Enums;
global using ZallaTix.Sdk.EventHandlers;
global using ZallaTix.Sdk.Interfaces;
global using ZallaTix.Sdk.Models;
global using ZallaTix.Sdk.Processors;
global using ZallaTix.Sdk.Services;
using System.Net;
using System.Net.Sockets;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using YPayServer;
using ZallaTix.Sdk.DependencyInjection.Ninject;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZallaTix.Sdk.Tests;

/// <summary>
/// The host's part: the payment service stand-in on a free local port, the host stand-ins, and a
/// kernel that loads the library's Ninject module as a plug-in does.
/// </summary>
public sealed class Host : IDisposable, ILogEventSink
{
    /// <summary>
    /// Field initializers run before the constructor body, so the server and the configuration both
    /// get this address.
    /// </summary>
    public readonly string Url = FreeUrl();
    public readonly Server Server;
    public readonly OperationService Operations = new();
    public readonly NotificationService Notifications = new();
    public readonly ViewManager Views = new();
    public readonly ExternalDataService Data = new();
    public readonly List<string> Logs = new();
    public readonly YPayConfiguration Configuration;
    public readonly StandardKernel Kernel = new();

    public Host(decimal balance = 1000m, bool registerEventHandlers = true)
    {
        Server = new Server(Url, "key", "soft", balance);
        Server.Start();
        // The tokens match what the server checks; tests overwrite these fields to cause auth or
        // connection failures.
        Configuration = new YPayConfiguration { Server = Url, AuthorizationToken = "key", SoftwareAuthorization = "soft" };
        // The host is its own Serilog sink, so every rendered message lands in Logs.
        Kernel.Bind<ILogger>().ToConstant(new LoggerConfiguration().WriteTo.Sink(this).CreateLogger());
        Kernel.Bind<IOperationService>().ToConstant(Operations);
        Kernel.Bind<INotificationService>().ToConstant(Notifications);
        Kernel.Bind<IExternalDataService>().ToConstant(Data);
        Kernel.Bind<YPayConfiguration>().ToConstant(Configuration);
        Kernel.Load(new ZallaTixModules { RegisterEventHandlers = registerEventHandlers });
        // Resolving every handler creates them now. The handler tests only raise notifications and
        // never resolve a handler themselves, so the handlers must already exist by then.
        Kernel.GetAll<IEventsHandler>().ToList();
    }

    public T Get<T>() => Kernel.Get<T>();

    /// <summary>An address where nothing listens.</summary>
    public static string FreeUrl()
    {
        // Port 0 lets the OS choose an unused port. The listener is stopped at once, so
        // connections to the returned address are refused.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://127.0.0.1:{port}/";
    }

    /// <summary>An order scanned with a fresh CPQR; with the payment screen opened, its session is started.</summary>
    public Order ScannedOrder(bool paymentScreen = true)
    {
        var order = new Order();
        // A new GUID in every payload keeps the scanned orders' payloads distinct.
        Notifications.RaiseBarcodeScanned(order, "YAQR" + Guid.NewGuid().ToString("N"));
        if (paymentScreen)
        {
            Notifications.RaiseNavigatingToPaymentScreen(order, Operations, Views);
        }

        return order;
    }

    public static void WaitFor(Func<bool> condition)
    {
        // It checks at most 50 times with 100 ms between checks, about 5 s, and returns quietly on
        // timeout, so the caller's own assertions report the failure.
        for (var wait = 0; wait < 50 && !condition(); wait++)
        {
            Thread.Sleep(100);
        }
    }

    public void Emit(LogEvent logEvent)
    {
        // Events can come from background handler threads, so adding to Logs is done under a lock.
        lock (Logs) Logs.Add(logEvent.RenderMessage());
    }

    public void Dispose()
    {
        Kernel.Dispose();
        Server.Dispose();
    }
}

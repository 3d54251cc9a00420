/*
 * Exposes YPay configuration through an interface; Current calls the supplied factory on every
 * read, so nothing is cached between reads.
 */
using System;
using ZallaTix.Sdk.Models;

namespace ZallaTix.Sdk.DependencyInjection.Autofac;

public interface IYPayConfigurationProvider
{
    YPayConfiguration Current { get; }
}

internal sealed class YPayConfigurationProvider : IYPayConfigurationProvider
{
    private readonly Func<YPayConfiguration> _factory;

    public YPayConfigurationProvider(Func<YPayConfiguration> factory)
    {
        _factory = factory;
    }
    
    public YPayConfiguration Current => _factory.Invoke();
}

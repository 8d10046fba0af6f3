// Stand-in for the maker's service hosting abstractions, over Microsoft.Extensions.Hosting.
using Braroro.Elvovia.Libs.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;

/// <summary>
/// A background service run by the host; subclasses implement ExecuteAsync.
/// </summary>
public abstract class HostedServiceBase : BackgroundService
{
}

public static class ServiceRegistration
{
    /// <summary>
    /// Registers T as a hosted service, started and stopped by the host.
    /// </summary>
    public static void RegisterService<T>(this DependencyFactoryBase factory) where T : class, IHostedService
    {
        factory.Services.AddHostedService<T>();
    }
}

// Stand-in for the maker's microservice chassis: a Microsoft.Extensions.Hosting host with the
// factory's registrations and the platform's services.
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Omnia.AlarmManagerClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Braroro.Elvovia.TC.Libs.MicroserviceChassis;

public static class ServiceProgram
{
    /// <summary>
    /// Runs the service until it is stopped (Ctrl+C).
    /// </summary>
    public static async Task Main(DependencyFactoryBase factory)
    {
        await BuildHost(factory).RunAsync();
    }

    /// <summary>
    /// Builds the host: appsettings.json from the program's own folder and environment variables,
    /// the factory's registrations and the platform's services.
    /// </summary>
    public static IHost BuildHost(DependencyFactoryBase factory)
    {
        var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { ContentRootPath = AppContext.BaseDirectory });
        foreach (var registration in factory.Services)
        {
            builder.Services.Add(registration);
        }

        builder.Services.AddSingleton<IJsonSerializer, DefaultJsonSerializer>();
        builder.Services.AddSingleton<IMessageBroker, ConsoleMessageBroker>();
        builder.Services.AddSingleton<IAlarmManagerClient, BrokerAlarmManagerClient>();
        builder.Services.AddSingleton(_ => new HttpClient());

        var host = builder.Build();
        Logger.Use(host.Services.GetRequiredService<ILoggerFactory>());
        return host;
    }
}

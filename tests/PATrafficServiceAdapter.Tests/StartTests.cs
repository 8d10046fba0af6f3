/*
 * Builds the host from DependencyFactory's single instance through ServiceProgram.BuildHost,
 * without starting it, and checks that its hosted services include both MeasurementTask and
 * TaskDiagnostic.
 */
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Tests;

public class StartTests
{
    [Fact]
    public void HostFromTheFactoryCreatesBothTasks()
    {
        using var host = ServiceProgram.BuildHost(DependencyFactory.Instance);

        var services = host.Services.GetServices<IHostedService>().ToList();

        Assert.Contains(services, service => service is MeasurementTask);
        Assert.Contains(services, service => service is TaskDiagnostic);
    }
}

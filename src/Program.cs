using Braroro.Elvovia.TC.Libs.MicroserviceChassis;

namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter;

/// <summary>
/// Entry point for the Traffic Sensor Service Adapter console application.
/// </summary>
public static class Program
{
    /// <summary>
    /// The main entry point for the Microservice application.
    /// </summary>
    public static async Task Main()
    {
        // The chassis hosts the service. It is given the shared factory instance, so every
        // registration above is in place when services start.
        await ServiceProgram.Main(DependencyFactory.Instance);
    }
}

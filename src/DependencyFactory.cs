using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Client;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Config;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Tasks;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.WorkerCache;

namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter;
/// <summary>
/// Dependency Factory for Traffic Sensor Service Adapter worker service.
/// </summary>
public class DependencyFactory : DependencyFactoryBase<DependencyFactory>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DependencyFactory"/> class and registers all types.
    /// </summary>
    protected DependencyFactory() : base() { }

    /// <summary>
    /// Called by the base class DependencyFactoryBase during singleton instance construction. Overrides base
    /// implementation of the method.
    /// </summary>
    protected override void OnInitialize()
    {
        // Config registration
        this.RegisterConfig<ITrafficSensorConfig, TrafficSensorConfig>();
        // Each configuration interface is bound to its concrete class here, so the measurement
        // task, client and caches can receive their settings through the container instead of
        // reading configuration themselves.
        this.RegisterConfig<IMeasurementTaskConfig, MeasurementTaskConfig>();
        // Detector cache settings are registered before the cache type itself, so they are
        // available when the container builds the cache.
        this.RegisterConfig<IDetectorsCacheConfig, DetectorsCacheConfig>();
        this.RegisterConfig<ITaskDiagnosticConfig, TaskDiagnosticConfig>();

        // Register services
        this.RegisterService<MeasurementTask>();
        this.RegisterService<TaskDiagnostic>();

        // Register Traffic Sensor client
        RegisterType<ITrafficSensorClient, TrafficSensorClient>();

        // Register detectors cache
        RegisterType<IDetectorsCache, DetectorsCache>();

        // Register alarm cache
        RegisterType<IAlarmCache, AlarmCache>();
    }
}

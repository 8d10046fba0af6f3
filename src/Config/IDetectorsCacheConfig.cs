namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Config;

/// <summary>
/// Configuration contract for detector cache behavior and acquiring.
/// </summary>
public interface IDetectorsCacheConfig {
    /// <summary>
    /// Gets a value indicating whether the local asset cache is enabled.
    /// </summary>
    bool EnableAdapterCache { get; }

    /// <summary>
    /// Gets the device type used in local cache for detection unit.
    /// </summary>
    string DeviceType { get; }

    /// <summary>
    /// Gets the system UID.
    /// </summary>
    string SystemUID { get; }
}

namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Config;

/// <summary>
/// Configuration contract for traffic sensor service.
/// </summary>
public interface ITrafficSensorConfig {
    /// <summary>
    /// Gets basic url of rest api to access to sensor data.
    /// </summary>
    string BaseUrl { get; }

    /// <summary>
    /// Get the path of rest api to get the traffic statistics (inderlying baseurl).
    /// </summary>
    string TrafficDataPath { get; }

    /// <summary>
    /// Get the number of iterations of missing data with the same timestamp each 10 seconds to raise an warning alarm
    /// </summary>
    int MissingDataCyclesThreshold { get; }

    /// <summary>
    /// Gets the url to obtain the security token.
    /// </summary>
    string TokenUrl { get; }

    /// <summary>
    /// Gets the client identifier to obtain the security token.
    /// </summary>
    string ClientId { get; }
    
    /// <summary>
    /// Gets the client secret to obtain the security token.
    /// </summary>
    string ClientSecret { get; }
}

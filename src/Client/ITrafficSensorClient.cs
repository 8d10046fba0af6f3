namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Client;

using System;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Models;

/// <summary>
/// Client contract to query traffic sensor diagnostics data from an external API.
/// </summary>
public interface ITrafficSensorClient {
    /// <summary>
    /// Retrieves diagnostics data from the sensor API within the given time range.
    /// </summary>
    /// <param name="fromDate">Inclusive start of the time window (UTC).</param>
    /// <param name="toDate">Inclusive end of the time window (UTC).</param>
    /// <param name="cancellationToken">Token to observe for cancellation.</param>
    /// <returns>A response containing a collection of diagnostics entries.</returns>
    Task<TrafficDataResponse> GetTrafficDataAsync(DateTime fromDate, DateTime toDate, CancellationToken cancellationToken);
}

namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Tasks;

using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Client;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Config;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.WorkerCache;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Omnia.AlarmManagerClient;

/// <summary>
/// Hosted background task that collects diagnostic statuses from the sensor API,
/// maps them to <see cref="Asset"/> entities, and publishes only status changes in a deferred batch.
/// </summary>
public class TaskDiagnostic : HostedServiceBase {
    /// <summary>
    /// Polled once per cycle over a window of StoreTimerInterval minutes ending at the current UTC
    /// time.
    /// </summary>
    private readonly ITrafficSensorClient sensorClient;
    private readonly IDetectorsCache detectorsCache;
    private readonly IMessageBroker messageBroker;
    private readonly IAlarmManagerClient alarmManagerClient;
    private readonly ITaskDiagnosticConfig config;
    /// <summary>
    /// Pending statuses keyed by asset UID, so an asset has at most one entry between flushes. It
    /// is concurrent because timer callbacks can overlap when a cycle outlasts the period.
    /// </summary>
    private readonly ConcurrentDictionary<string, DiagnosticStatus> assetDiagnostics = new ConcurrentDictionary<string, DiagnosticStatus>();
    private System.Threading.Timer? statusTimer;

    /// <summary>
    /// Initializes the diagnostics background task with required dependencies and configuration.
    /// </summary>
    /// <param name="sensorClient">Client to fetch diagnostics from the sensor API.</param>
    /// <param name="messageBroker">Message broker used to publish diagnostic statuses.</param>
    /// <param name="alarmManagerClient">Client for alarms</param>
    /// <param name="detectorsCache">Cache service for retrieving tunnel and unit mappings.</param>
    /// <param name="config">Configuration options for diagnostics (queue names, intervals, and limits).</param>
    /// <exception cref="ArgumentNullException">Thrown when any required dependency is <c>null</c>.</exception>
    public TaskDiagnostic(ITrafficSensorClient sensorClient, IMessageBroker messageBroker, IAlarmManagerClient alarmManagerClient, IDetectorsCache detectorsCache, ITaskDiagnosticConfig config) {
        this.sensorClient = sensorClient ?? throw new ArgumentNullException(nameof(sensorClient));
        this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
        this.alarmManagerClient = alarmManagerClient ?? throw new ArgumentNullException(nameof(alarmManagerClient));
        this.detectorsCache = detectorsCache ?? throw new ArgumentNullException(nameof(detectorsCache));
        this.config = config ?? throw new ArgumentNullException(nameof(config));
    }

    /// <summary>
    /// Starts the periodic diagnostics collection.
    /// </summary>
    /// <param name="cancellationToken">Token to observe for shutdown requests.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    protected override Task ExecuteAsync(CancellationToken cancellationToken) {
        // When disabled no timer is created, so nothing is collected or published.
        if (!this.config.Enabled) {
            return Task.CompletedTask;
        }

        // Due time zero runs the first cycle at once, then every StoreTimerInterval minutes. The
        // async lambda is fire-and-forget for the timer, so CollectAndSendAsync must catch its own
        // exceptions.
        this.statusTimer = new System.Threading.Timer(async (object? state) => {
            await CollectAndSendAsync(cancellationToken);
        },
        null,
        TimeSpan.Zero,
        TimeSpan.FromMinutes(this.config.StoreTimerInterval));
        // Stopping the service disposes the timer, so no cycle starts after shutdown.
        cancellationToken.Register(() => this.statusTimer.Dispose());

        return Task.CompletedTask;
    }
    /// <summary>
    /// Collects diagnostics for detection units within the last window, 
    /// processes and updates their statuses internally.
    /// </summary>
    /// <param name="ct">Cancellation token to stop the operation.</param>
    /// <returns>Task representing the asynchronous operation.</returns>
    private async Task CollectAndSendAsync(CancellationToken ct) {
        try {
            var now = Clock.Now.ToUniversalTime();
            // The window length equals the timer period, so consecutive windows abut. With an
            // interval of 5, a run at 10:05 queries 10:00 to 10:05.
            var from = now.AddMinutes(-this.config.StoreTimerInterval);
            var result = await this.sensorClient.GetTrafficDataAsync(from, now, ct);
            var collectedDiagnostics = new List<DiagnosticStatus>();
            // A null response or null data list still leads to a flush of anything pending.
            if (result?.TrafficData != null) {
                foreach (var item in result.TrafficData) {
                    // The device number is matched as a string against the unit's external id.
                    // Devices with no cached unit are skipped.
                    var unit = this.detectorsCache.GetDetectionUnitByExternalId(item.Device.ToString());
                    if (unit == null) {
                        continue;
                    }

                    // Any unit that reported in the window is recorded with status 1.
                    int status = 1;
                    BuildDiagnosticStatus(unit, status, collectedDiagnostics);
                }
            }

            // Filter just changes...
            this.UpdateAssetDiagnostics(collectedDiagnostics);

            // Send cached diagnostic collections (just changes)
            this.SendAllCachedStatuses();
        } catch (Exception exc) {
            // One log entry per failed cycle. The next tick retries with a new window.
            Logger.Error(exc, "Error in diagnostic collection cycle.");
        }
    }

    /// <summary>
    /// Merges the collected diagnostics into the pending statuses kept in memory.
    /// </summary>
    private void UpdateAssetDiagnostics(List<DiagnosticStatus> collected) {
        foreach (var status in collected) {
            // A new key is added as is. For an existing key the stored entry is kept unless the
            // new status is 0, or it differs from the stored one and equals STATUS_ERROR. In those
            // cases the new entry replaces it.
            this.assetDiagnostics.AddOrUpdate(
                status.AssociatedAsset,
                status,
                (key, existing) =>
                    (status.Status == existing.Status
                        || status.Status != (int)AssetStatus.STATUS_ERROR)
                        && status.Status != 0
                        ? existing
                        : status
            );
        }
    }

    /// <summary>
    /// Flushes accumulated diagnostics and publishes them as a batch to the messaging bus.
    /// </summary>
    private void SendAllCachedStatuses() {
        if (this.assetDiagnostics.IsEmpty) {
            return;
        }

        // Snapshot the values so the batch, the log lines and the clear all use the same set.
        var statuses = this.assetDiagnostics.Values.ToList();
        var batch = new DiagnosticStatusCollection(statuses);
        // If Send throws, Clear below is skipped and the statuses stay pending for the next cycle.
        this.messageBroker.Send(this.config.DiagnosticStatusQueue, batch);
        foreach (var status in statuses) {
            // The result is dereferenced without a null check, so every published UID must resolve
            // in the cache.
            var asset = this.detectorsCache.GetDeviceByUID(status.AssociatedAsset);
            Logger.Info($"[Diagnostic] Device {asset.Description}({status.AssociatedAsset}) => Status {status.Status} at {status.StatusTime}");
        }

        // Removing only the sent entries means the next batch holds the entries added after the
        // snapshot, including those of an overlapping cycle.
        foreach (var status in statuses) {
            this.assetDiagnostics.TryRemove(new KeyValuePair<string, DiagnosticStatus>(status.AssociatedAsset, status));
        }
    }

    /// <summary>
    /// Builds a <see cref="DiagnosticStatus"/> if it does not already exist in the pending collection.
    /// </summary>
    /// <param name="asset">The asset for which to build the diagnostic.</param>
    /// <param name="status">Status code.</param>
    /// <param name="col">Pending status collection being built for this cycle.</param>
    /// <returns>The new or existing diagnostic status.</returns>
    private DiagnosticStatus BuildDiagnosticStatus(Asset asset, int status, List<DiagnosticStatus> col) {
        // A unit can appear several times in one response. Only the first occurrence creates a
        // status, so each asset is in the list once per cycle.
        if (col.Any(s => s.AssociatedAsset == asset.Uid)) {
            return col.First(s => s.AssociatedAsset == asset.Uid);
        }

        // Both timestamps are the build time, not the sensor's record time.
        var item = new DiagnosticStatus {
            AssociatedAsset = asset.Uid,
            Status = status,
            LastUpdateTime = Clock.Now.ToUniversalTime(),
            StatusTime = Clock.Now.ToUniversalTime(),
            Parameters = new List<Parameter>()
        };

        col.Add(item);
        return item;
    }
}

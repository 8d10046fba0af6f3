namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.WorkerCache;

using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.DataModels;

/// <summary>
/// Service that caches and flushes system alarms batch.
/// </summary>
public interface IAlarmCache {
    /// <summary>
    /// Sets alarms to be used on processing step.
    /// </summary>
    void SetAlarm(Alarm alarm);

    /// <summary>
    /// Sets alarms to be used on processing step.
    /// </summary>
    void SetAlarms(IEnumerable<Alarm> alarms);

    /// <summary>
    /// Gets system alarms.
    /// </summary>
    IEnumerable<Alarm> GetAllCurrentAlarms();

    /// <summary>
    /// Clear all alarms after processing an batch.
    /// </summary>
    void Clear();

    /// <summary>
    /// Flush alarms to persistence.
    /// </summary>
    void Flush(string AlarmsOutcomingQueue);
}

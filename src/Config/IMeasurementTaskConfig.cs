namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Config;

using Braroro.Elvovia.TC.Libs.Abstractions.Util;

/// <summary>
/// Configuration contract for the traffic measurement task.
/// </summary>
public interface IMeasurementTaskConfig {
    /// <summary>
    /// Gets a value indicating whether the task is enabled.
    /// </summary>
    bool Enabled { get; }
    
    /// <summary>
    /// Gets the aggregation window duration in seconds used during measurement processing.
    /// </summary>
    int IntervalAggregateData { get; }
    
    /// <summary>
    /// Gets the timer configuration applied to the measurement task execution.
    /// </summary>
    TimerOptions Timer { get; }

    /// <summary>
    /// Gets a value indicating whether samples are logged.
    /// </summary>
    bool LogTpoicSample { get; }

    /// <summary>
    /// Gets the name of the outcoming message queue to which measurement results are published.
    /// </summary>
    string OutcomingQueue { get; }

	/// <summary>
    /// Gets the name of the outcoming message queue to which alarm events are published.
    /// </summary>
    string AlarmsOutcomingQueue { get; }
    /// <summary>
    /// Gets the recovery waiting time.
    /// </summary>
    int RecoveryTimerInterval { get; }
}

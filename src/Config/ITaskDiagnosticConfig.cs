namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Config;

/// <summary>
/// Configuration contract for the diagnostics task.
/// </summary>
public interface ITaskDiagnosticConfig {
    /// <summary>
    /// Gets a value indicating whether the task is enabled.
    /// </summary>
    bool Enabled { get; }

    /// <summary>
    /// Gets a value indicating whether the local asset cache is enabled.
    /// </summary>
    bool EnableAdapterCache { get; }

    /// <summary>
    /// Gets the timer configuration applied to the diagnostics task execution.
    /// </summary>
    Libs.Abstractions.Util.TimerOptions Timer { get; }

    /// <summary>
    /// Gets the name of the outgoing queue for alarm messages.
    /// </summary>
    string AlarmQueue { get; }

    /// <summary>
    /// Gets the name of the outgoing queue for diagnostic status messages.
    /// </summary>
    string DiagnosticStatusQueue { get; }

    /// <summary>
    /// Gets the maximum number of attempts allowed before circuit/backoff logic applies.
    /// </summary>
    int MaxNumberOfTries { get; }
    /// <summary>
    /// Gets the recovery waiting time.
    /// </summary>
    int RecoveryTimerInterval { get; }

    /// <summary>
    /// Retrieve timer interval to get data from sensor Rest API (in minutes)
    /// </summary>
    int StoreTimerInterval { get; }
}

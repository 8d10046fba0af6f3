/*
 * Holds the DiagnosticTask configuration section as plain settable properties with no validation,
 * so anything left unset reads as its type default: zero for the intervals and try count, false
 * for the flags, null otherwise.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Config
{
    [ConfigSection("DiagnosticTask")]
    public class TaskDiagnosticConfig : ITaskDiagnosticConfig
    {
        public bool        Enabled { get; set; }
        public bool EnableAdapterCache { get;     set; }
        public TimerOptions Timer { get; set; }
        public string      DiagnosticStatusQueue { get; set; }
        public string      AlarmQueue { get;           set; }
        public int         MaxNumberOfTries { get;     set; }
        public int         RecoveryTimerInterval { get; set; }
        public int         StoreTimerInterval { get;   set; }
    }
}

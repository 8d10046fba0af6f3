/*
 * Holds the TaskMeasurement configuration section as plain settable properties: an enable switch,
 * two interval values, timer options, two outgoing queue names and one more flag, with no
 * validation here.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Config
{
    [ConfigSection("TaskMeasurement")]
    public class MeasurementTaskConfig : IMeasurementTaskConfig
    {
        public bool        Enabled {  get; set; }
        public int         IntervalAggregateData { get; set; }
        public TimerOptions Timer { get; set; }
        public string      OutcomingQueue { get; set; }
        public bool        LogTpoicSample { get; set; }
        public int         RecoveryTimerInterval { get; set; }
        public string      AlarmsOutcomingQueue { get;     set; }
    }
}

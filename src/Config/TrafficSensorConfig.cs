/*
 * Holds the sensor's base address and traffic data path, the token endpoint with its client id and
 * secret, and the number of cycles without data that the adapter allows.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Config
{
    /// <summary>
    /// Bound from the "TrafficSensor" configuration section.
    /// </summary>
    [ConfigSection("TrafficSensor")]
    public class TrafficSensorConfig : ITrafficSensorConfig
    {
        public string BaseUrl { get; set; }
        public string TrafficDataPath { get; set; }
        public int    MissingDataCyclesThreshold { get; set; }
        public string TokenUrl { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
    }
}

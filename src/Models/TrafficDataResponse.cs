/*
 * Describes the JSON body of a traffic data response for System.Text.Json to fill: a list of
 * measure sets plus a links object, where each set ties a device, lane, period and two timestamps
 * to one aggregated measure and a list of classified measures.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Models
{
    public class TrafficDataResponse
    {
        /// <summary>
        ///     Lista dei measures
        /// </summary>
        [JsonPropertyName("trafficData")]
        public List<TrafficMeasuresSet> TrafficData { get; set; }

        /// <summary>
        ///     Eventuali link di paginazione o base
        /// </summary>
        [JsonPropertyName("links")] public TrafficLinks Links { get; set; }
    }

    public class TrafficMeasuresSet
    {
        [JsonPropertyName("device")] public int Device { get; set; }

        [JsonPropertyName("description")] public string Description { get; set; }

        [JsonPropertyName("lane")] public int Lane { get; set; }

        [JsonPropertyName("period")] public int Period { get; set; }

        /// <summary>
        /// System.Text.Json reads DateTime only from ISO 8601 text, so any other format fails
        /// deserialization with a JsonException.
        /// </summary>
        [JsonPropertyName("timestamp")] public DateTime Timestamp { get; set; }

        [JsonPropertyName("transmissionTime")] public DateTime TransmissionTime { get; set; }

        [JsonPropertyName("aggregatedMeasure")]
        public AggregatedTrafficMeasure AggregatedMeasure { get; set; }

        [JsonPropertyName("classifiedMeasures")]
        public List<ClassifiedTrafficMeasures> ClassifiedMeasures { get; set; }
    }
}

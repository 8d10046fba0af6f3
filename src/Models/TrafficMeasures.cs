using System.Text.Json.Serialization;

namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Models
{
    /// <summary>
    /// Measures of all vehicles of a set.
    /// </summary>
    public class AggregatedTrafficMeasure
    {
        [JsonPropertyName("count")] public int Count { get; set; }

        [JsonPropertyName("speed")] public double Speed { get; set; }

        [JsonPropertyName("occupancyRate")] public double OccupancyRate { get; set; }
    }

    /// <summary>
    /// Measures of one vehicle class of a set.
    /// </summary>
    public class ClassifiedTrafficMeasures
    {
        [JsonPropertyName("count")] public int Count { get; set; }

        [JsonPropertyName("speed")] public double Speed { get; set; }
    }

    /// <summary>
    /// Links of the response; none of them is read.
    /// </summary>
    public class TrafficLinks
    {
    }
}

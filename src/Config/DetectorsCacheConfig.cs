/*
 * Holds the DetectorsCache configuration section: a switch for the adapter cache and two string
 * identifiers, all plain settable properties.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Config
{
    [ConfigSection("DetectorsCache")]
    public class DetectorsCacheConfig : IDetectorsCacheConfig
    {
        public bool EnableAdapterCache { get; set; }
        public string DeviceType       { get; set; }
        public string SystemUID        { get; set; }
    }
}

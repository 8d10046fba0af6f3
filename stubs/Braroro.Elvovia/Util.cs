// Stand-ins for the maker's timer options and clock.
namespace Braroro.Elvovia.TC.Libs.Abstractions.Util
{
    public class TimerOptions
    {
        /// <summary>
        /// Interval in seconds.
        /// </summary>
        public int Interval { get; set; }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions
{
    public static class Clock
    {
        public static DateTime Now => DateTime.Now;
    }
}

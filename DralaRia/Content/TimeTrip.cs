using DralaRia.MiniGames.Definitions;
using DralaRia.Persistence;
using Newtonsoft.Json;

namespace DralaRia.Content
{
    /// <summary>
    /// One trip a time machine can take: the year it lands in, the world, and what there is for
    /// people to see and talk about there.
    /// </summary>
    public sealed class TimeTrip
    {
        public string Id { get; set; }

        /// <summary>A negative year is before Christ, -10000 and earlier is millions of years ago, and 0 is no year.</summary>
        public int Year { get; set; }

        public bool BeforeChrist
        {
            get { return TimeYears.EraOf(Year) == TimeEra.BeforeChrist; }
        }

        public bool MillionsAgo
        {
            get { return TimeYears.EraOf(Year) == TimeEra.MillionsAgo; }
        }

        public string World { get; set; }

        public string PlaceKey { get; set; }

        public string EventKey { get; set; }

        public string StoryKey { get; set; }

        /// <summary>The year's four digits as two pairs: 19 then 89.</summary>
        public string[] Pairs()
        {
            return TimeYears.Pairs(Year);
        }
    }
}

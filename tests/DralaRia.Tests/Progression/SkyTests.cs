/*
 * Tests the day clock and the weather forecast. The clock moves its hour forward from real seconds
 * and can hurry toward a target hour; text, sun and moon positions, day, night and daylight all
 * come from that hour. The forecast moves through clear, cloudy and rain spells from a seed,
 * changing at most once per Advance.
 */
using System.Collections.Generic;
using DralaRia.Progression.Sky;
using Xunit;

namespace DralaRia.Tests.Progression
{
    public class SkyTests
    {
        [Fact]
        public void TheDayRunsAndHurriesTheSunAndMoonAcross()
        {
            var clock = new DayClock();
            // Sixty seconds bring a fresh clock to hour 10.
            clock.Advance(60f);
            Assert.Equal(10f, clock.Hour, 3);

            clock.HurryTo(13f);
            // The hurry reaches 13 within 10 seconds and then stops with the hour exact.
            clock.Advance(10f);
            Assert.False(clock.Hurrying);
            Assert.Equal("13:00", clock.Text);
            // At 13:00 the sun stands at azimuth 180 and 62 degrees up, while the moon is 40
            // degrees below the horizon.
            Assert.Equal(62f, clock.Sun().Elevation, 3);
            Assert.Equal(180f, clock.Sun().Azimuth, 3);
            Assert.Equal(-40f, clock.Moon().Elevation, 3);

            clock.HurryTo(1f);
            clock.Advance(100f);
            Assert.True(clock.IsNight);
            // At 1:00 the moon is 55 degrees up at azimuth 180, and there is no daylight.
            Assert.Equal(55f, clock.Moon().Elevation, 3);
            Assert.Equal(180f, clock.Moon().Azimuth, 3);
            Assert.Equal(0f, clock.Daylight);
        }

        [Fact]
        public void ClockRulesForNightPaceDuskAndBadHours()
        {
            var clock = new DayClock();
            clock.Load(22f);
            // Starting from 22, 30 seconds move the clock one hour.
            clock.Advance(30f);
            Assert.Equal(23f, clock.Hour, 3);

            // A target only a few thousandths ahead does not start a hurry.
            clock.HurryTo(23.005f);
            Assert.False(clock.Hurrying);
            clock.HurryTo(22.9f);
            // 22.9 lies just behind 23, so the distance wraps through midnight to 23.9 hours.
            Assert.Equal(23.9f, clock.HoursUntil(22.9f), 3);

            clock.Load(5.5f);
            // At 5.5 daylight is 0.5.
            Assert.Equal(0.5f, clock.Daylight, 3);
            clock.Load(20.75f);
            // At 20.75 the clock is neither day nor night.
            Assert.False(clock.IsDay || clock.IsNight);
            // A NaN hour resets the clock to StartHour and cancels the hurry.
            clock.Load(float.NaN);
            Assert.Equal(DayClock.StartHour, clock.Hour);
            Assert.False(clock.Hurrying);
        }

        [Fact]
        public void WeatherTurnsFromClearToCloudToRainAndLeavesARainbow()
        {
            // Seed 7 fixes the sequence, so these checks always see the same run.
            var weather = new WeatherForecast(7);
            var spells = new List<Weather> { weather.Now };
            float lastRainEnd = float.MinValue;
            for (int i = 0; i < 4000; i++)
            {
                Weather was = weather.Now;
                // Advance returns true only when the spell changes.
                if (!weather.Advance(0.1f)) continue;
                spells.Add(weather.Now);
                // A new rain starts at least 23 simulated hours after the previous rain ended;
                // each loop step is 0.1 hours.
                if (weather.Now == Weather.Rain) Assert.True(i * 0.1f - lastRainEnd >= 23f);
                // Every rain ends with a rainbow.
                if (was == Weather.Rain) { Assert.True(weather.Rainbow); lastRainEnd = i * 0.1f; }
            }

            Assert.Contains(Weather.Rain, spells);
            for (int i = 1; i < spells.Count; i++)
            {
                // Rain always follows cloud, and clear always gives way to cloud.
                if (spells[i] == Weather.Rain) Assert.Equal(Weather.Cloudy, spells[i - 1]);
                if (spells[i - 1] == Weather.Clear) Assert.Equal(Weather.Cloudy, spells[i]);
            }
        }

        [Fact]
        public void WeatherChangesOncePerAdvanceWhateverTheHours()
        {
            var weather = new WeatherForecast(1);
            // Zero hours never change the weather; a huge step changes it only once, into a fresh
            // cloudy spell that still has time left.
            Assert.False(weather.Advance(0f));
            Assert.True(weather.Advance(1000f));
            Assert.Equal(Weather.Cloudy, weather.Now);
            Assert.True(weather.HoursLeft > 0f);
            Assert.False(weather.Rainbow);
        }
    }
}

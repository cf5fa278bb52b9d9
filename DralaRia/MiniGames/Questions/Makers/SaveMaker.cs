/*
 * Builds one water- or electricity-saving question for levels 1 to 8. Each branch draws random
 * amounts, writes them as fact lines, and computes the answer and wrong choices from the same
 * numbers. Levels 1, 2 and 5 use a shower flow drawn once at the start, level 3 uses tap water for
 * brushing teeth, levels 4 and 8 compare bulbs from Bulbs, and levels 6 and 7 use appliances from
 * Devices. Several branches redraw in do-while loops until the numbers divide evenly or fall in a
 * wanted range, so answers stay whole. Whole turns slips that would not come out whole into -1,
 * and the electricity branches drop those before the choices are built.
 */
using System;
using System.Collections.Generic;
using DralaRia.MiniGames;

namespace DralaRia.MiniGames.Questions.Makers
{
    /// <summary>
    /// Saving water and electricity. The water side covers showers, baths and
    /// brushing teeth. The light side covers bulbs, what appliances use in
    /// kilowatt hours and what that costs.
    /// </summary>
    public sealed class SaveMaker : QuestionMaker
    {
        public override int Levels => 8;

        /// <summary>An appliance: its name key, its power in watts and the most hours a day it runs.</summary>
        public static readonly (string Name, int Watts, int Hours)[] Devices =
        {
            ("q.save.device.tv", 120, 4),
            ("q.save.device.computer", 250, 4),
            ("q.save.device.console", 125, 2),
            ("q.save.device.heater", 2000, 3),
            ("q.save.device.fan", 40, 6),
            ("q.save.device.lamp", 60, 6),
            ("q.save.device.oven", 2500, 1),
            ("q.save.device.dryer", 1500, 1),
        };

        /// <summary>An old bulb and an LED bulb giving the same light, in watts.</summary>
        public static readonly int[][] Bulbs =
        {
            new[] { 40,   5 },
            new[] { 60,   8 },
            new[] { 75,   11 },
            new[] { 100,  14 },
        };

        public override Question Make(int level, Random random)
        {
            // The limit is 60 at level 8 and 45 at level 7; the 0 for other levels goes unused,
            // because only those two branches set TimeLimit.
            var by = level == 8 ? 60 : level == 7 ? 45 : 0;
            // Drawn for every level, though only levels 1, 2 and 5 show the shower line built from
            // it.
            var flow = Ask.Between(random, 6, 12);
            var shower = Facts.Line("q.save.line.shower", flow.ToString());

            switch (level)
            {
                // 1. How many litres one shower uses.
                case 1:
                {
                    var minutes = Ask.Between(random, 3, 9);
                    // With a flow of 8 for 5 minutes the answer is 40, and adding the two gives
                    // the wrong choice 13.
                    var used = flow * minutes;
                    return Ask.WithNumbers(
                        new Question
                        {
                            PromptKey = "q.save.ask.litres",
                            Picture = Facts.Of(new List<Picture>
                            {
                                shower,
                                Facts.Line("q.save.line.shower_min", minutes.ToString())
                            })
                        }.Because("q.why.save_water_light.shower", flow, minutes, used),
                        used, new[]
                        {
                            flow + minutes,     // added instead of multiplying
                            used + flow,        // one minute too many
                            used - flow         // one minute too few
                        }, 4, random);
                }
                // 2. What a shower saves against a bath.
                case 2:
                {
                    int minutes, bath;
                    // Redraws until the bath holds at least 40 more than the shower uses, so the
                    // saving is never small or negative. A flow of 12 for 8 minutes uses 96, and
                    // against a bath of 150 that saves 54.
                    do
                    {
                        minutes = Ask.Between(random, 4, 8);
                        bath = Ask.Pick(new[] { 150, 180, 200 }, random);
                    }
                    while (bath - flow * minutes < 40);
                    var saved = bath - flow * minutes;
                    return Ask.WithNumbers(
                        new Question
                        {
                            PromptKey = "q.save.ask.saved_bath",
                            Picture = Facts.Of(new List<Picture>
                            {
                                Facts.Line("q.save.line.bath", bath.ToString()),
                                shower,
                                Facts.Line("q.save.line.shower_min", minutes.ToString())
                            })
                        }.Because("q.why.save_water_light.bath", flow, minutes, flow * minutes, bath, saved),
                        saved, new[]
                        {
                            flow * minutes,         // the shower only
                            bath - flow - minutes,  // took both away instead of multiplying
                            saved + flow,
                            saved - flow
                        }, 4, random);
                }
                // 3. Closing the tap while brushing teeth, for a week.
                case 3:
                {
                    var tap = Ask.Pick(new[] { 6, 8, 10 }, random);
                    var times = Ask.Between(random, 2, 3);
                    var minutes = Ask.Between(random, 2, 3);
                    // The saving is tap flow times minutes times brushings a day times 7 days: a
                    // tap of 8 for 2 minutes, 3 times a day, saves 8 × 2 × 3 × 7 = 336.
                    var saved = tap * minutes * times * 7;
                    return Ask.WithNumbers(
                        new Question
                        {
                            PromptKey = "q.save.ask.saved_week",
                            Picture = Facts.Of(new List<Picture>
                            {
                                Facts.Line("q.save.line.tap", tap.ToString()),
                                Facts.Line("q.save.line.brush", times.ToString(), minutes.ToString()),
                                Facts.Line("q.save.line.closed")
                            })
                        }.Because("q.why.save_water_light.brush",
                                  tap, minutes, tap * minutes, times, tap * minutes * times, saved),
                        saved, new[]
                        {
                            tap * minutes * times,          // one day only
                            tap * times * 7,                // forgotten the minutes
                            saved + tap * minutes * 7,      // one brushing a day too many
                            saved - tap * minutes * 7       // one brushing a day too few
                        }, 4, random);
                }
                // 4. Watt hours an LED bulb saves in a week.
                case 4:
                {
                    var bulb = Ask.Pick(Bulbs, random);
                    var hours = Ask.Between(random, 2, 8);
                    // The saving per hour is the gap in watts. A 60 W bulb against 8 W for 5 hours
                    // saves 52 × 5 = 260 a day and 1820 in a week.
                    var perDay = (bulb[0] - bulb[1]) * hours;
                    return Ask.WithNumbers(
                        new Question
                        {
                            PromptKey = "q.save.ask.wh_week",
                            Picture = Facts.Of(new List<Picture>
                            {
                                Facts.Line("q.save.line.bulb_old", bulb[0].ToString()),
                                Facts.Line("q.save.line.bulb_led", bulb[1].ToString()),
                                Facts.Line("q.save.line.hours", hours.ToString())
                            })
                        }.Because("q.why.save_water_light.led",
                                  bulb[0], bulb[1], bulb[0] - bulb[1], hours, perDay, perDay * 7),
                        perDay * 7, new[]
                        {
                            perDay,                             // one day only
                            bulb[0] * hours * 7,                // the old bulb only
                            (bulb[0] + bulb[1]) * hours * 7,    // both bulbs
                            (bulb[0] - bulb[1]) * 7             // forgotten the hours
                        }, 4, random);
                }
                // 5. A family taking shorter showers, for a week.
                case 5:
                {
                    var people = Ask.Between(random, 2, 5);
                    var minutes = Ask.Between(random, 6, 10);
                    // The upper bound is two below minutes, and minutes is at least 6, so the
                    // range is never empty and minutes − shorter is at least 2.
                    var shorter = Ask.Between(random, 3, minutes - 2);
                    // The daily saving uses the minutes cut, minutes − shorter. A flow of 10,
                    // showers cut from 8 to 5 minutes and 4 people give 10 × 3 × 4 = 120 a day, or
                    // 840 a week.
                    var perDay = flow * (minutes - shorter) * people;
                    return Ask.WithNumbers(
                        new Question
                        {
                            PromptKey = "q.save.ask.family_saved",
                            Picture = Facts.Of(new List<Picture>
                            {
                                shower,
                                Facts.Line("q.save.line.family", people.ToString(), minutes.ToString()),
                                Facts.Line("q.save.line.shorter", shorter.ToString())
                            })
                        }.Because("q.why.save_water_light.family",
                                  minutes, shorter, minutes - shorter, flow, flow * (minutes - shorter),
                                  people, perDay, perDay * 7),
                        perDay * 7, new[]
                        {
                            perDay,                                 // one day only
                            flow * shorter * people * 7,            // the new showers
                            flow * minutes * people * 7,            // the old showers
                            flow * (minutes - shorter) * 7          // one person only
                        }, 4, random);
                }
                // 6. How many kilowatt hours an appliance uses; 7. what that costs.
                case 6:
                case 7:
                {
                    (string Name, int Watts, int Hours) device;
                    int hours, days;
                    // Redraws until the watt hours make whole kilowatt hours between 6 and 90, one
                    // day alone is not a whole kilowatt hour, and the total is not a multiple of
                    // 10. A 120 W TV for 2 hours on 25 days gives 6000 Wh, or 6 kWh, while 240 Wh
                    // a day is not whole.
                    do
                    {
                        device = Ask.Pick(Devices, random);
                        hours = Ask.Between(random, 1, device.Hours);
                        days = Ask.Pick(new[] { 7, 10, 14, 20, 25, 28, 30, 31 }, random);
                    }
                    while (device.Watts * hours * days % 1000 != 0 ||
                           device.Watts * hours * days / 1000 > 90 || device.Watts * hours * days / 1000 < 6 ||
                           device.Watts * hours % 1000 == 0 || device.Watts * hours * days / 1000 % 10 == 0);
                    var watts = device.Watts;
                    var kwh = watts * hours * days / 1000;

                    // The one-hour key is chosen only when hours is exactly 1. The same lines
                    // serve both levels, and level 7 appends the price line.
                    var pictureLines = new List<Picture>
                    {
                        Facts.Line(hours == 1 ? "q.save.line.device_one" : "q.save.line.device",
                                   Ask.Key(device.Name), watts.ToString(), hours.ToString()),
                        Facts.Line("q.save.line.days", days.ToString()),
                        Facts.Line("q.save.line.kwh"),
                    };

                    if (level == 6)
                    {
                        // Whole gives -1 for slips that do not divide evenly, and FindAll keeps
                        // only positive values, so fewer wrong choices may reach Ask.WithNumbers.
                        return Ask.WithNumbers(
                            new Question
                            {
                                PromptKey = "q.save.ask.kwh",
                                Picture = Facts.Of(pictureLines)
                            }.Because("q.why.save_water_light.kwh", watts, hours, watts * hours, days,
                                      watts * hours * days, kwh),
                            kwh, Array.FindAll(new[]
                            {
                                kwh * 10,
                                Whole(watts * days, 1000),          // forgotten the hours
                                Whole(watts * hours * days, 10000),
                                Whole(watts * hours, 1000),         // forgotten the days
                                kwh * 100,
                                watts * hours,
                                kwh * 1000,                         // watt hours, not kilowatt hours
                            }, value => value > 0), 4, random);
                    }

                    var price = Ask.Pick(new[] { 15, 20, 25 }, random);
                    pictureLines.Add(Facts.Line("q.save.line.price", price.ToString()));
                    // The cost is the price per kilowatt hour times the kilowatt hours, so 6 kWh
                    // at 20 costs 120.
                    var cost = kwh * price;
                    return Ask.WithNumbers(
                        new Question
                        {
                            PromptKey = "q.save.ask.cost",
                            Picture = Facts.Of(pictureLines),
                            TimeLimit = by
                        }.Because("q.why.save_water_light.cost", watts, hours, days,
                                  watts * hours * days, kwh, price, cost),
                        cost, Array.FindAll(new[]
                        {
                            kwh,                                // forgotten the price
                            cost * 10,                          // off by a zero
                            Whole(watts * days * price, 1000),  // forgotten the hours
                            cost + price,
                            cost - price,
                            kwh + price,                        // added instead of multiplying
                        }, value => value > 0), 4, random);
                }
                // 8. What LED bulbs save in a month.
                default:
                {
                    int[] bulb;
                    int hours, lamps;
                    // Redraws until the month's saved watt hours, over 30 days, make whole
                    // kilowatt hours. For 40 W against 5 W, 5 hours and 4 lamps give 35 × 5 × 4 ×
                    // 30 = 21000, or 21 kWh, and at a price of 20 the saving is 420.
                    do
                    {
                        bulb = Ask.Pick(Bulbs, random);
                        hours = Ask.Between(random, 3, 8);
                        lamps = Ask.Between(random, 2, 5);
                    }
                    while ((bulb[0] - bulb[1]) * hours * lamps * 30 % 1000 != 0);
                    var kwh = (bulb[0] - bulb[1]) * hours * lamps * 30 / 1000;
                    var price = Ask.Pick(new[] { 15, 20, 25 }, random);
                    var saved = kwh * price;
                    return Ask.WithNumbers(
                        new Question
                        {
                            PromptKey = "q.save.ask.month_saved",
                            Picture = Facts.Of(new List<Picture>
                            {
                                Facts.Line("q.save.line.bulb_old", bulb[0].ToString()),
                                Facts.Line("q.save.line.bulb_led", bulb[1].ToString()),
                                Facts.Line("q.save.line.house", hours.ToString(), lamps.ToString()),
                                Facts.Line("q.save.line.kwh"),
                                Facts.Line("q.save.line.price", price.ToString())
                            }),
                            TimeLimit = by
                        }.Because("q.why.save_water_light.month",
                                  bulb[0], bulb[1], bulb[0] - bulb[1], hours, lamps,
                                  (bulb[0] - bulb[1]) * hours * lamps * 30, kwh, price, saved),
                        saved, Array.FindAll(new[]
                        {
                            Whole(bulb[0] * hours * lamps * 30 * price, 1000), // the old bulbs only
                            Whole(bulb[1] * hours * lamps * 30 * price, 1000), // the new bulbs only
                            kwh,                                               // forgotten the price
                            saved * hours,
                            Whole(saved, 30),                                  // one day only
                            saved + price,
                        }, value => value > 0), 4, random);
                }
            }
        }

        /// <summary>The value divided by the divisor when that comes out whole, otherwise -1.</summary>
        private static int Whole(int value, int by)
        {
            // Zero and negative values are rejected as well, so -1 is the single marker that the
            // callers' FindAll filters drop.
            if (value <= 0 || value % by != 0)
            {
                return -1;
            }
            return value / by;
        }
    }
}

/*
 * Holds the shared colour palettes, a public list of model ids and one model builder, all part of
 * a partial static class. The colours are fixed Unity RGB values with alpha 1. Hammock builds its
 * model from primitive pieces through the Kit it is given: two wooden posts, a sagging row of
 * eight slats, a base block and two thin angled pieces.
 */
using UnityEngine;

namespace DralaRia.Game.World
{
    public static partial class TownPrizeModels
    {
        static readonly Color Marble = new(0.95f, 0.94f, 0.9f), Water = new(0.45f, 0.75f, 0.95f);

        /// <summary>
        /// Six colours running from red through orange, yellow, green and blue to purple.
        /// </summary>
        static readonly Color[] Bright =
            { new(0.92f, 0.3f, 0.3f), new(1, 0.65f, 0.15f), new(1, 0.88f, 0.25f), new(0.35f, 0.75f, 0.4f), new(0.25f, 0.55f, 0.95f), new(0.6f, 0.4f, 0.85f) };

        static readonly Color Velvet = new(0.62f, 0.12f, 0.16f), Stone3 = new(0.74f, 0.71f, 0.66f), Bronze = new(0.72f, 0.5f, 0.26f), Gold = new(0.95f, 0.78f, 0.3f);
        static readonly Color Brick = new(0.72f, 0.36f, 0.26f), Asphalt = new(0.3f, 0.31f, 0.34f), Lawn = new(0.45f, 0.72f, 0.38f), Sand4 = new(0.93f, 0.85f, 0.65f), SeaBlue = new(0.2f, 0.5f, 0.8f), Signal = new(0.85f, 0.2f, 0.2f), Snow = new(0.95f, 0.97f, 1);
        static readonly Color Wood = new(0.62f, 0.4f, 0.24f), Dark = new(0.18f, 0.19f, 0.24f), Paper = new(0.98f, 0.96f, 0.9f), Metal = new(0.7f, 0.72f, 0.78f), Leaves = new(0.24f, 0.62f, 0.28f);

        static void Hammock(Kit k)
        {
            // side takes only the values -1 and 1, so the posts stand at x = -1.6 and 1.6, just
            // outside the slats, which reach about ±1.42.
            for (var side = -1; side <= 1; side += 2)
                k.Solid(PrimitiveType.Cylinder, Wood, side * 1.6f, 0.9f, 0, 0.16f, 0.9f, 0.16f);
            var colour = new Color(0.95f, 0.55f, 0.3f);
            for (var slat = 0; slat < 8; slat++)
            {
                // t is the centre of each slat as a fraction of the span: slat 0 gives 0.0625 and
                // slat 7 gives 0.9375.
                var t = (slat + 0.5f) / 8;
                var x = Mathf.Lerp(-1.25f, 1.25f, t);
                // Height follows a sine dip: the end slats sit at about 0.93 and the two middle
                // slats at about 0.66.
                var sag = 1 - Mathf.Sin(t * Mathf.PI) * 0.35f;
                // Even slats take the orange colour and odd slats a pale yellow. The last
                // argument, cos(t·π)·22, runs from about 21.6 at slat 0 to about -21.6 at slat 7
                // and changes sign at the middle.
                k.Cube(slat % 2 == 0 ? colour : new Color(1f, 0.85f, 0.35f), x, sag, 0, 0.34f, 0.04f, 0.8f, 0, 0, Mathf.Cos(t * Mathf.PI) * 22);
            }
            k.Solid(PrimitiveType.Cube, colour, 0, 0.7f, 0, 2, 0.12f, 0.75f);
            // Mirrored pieces at x = ±1.45 and height 1.25, with the last argument set to ±30 to
            // match the side.
            for (var side = -1; side <= 1; side += 2) k.Cube(new Color(0.8f, 0.7f, 0.5f), side * 1.45f, 1.25f, 0, 0.35f, 0.02f, 0.02f, 0, 0, side * 30);
        }

        /// <summary>
        /// Each model id as a plain string, readable from outside the class.
        /// </summary>
        public static readonly string[] Known = {
            "clock_post", "bags_stall", "album_lectern", "photo_frame_board", "sweeper_robot", "traffic_light", "drinking_fountain", "hedge_maze", "story_mailbox", "reading_bench",
            "reading_lamp", "fossil_case", "flint_case", "writing_desk", "sundial", "island_map", "rainbow_arch", "easels", "chime", "music_stands", "stage", "tea_table", "word_board", "house_numbers", "calm_tree", "hammock", "picnic_table",
            "light_garland", "flag_garland", "park_phone", "solar_lamp", "hopscotch", "rescue_buoy", "bookshelf", "weather_station", "greek_column", "samarkand_rug", "trencadis_bench", "red_postbox", "notice_board", "reading_corner", "wind_chimes",
            "lavender_garden", "archimedes_screw", "giant_pairs", "leonardo_bridge", "running_track", "discobolus", "star_lookout", "star_map", "andalusi_fountain", "water_wheel", "wooden_bridge", "seabed_sign", "meninas_copy", "star_lanterns",
            "station_piano", "covered_bench", "calm_corner", "beach_bench", "street_signs", "carousel_lights", "lighthouse", "new_books", "lunar_module", "vegetable_garden", "planetarium", "timeline_wall", "world_map",
            "colour_mural", "audience_benches", "record_player", "welcome_sign", "memory_palace", "mended_bench", "speaker_podium", "market_awning",
            "big_parasol", "robot_grid", "idea_box", "litter_bins", "news_kiosk", "safety_poster", "wooden_hut", "chess_tables", "fruit_tree", "wash_basins", "football_goals", "basketball_hoop", "recycling_bins", "battery_bin",
            "zebra_crossing", "shielded_lamps", "sky_loungers", "shadow_screen"
        };
        /// <summary>
        /// Seven colours from red to violet, with an indigo step between blue and violet that
        /// Bright does not have.
        /// </summary>
        static readonly Color[] Rainbow = { new(0.9f, 0.2f, 0.2f), new(1, 0.55f, 0.1f), new(1, 0.9f, 0.2f), new(0.3f, 0.8f, 0.3f), new(0.2f, 0.5f, 1), new(0.3f, 0.25f, 0.75f), new(0.6f, 0.3f, 0.9f) };
    }
}

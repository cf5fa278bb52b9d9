using System;
using Newtonsoft.Json;
using DralaRia.Persistence;

namespace DralaRia.Content
{
    /// <summary>The shape of the island: the province's proportions as content.</summary>
    /// <remarks>
    /// <para>The island is a squircle — points at distance 1 under the exponent <see cref="Power"/>,
    /// scaled by a band's size. The coast, beach and shelf are bands of that function's value, so they
    /// keep a uniform shape at every bearing.</para>
    /// </remarks>
    public sealed class IslandLayout
    {
        /// <summary>The squircle's exponent.</summary>
        public const double Power = 6.0;

        /// <summary>Gets the version of the layout.</summary>
        public int Version { get; set; }

        /// <summary>Gets the coast line, in metres from the middle.</summary>
        public float Coast { get; set; } = 196f;

        /// <summary>Gets how far the beach reaches, past the coast line.</summary>
        public float BeachEnd { get; set; } = 214f;

        /// <summary>Gets how far the shelf reaches, past the beach, before the sea bed falls away.</summary>
        public float ShelfEnd { get; set; } = 236f;

        /// <summary>Gets the half of the usable square, in metres. The walls sit inside it.</summary>
        public float WorldHalf { get; set; } = 262f;

        /// <summary>Gets how much floor is built past the shelf, in metres; 0 puts the walls just inside the usable square.</summary>
        public float SeaRoom { get; set; }

        /// <summary>Gets where the world's walls stand.</summary>
        public float WallAt => SeaRoom > 0f
            ? Math.Max(ShelfEnd + SeaRoom, WorldHalf - WallInset)
            : WorldHalf - WallInset;

        /// <summary>Gets how far the sea floor is built, in metres.</summary>
        public float SeaReach { get; set; } = 600f;

        /// <summary>Gets how much further the world's walls come in than the usable square, in metres.</summary>
        public const float WallInset = 4f;

        /// <summary>Gets where the harbour stands, as an angle round the island.</summary>
        public float HarbourAngle { get; set; } = 234f;

        /// <summary>Gets how far inside the walls a flyer is held, in metres.</summary>
        public const float FlyingMargin = 26f;

        /// <summary>Gets how far out a flyer may go.</summary>
        public float FlyingRange => WallAt - FlyingMargin;

        /// <summary>Gets the function's value at a point — 1 on the unit squircle, smaller toward the middle.</summary>
        public static double Measure(double x, double z) =>
            Math.Pow(Math.Pow(Math.Abs(x), Power) + Math.Pow(Math.Abs(z), Power), 1.0 / Power);

        /// <summary>Gets the point of a band at an angle round the island.</summary>
        /// <param name="degrees">The angle, in degrees.</param>
        /// <param name="size">The band's size.</param>
        public static (double X, double Z) PointAt(double degrees, double size)
        {
            // Bearing 0° points along +X and 90° along +Z.
            double radians = degrees * Math.PI / 180.0;
            double dx = Math.Cos(radians);
            double dz = Math.Sin(radians);
            // Dividing by the squircle's value puts the point exactly on the band. At 0° Measure
            // is 1, so reach = size. At 45° Measure ≈ 0.794, so the coast (196) lies ≈ 247 m out,
            // at about (174.6, 174.6).
            double reach = size / Measure(dx, dz);
            return (dx * reach, dz * reach);
        }

        /// <summary>Checks the proportions the island is built on. Throws a <see cref="FormatException"/> where they do not hold.</summary>
        public void Check()
        {
            // Written as !(a > b) so NaN values fail too. The defaults 196 < 214 < 236 pass.
            if (!(Coast > 0f) || !(BeachEnd > Coast) || !(ShelfEnd > BeachEnd))
                throw new FormatException("The island needs coast < beach end < shelf end.");
            // With the defaults (SeaRoom 0), WallAt = 262 − 4 = 258, which is past the shelf at
            // 236.
            if (ShelfEnd >= WallAt)
                throw new FormatException("The sea floor must reach its depth before the world's walls.");
            // The full width 2 × WorldHalf must divide by 4: 262 gives 524 and passes, while 262.5
            // gives 525 and fails.
            if (2f * WorldHalf % 4f != 0f)
                throw new FormatException("The world's width must be a multiple of the 4 m ground grid.");
            // Both checks are kept because WallAt can exceed WorldHalf when SeaRoom pushes the
            // walls out.
            if (SeaReach < WorldHalf || SeaReach < WallAt) throw new FormatException("The sea must reach past the world's walls.");
        }

        /// <summary>Reads the island content, checking the proportions the island is built on.</summary>
        public static IslandLayout Load(string json)
        {
            // A blank string is refused before parsing, with a clearer message than the serializer
            // would give.
            if (string.IsNullOrWhiteSpace(json)) throw new FormatException("The island content is empty.");
            // This file uses the save serializer's settings, unlike the other content loaders,
            // which use the defaults.
            var layout = JsonConvert.DeserializeObject<IslandLayout>(json, SaveSerializer.Settings)
                         ?? throw new FormatException("The island content could not be read.");
            // A layout is returned only after its proportions hold.
            layout.Check();
            return layout;
        }
    }
}

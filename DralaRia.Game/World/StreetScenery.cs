/*
 * Lists how scenery can stop a person, as none, box, tree or pole, and the string names of the art
 * groups.
 */
namespace DralaRia.Game.World
{
    /// <summary>How a piece of the world stops a person.</summary>
    public enum ArtCollision
    {
        None = 0,
        Box = 1,
        Tree = 2,
        Pole = 3
    }

    public static class ArtGroups
    {
        public const string Shops = "shops";
        public const string Towers = "towers";
        public const string Houses = "houses";
        public const string Trees = "trees";
        public const string Bushes = "bushes";
        public const string Flowers = "flowers";
        public const string Rocks = "rocks";
        public const string Cars = "cars";
        /// <summary>
        /// Road pieces use dotted "road." names, unlike the single-word groups above.
        /// </summary>
        public const string RoadStraight = "road.straight";
        public const string RoadCross = "road.cross";
        public const string StreetLamp = "road.lamp";
        public const string Cone = "road.cone";
    }
}

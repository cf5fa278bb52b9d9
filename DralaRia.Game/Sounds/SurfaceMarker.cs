using UnityEngine;

namespace DralaRia.Game.Sounds
{
    // Marks what a floor is made of, for footsteps. Unmarked floors west of the interiors line
    // count as wood; other unmarked floors are guessed from their material's colour.
    public sealed class SurfaceMarker : MonoBehaviour
    {
        // Past this line lie the interiors, whose floors are wood.
        private const float InteriorsWestOf = -1300f;

        public SurfaceKind Kind;

        public static void Mark(GameObject floor, SurfaceKind kind) =>
            floor.AddComponent<SurfaceMarker>().Kind = kind;

        public static string Of(Collider collider)
        {
            // A marker on any parent counts, and it wins over the position rule and the colour
            // guess.
            var marked = collider.GetComponentInParent<SurfaceMarker>();
            if (marked != null) return Name(marked.Kind);

            if (collider.transform.position.x < InteriorsWestOf) return Name(SurfaceKind.Wood);

            var renderer = collider.GetComponent<Renderer>();
            var material = renderer != null ? renderer.sharedMaterial : null;
            // A collider without a renderer or material counts as grass.
            if (material == null) return Name(SurfaceKind.Grass);

            // A green, saturated colour reads as grass; anything else as stone.
            Color.RGBToHSV(material.HasProperty("_BaseColor") ? material.GetColor("_BaseColor")
                : material.HasProperty("_Color") ? material.GetColor("_Color") : Color.gray, out var hue, out var saturation, out _);
            // Hue between 0.17 and 0.45 is roughly yellow-green to green; grey and pale colours
            // fail the saturation test.
            var grassy = hue > 0.17f && hue < 0.45f && saturation > 0.25f;
            return Name(grassy ? SurfaceKind.Grass : SurfaceKind.Stone);
        }

        private static string Name(SurfaceKind kind) => kind switch
        {
            SurfaceKind.Water => "water",
            SurfaceKind.Wood => "wood",
            SurfaceKind.Grass => "grass",
            _ => "stone"
        };
    }
}

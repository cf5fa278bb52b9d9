using UnityEngine;
using DralaRia.Content;
using DralaRia.Game.World;

namespace DralaRia.Game.Pets
{
    /// <summary>Puts a pet from the registry into the world. The only place pets decide how big they are.</summary>
    public static class PetModels
    {
        /// <summary>The whole creature, including the pose node's own scale.</summary>
        public const float Scale = 1.25f;

        public static PetBody Build(PetKind kind, Transform parent, GreyboxPalette palette)
        {
            if (kind == null || !ModelKit.Has(kind.Model))
                return null;

            // Scale goes on a parent node, so the animated pose's own transforms stay unscaled.
            Transform scaled = Shapes.Group("Scaled", parent, Vector3.zero).transform;
            scaled.localScale = Vector3.one * Scale;

            //the leaf the body animates about — its rotation is what carries the whole creature
            Transform pose  = Shapes.Group("Pose", scaled, Vector3.zero).transform;
            PlacedModel model = ModelKit.Place(kind.Model, pose, palette);
            // If placing the model fails, the scaled and pose nodes stay under parent. The caller
            // destroys the root on null.
            if (model == null)
                return null;

            // PetBody is added to the root, not the pose, so it drives the pose from outside.
            PetBody body = parent.gameObject.AddComponent<PetBody>();
            body.Init(model, pose);
            return body;
        }
    }
}

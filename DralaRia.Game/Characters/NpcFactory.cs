using System;
using System.Collections.Generic;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Player;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Characters
{
    /// <summary>
    /// Builds NPCs: a custom ragdoll body, a seeded face, a hair silhouette from npc_hair.json or a
    /// seeded pool, optional goggles, hat, glasses and neckwear, and mission markers floating above
    /// the head. The kawaii avatar is added on top only when it is enabled for NPCs.
    /// </summary>
    public static class NpcFactory
    {
        /// <summary>
        /// Weights are positional: the seeded pool index is (seed / 13) % 17, so adding or
        /// reordering entries changes the hair of every NPC that has no style of its own or in
        /// npc_hair.json.
        /// </summary>
        private static readonly string[] HairStyles =
            { "short", "side_part", "curly_short", "messy", "quiff", "slick", "fringe", "long",
              "ponytail", "buns", "surfer", "afro", "twists", "braids", "cowlick", "undercut", "curly" };

        // The face features are picked from these pools; repeated entries weigh the pick.
        private static readonly string[] Noses = { "none", "button", "button", "round", "round", "long" };
        private static readonly string[] Eyes = { "round", "round", "round", "big", "sleepy" };
        private static readonly string[] CheekStyles = { "rosy", "rosy", "none", "freckles", "blush" };
        private static readonly string[] Mouths = { "smile", "smile", "small", "grin" };
        private static readonly Color[] EyeColours =
        {
            new(0.36f, 0.23f, 0.13f), new(0.12f, 0.10f, 0.10f), new(0.25f, 0.50f, 0.85f),
            new(0.24f, 0.62f, 0.35f), new(0.60f, 0.48f, 0.23f),
        };

        /// <summary>
        /// The face is picked from the id's seed, independent of the outfit. The look's own skin
        /// stays, and the brows follow the hair colour.
        /// </summary>
        public static FaceStyle FaceFor(string id, NpcAppearance look)
        {
            // Each feature divides the seed by a different number before the modulo, so features
            // don't all move together. For example, a seed of 19442 gives nose 19442 % 6 = 2
            // ("round") and eyes (19442 / 7) % 5 = 2777 % 5 = 2 ("round").
            int seed = Seed(id);
            return new FaceStyle
            {
                Skin = look.Skin,
                Nose = Noses[seed % Noses.Length],
                Eyes = Eyes[(seed / 7) % Eyes.Length],
                Cheeks = CheekStyles[(seed / 31) % CheekStyles.Length],
                Mouth = Mouths[(seed / 101) % Mouths.Length],
                EyeColor = EyeColours[(seed / 211) % EyeColours.Length],
                Brows = CartoonHead.BrowColour(look.Hair),
            };
        }

        /// <summary>The hair silhouette, from npc_hair.json, else from the seeded pool.</summary>
        public static string HairFor(string id, NpcAppearance look)
        {
            // Only null falls through. An empty HairStyle is returned as is and skips both the
            // file and the pool.
            if (look.HairStyle != null)
                return look.HairStyle;   // the character's own look wins
            if (id != null && HairById().TryGetValue(id, out string style))
                return style;
            // A null id hashes as the empty string, so every null-id NPC gets the same hair.
            return HairStyles[(Seed(id) / 13) % HairStyles.Length];
        }

        private static Dictionary<string, string> _hairById;

        /// <summary>
        /// Loaded once and cached, including the empty map when the asset is missing or unparsable.
        /// Changes to the file are not picked up until the domain reloads.
        /// </summary>
        private static Dictionary<string, string> HairById()
        {
            if (_hairById != null)
                return _hairById;
            _hairById = new Dictionary<string, string>();
            var asset = Resources.Load<TextAsset>("ZenvovanContent/npc_hair");
            var file = asset != null ? JsonUtility.FromJson<HairFile>(asset.text) : null;
            if (file?.hair != null)
                foreach (var entry in file.hair)
                    if (!string.IsNullOrEmpty(entry.id) && !string.IsNullOrEmpty(entry.style))
                        _hairById[entry.id] = entry.style;
            return _hairById;
        }

        [Serializable] private sealed class HairFile { public HairEntry[] hair; }
        [Serializable] private sealed class HairEntry { public string id; public string style; }

        /// <summary>A dependency-free string hash so the same id always gets the same hair.</summary>
        private static int Seed(string id)
        {
            // Overflow wraps on purpose, and the result must not depend on the checked-arithmetic
            // setting. For example, "ab" gives 17*31+97 = 624, then 624*31+98 = 19442.
            unchecked
            {
                int hash = 17;
                string text = id ?? "";
                for (int i = 0; i < text.Length; i++)
                    hash = hash * 31 + text[i];
                // Clearing the sign bit keeps every modulo index above non-negative.
                return hash & 0x7fffffff;
            }
        }

        public static NpcCharacter Create(GameContext context, string id, string nameKey, string dialogueId,
            NpcAppearance look, Transform parent, Vector3 position, Quaternion rotation)
        {
            GreyboxPalette palette = context.Palette;
            var root = new GameObject($"NPC_{id}");
            root.transform.SetParent(parent, false);
            root.transform.SetPositionAndRotation(position, rotation);
            var capsule = root.AddComponent<CapsuleCollider>();
            capsule.height = 1.8f * look.Height;
            capsule.radius = 0.4f;
            // The centre sits at half the height, so the capsule's bottom rests on the root's
            // origin. For example, Height 1.2 gives a height of 2.16 and a centre of 1.08.
            capsule.center = new Vector3(0f, capsule.height * 0.5f, 0f);

            // The figure is built at neutral stature inside a wrapper scaled to the character's
            // height, so a short character has a short head too.
            float scale = look.Height;
            // The collider above is not under this wrapper, so its height is scaled by hand to
            // match.
            Transform shaped = Shapes.Group("Scaled", root.transform).transform;
            shaped.localScale = Vector3.one * scale;
            Transform body = Shapes.Group("Body", shaped).transform;

            // The custom ragdoll body in the look's colours, with the seeded face.
            CharacterRig rig = CharacterBody.Build(body,
                new CharacterColors { Shirt = look.Body, Skin = look.Skin, Trousers = look.Trousers, Shoes = look.Shoes },
                palette, FaceFor(id, look));
            Transform head = rig.HeadCentre;
            float headR = rig.HeadRadius;

            // The hair silhouette, parented to the head.
            AppearanceLooks.Hair(HairFor(id, look), Shapes.Group("Hair", head).transform,
                palette.Get(look.Hair), underHat: !string.IsNullOrEmpty(look.Hat), palette);
            if (look.Goggles)
            {
                Material glass = palette.Get(new Color(0.45f, 0.85f, 1f), glow: true);
                // side runs -1, then +1, mirroring the lens offset left and right of the face
                // centre.
                for (int side = -1; side <= 1; side += 2)
                    Shapes.Visual(PrimitiveType.Cylinder, side < 0 ? "GoggleL" : "GoggleR", head,
                        CartoonHead.OnSurface(headR, side * 0.12f, 0.18f, 0.01f), new Vector3(0.16f, 0.04f, 0.16f),
                        glass, localRotation: Quaternion.Euler(60f, 0f, 0f));
            }
            if (!string.IsNullOrEmpty(look.Hat))
                // CosmeticLooks, not Hats: any cosmetic can be worn as the hat.
                CosmeticLooks.Build(look.Hat, Shapes.Group("Hat", head).transform, palette);

            if (!string.IsNullOrEmpty(look.Glasses))
                AppearanceLooks.Glasses(look.Glasses, Shapes.Group("Glasses", head).transform, palette);
            if (!string.IsNullOrEmpty(look.Neck))
                AppearanceLooks.Neckwear(look.Neck, Shapes.Group("Neckwear", rig.Neck).transform, palette);

            // Walking wobble, sharing the player's body script, driven by the NPC's measured motion.
            var wobble = root.AddComponent<PlayerWobble>();
            // NpcMotion only measures root movement, so whatever moves the root drives the wobble.
            var motion = root.AddComponent<NpcMotion>();
            wobble.Init(motion, rig.Visual, rig.Head, rig.LeftArm, rig.RightArm, rig.LeftLeg, rig.RightLeg);

            var expressions = root.AddComponent<FaceAnimator>();
            expressions.Init(rig.Face, headR, palette);

            // The full stylised avatar is added only when it is enabled for NPCs; otherwise the
            // primitive body above is the NPC.
            if (KawaiiAvatar.Enabled && KawaiiAvatar.NpcsEnabled)
            {
                // The prefab follows the same resolved hair style as the primitive hair, so both
                // builds agree.
                string prefab = KawaiiNpcLook.ModelFor(HairFor(id, look));
                var (npcAlbedo, npcShade) = KawaiiNpcLook.Atlas(look.Skin, look.Hair, look.Body, look.Trousers, look.Shoes);
                var avatar = root.AddComponent<KawaiiAvatar>();
                avatar.InitNpc(rig, motion, wobble, prefab, KawaiiNpcLook.GirlFace(prefab), npcAlbedo, npcShade);
            }

            // Markers take the stature scale only through their height. All three start hidden,
            // and NpcCharacter decides which one shows.
            Transform newMarker = Marker(root.transform, "NewMissionMarker", scale, palette.Get(new Color(1f, 0.85f, 0.15f), true));
            Transform inProgressMarker = Marker(root.transform, "MissionStepMarker", scale, palette.Get(new Color(0.30f, 0.75f, 1f), true));
            Transform pausedMarker = Marker(root.transform, "PausedMissionMarker", scale, palette.Get(new Color(0.78f, 0.55f, 1f), true));

            var npc = root.AddComponent<NpcCharacter>();
            npc.Init(context, id, nameKey, dialogueId, body, newMarker, inProgressMarker, wobble, expressions, pausedMarker);
            return npc;
        }

        private static Transform Marker(Transform root, string name, float height, Material color)
        {
            // 2.1 times the height puts the marker above the 1.8-times-height head top.
            Transform shapes = Shapes.Group(name, root, new Vector3(0f, 2.1f * height, 0f)).transform;
            Shapes.Visual(PrimitiveType.Cube, "Bar", shapes, new Vector3(0f, 0.18f, 0f), new Vector3(0.16f, 0.48f, 0.16f), color);
            Shapes.Visual(PrimitiveType.Cube, "Dot", shapes, new Vector3(0f, -0.2f, 0f), new Vector3(0.16f, 0.16f, 0.16f), color);
            shapes.gameObject.SetActive(false);
            return shapes;
        }
    }
}

using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Controls;
using DralaRia.Game.Interaction;
using DralaRia.Game.Sounds;
using DralaRia.Game.UI;
using DralaRia.Game.World;
using DralaRia.Progression.Onboarding;
using UnityEngine;

namespace DralaRia.Game.Player
{
    /// <summary>
    /// Builds a working active player: a capsule avatar that stands on the ground and walks under player
    /// input. The physics components are added first so that Unity gives them their default values before
    /// the gameplay components read them.
    /// </summary>
    public static class PlayerFactory
    {
        /// <summary>The choosable tops - player one stays in orange, player two wears a colder one.</summary>
        public static readonly Color[] Shirts =
        {
            new(1f, 0.48f, 0.12f), new(0.35f, 0.82f, 0.95f),
        };

        /// <summary>Skin.</summary>
        public static readonly Color Skin = new(1f, 0.84f, 0.68f);

        /// <summary>Trousers.</summary>
        public static readonly Color Trousers = new(0.25f, 0.42f, 0.85f);

        /// <summary>Backpack.</summary>
        public static readonly Color Backpack = new(0.30f, 0.78f, 0.62f);

        /// <param name="index">Player one is orange, player two wears a colder one.</param>
        public static PlayerRig Create(GameContext context, int index, Vector3 position, Quaternion rotation)
        {
            var palette = context.Palette;
            // The index is clamped only when picking the shirt; any index past the list gets the
            // last shirt, while the name and the grab key still use the raw index.
            Color clothes = Shirts[Mathf.Clamp(index, 0, Shirts.Length - 1)];

            var root = new GameObject("Player" + (index + 1));
            root.transform.SetPositionAndRotation(position, rotation);

            // The physics parts come first so that the components added after them find them
            // already on the object.
            root.AddComponent<Rigidbody>();
            root.AddComponent<CapsuleCollider>();

            var motor = root.AddComponent<PlayerMotor>();
            var input = root.AddComponent<LocalPlayerInput>();
            var interactor = root.AddComponent<Interactor>();
            var hands = root.AddComponent<PlayerHands>();
            var wobble = root.AddComponent<PlayerWobble>();
            var local = root.AddComponent<LocalPlayer>();
            local.Init(index);
            local.Backpack = context.Story.Backpack;
            // The player starts with every location the game already knows about; this copies the
            // entries into the player's own set.
            local.DiscoveredLocations.UnionWith(context.DiscoveredLocations);
            // Input needs its owner before the sound and motor setup below hands it on.
            input.SetOwner(local);

            // The mini-game sounds, driven by the player's activity and input.
            root.AddComponent<MiniGameSounds>().Init(local.Activity, context.Sound, input);

            // The avatar's body, with an outfit that follows the player's wardrobe and looks.
            var colors = new CharacterColors { Shirt = clothes, Skin = Skin, Trousers = Trousers };
            var rig = CharacterBody.Build(
                root.transform, colors, palette, null);
            var outfit = root.AddComponent<PlayerOutfit>();
            outfit.Init(context.Story.Progress.Wardrobe, context.Story.Progress.Looks, index, palette, rig);

            var grabbable = root.AddComponent<Grabbable>();
            grabbable.Init("player." + (index + 1), true);

            motor.Init(input, grabbable);
            wobble.Init(motor, rig.Visual, rig.Head, rig.LeftArm, rig.RightArm, rig.LeftLeg, rig.RightLeg);
            interactor.Init(context, input, local);
            // The player is in the shared list before hands, sounds and moods are set up; moods
            // gets the same list, and it also holds players added later.
            context.Players.Add(local);
            hands.Init(context, input, motor, wobble);

            var sounds = root.AddComponent<PlayerSounds>();
            sounds.Init(context.Sound, context.Text, motor, wobble, hands, local);

            // The water spray, handed to the player's sounds.
            var sprayParent = Shapes.Group("WaterSpray", root.transform, Vector3.zero);
            var spray = sprayParent.AddComponent<Spray>();
            spray.Init(24, palette.Get(new Color(0.78f, 0.9f, 1f)), 9.8f);
            sounds.UseSpray(spray);

            // The animated face.
            var faceAnimator = root.AddComponent<FaceAnimator>();
            faceAnimator.Init(rig.Face, rig.HeadRadius, palette);

            var moods = root.AddComponent<PlayerMoods>();
            moods.Init(local, context.Players, context.Events, motor, wobble, faceAnimator);

            // The player's gadgets.
            var gadgets = root.AddComponent<PlayerGadgets>();
            gadgets.Init(context, context.Story.Progress.Wardrobe, index, local, input, motor, hands);

            // The moment catcher.
            var photographer = root.AddComponent<PhotoSnapper>();
            photographer.Init(context, wobble, rig, local);

            // The held tool.
            local.Tool = root.AddComponent<HeldTool>();
            // The tool is given the photographer, so the snapper has to exist before this line.
            local.Tool.Init(context, local, rig, motor, hands, photographer, interactor);

            // The kawaii avatar follows the learner's looks and the gender chosen for the soul.
            if (KawaiiAvatar.Enabled)
            {
                // The soul is read once here and captured by the lambda; a later change to the
                // soul is not seen through this copy.
                Soul choice = context.Story.Progress.Soul;
                var kawaii = root.AddComponent<KawaiiAvatar>();
                kawaii.FollowLook(context.Story.Progress.Looks, index);
                // Player one shows as a girl when the chosen gender is Woman, and player two shows
                // the opposite.
                kawaii.Init(rig, motor, wobble, hands, () => index == 0
                    ? choice.Gender != CharacterGender.Woman
                    : choice.Gender == CharacterGender.Woman);
            }

            return new PlayerRig
            {
                Root = root, Motor = motor, Input = input, Interactor = interactor, Hands = hands,
                Wobble = wobble, Local = local, Snapper = photographer,
            };
        }
    }

    /// <summary>The named pieces of a placed player, for the rest of the bootstrap to hook up.</summary>
    public sealed class PlayerRig
    {
        public GameObject Root;
        public PlayerMotor Motor;
        public LocalPlayerInput Input;
        public Interactor Interactor;
        public PlayerHands Hands;
        public PlayerWobble Wobble;
        public LocalPlayer Local;
        public PhotoSnapper Snapper;
    }
}

/*
 * Builds the city's landmark props out of primitive shapes: bulb strings, the generator cabinet
 * with its batteries and gear part, a phone booth, the park, the tower and the garage. Each
 * builder parents its meshes under one group transform, then attaches a behaviour such as
 * PowerBox, PhoneBooth, Spinner or Grabbable and hands it the pieces it drives. BatteryParts and
 * GearParts draw both the hidden models inside the cabinet and the loose pick-ups, so installed
 * and carried items look alike. The mission, objective and item ids passed to MissionItems.Create,
 * Story.Items.Register and PowerBox.Init have to match one another.
 */
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using UnityEngine;

namespace DralaRia.Game.World;

public sealed partial class ZenvovanCityBuilder
{
    // Strings of bulbs sagging between two points; each bulb joins the show's glow list.
    private void BulbString(Transform zone, Vector3 from, Vector3 to, float sag, int bulbs, Color[] colors, PowerPlantShow show, Material off)
    {
        // A single dark material is shared by every cable segment of the string.
        var wire = _palette.Get(GreyboxPalette.Dark);
        var prev = from;
        // The loop visits bulbs + 2 points, from t = 0 at the start anchor to t = 1 at the end
        // anchor, leaving bulbs + 1 cable segments; with 3 bulbs, t steps through 0, 0.25, 0.5,
        // 0.75 and 1.
        for (var i = 0; i <= bulbs + 1; i++)
        {
            var t = (float)i / (bulbs + 1);
            // The drop 4t(1 - t) is a parabola that is zero at both anchors and 1 at the middle,
            // so the midpoint hangs exactly sag below the straight line; with sag 0.8 the point at
            // t = 0.25 drops 0.8 × 4 × 0.25 × 0.75 = 0.6.
            var point = Vector3.Lerp(from, to, t) + Vector3.down * (sag * 4f * t * (1f - t));
            // The first point has no previous point, so cable drawing starts from the second
            // point.
            if (i > 0)
            {
                // The cube is scaled to the segment length along its local z and centred on the
                // midpoint, and LookRotation points that z axis from prev to point, so consecutive
                // segments meet end to end.
                var span = Vector3.Distance(prev, point);
                Shapes.Visual(PrimitiveType.Cube, "Cable", zone, (prev + point) * 0.5f,
                    new Vector3(0.03f, 0.03f, span), wire, Quaternion.LookRotation(point - prev));
            }

            // Bulbs go only on interior points, so none sit on the two anchors.
            if (i > 0 && i <= bulbs)
            {
                // Colours cycle from index i, so the first bulb takes colors[1 % Length]; with
                // three colours the bulbs run 1, 2, 0, 1 and so on. An empty array makes the
                // integer modulo throw.
                var color = colors[i % colors.Length];
                // The bulb hangs 0.12 below the wire and starts with the off material; the show
                // owns switching it.
                var bulb = Shapes.Visual(PrimitiveType.Sphere, "Bulb", zone, point + Vector3.down * 0.12f,
                    new Vector3(0.18f, 0.22f, 0.18f), off);
                // The show gets the bulb's renderer plus two materials for its colour: one from
                // the palette with the second flag set, and one with each channel scaled to 45
                // percent.
                show.Add(new PowerPlantShow.Glow(bulb.GetComponent<Renderer>(), _palette.Get(color, true),
                    _palette.Get(new Color(color.r * 0.45f, color.g * 0.45f, color.b * 0.45f))));
            }

            prev = point;
        }
    }

    // Generator cabinet for the power-outage mission: a tray with battery sockets, a lever, a warning
    // lamp and a post where the generator part shows once installed.
    private void BuildPowerBox(Transform zone, Vector3 localPosition)
    {
        // Every later position in this method is local to this group, so the whole cabinet moves
        // with localPosition.
        var group = Shapes.Group("PowerBox", zone, localPosition).transform;
        var painted = _palette.Get(new Color(1f, 0.78f, 0.2f));
        var dark = _palette.Get(GreyboxPalette.Dark);
        Shapes.Bevel("Cabinet", group, new Vector3(0f, 0.55f, 0f), new Vector3(2.4f, 1.1f, 1.2f), 0.12f, painted, solid: true);
        Shapes.Bevel("Door", group, new Vector3(0f, 0.5f, 0.58f), new Vector3(1.9f, 0.8f, 0.1f), 0.06f,
            _palette.Get(new Color(0.95f, 0.65f, 0.15f)));

        // Warning stripes and a lamp above.
        for (var stripe = 0; stripe < 3; stripe++)
        {
            // Three stripes sit at x = -0.5, 0 and 0.5, tilted 30 degrees about z, at z 0.64, just
            // ahead of the door's front face at 0.63.
            Shapes.Visual(PrimitiveType.Cube, "Stripe" + stripe, group,
                new Vector3(-0.5f + stripe * 0.5f, 0.25f, 0.64f), new Vector3(0.14f, 0.3f, 0.04f), dark, Quaternion.Euler(0, 0, 30f));
        }

        Shapes.Visual(PrimitiveType.Cylinder, "LampMast", group, new Vector3(-1f, 1.6f, -0.35f), new Vector3(0.1f, 0.5f, 0.1f), dark);
        // The lamp's renderer is passed to PowerBox at the end.
        var lamp = Shapes.Visual(PrimitiveType.Sphere, "Lamp", group, new Vector3(-1f, 2.2f, -0.35f), Vector3.one * 0.4f,
            _palette.Get(new Color(1f, 0.3f, 0.25f), true));

        // Tray with three sockets; each holds a hidden battery that shows once it is delivered.
        Shapes.Bevel("Tray", group, new Vector3(0f, 1.2f, 0.1f), new Vector3(2.1f, 0.2f, 0.9f), 0.05f, dark, solid: true);
        // Socket order runs left to right, x = -0.62, 0 and 0.62, and becomes the order of the
        // battery models handed to PowerBox.
        var sockets = new GameObject[3];
        for (var i = 0; i < 3; i++)
        {
            var x = -0.62f + i * 0.62f;
            Shapes.Visual(PrimitiveType.Cylinder, "Socket" + i, group, new Vector3(x, 1.32f, 0.1f),
                new Vector3(0.42f, 0.03f, 0.42f), _palette.Get(new Color(0.35f, 0.36f, 0.42f)));
            // Each socket holds a physics-free battery model, hidden at once and left for PowerBox
            // to reveal.
            sockets[i] = BatteryModel(group, new Vector3(x, 1.33f, 0.1f));
            sockets[i].SetActive(false);
        }

        // Delivery slot over the tray.
        var art = Shapes.Group("TraySlot", group, new Vector3(0f, 1.6f, 0.5f));
        // The slot's box, 2.8 × 1.6 × 2.2, is larger than the 2.4 × 1.1 × 1.2 cabinet and is
        // centred above the tray, so items brought near the top fall inside it.
        art.AddComponent<BoxCollider>().size = new Vector3(2.8f, 1.6f, 2.2f);
        // The DeliverySlot is handed to PowerBox as its delivery point.
        var slot = art.AddComponent<DeliverySlot>();

        // Lever rig; the arm and knob turn with it.
        var rig = Shapes.Group("Lever", group, new Vector3(1.32f, 0.7f, 0f)).transform;
        // The arm is a cylinder scaled 0.4 in y, 0.8 tall, centred 0.4 up, so it runs from the rig
        // origin to 0.8; turning the rig swings it about its base.
        Shapes.Visual(PrimitiveType.Cylinder, "Arm", rig, new Vector3(0f, 0.4f, 0f), new Vector3(0.1f, 0.4f, 0.1f), _palette.Get(GreyboxPalette.Stone));
        // The knob sits at 0.85, just above the arm's top end at 0.8.
        Shapes.Visual(PrimitiveType.Sphere, "Knob", rig, new Vector3(0f, 0.85f, 0f), Vector3.one * 0.26f, _palette.Get(new Color(0.95f, 0.25f, 0.25f)));

        // A cable at the back, and the post with the spinning part, hidden until it is installed.
        Shapes.Visual(PrimitiveType.Cylinder, "Cable", group, new Vector3(-1.6f, 0.1f, -1.3f), new Vector3(0.12f, 1.5f, 0.12f),
            dark, Quaternion.Euler(90, 30f, 0f));
        // The post spans 1.2 to 1.7, and its top meets the installed gear centred at 1.75.
        Shapes.Visual(PrimitiveType.Cylinder, "PartPost", group, new Vector3(0f, 1.45f, -0.42f),
            new Vector3(0.12f, 0.25f, 0.12f), dark);
        // The 90 degree turn about x stands the gear, which GearParts lays flat in the XZ plane,
        // on its edge.
        var install = Shapes.Group("InstalledPart", group, new Vector3(0f, 1.75f, -0.42f), Quaternion.Euler(90, 0, 0));
        GearParts(install.transform, Vector3.zero, Quaternion.identity);
        install.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 90f, 0f);
        // The gear and its spinner stay hidden until PowerBox shows this model.
        install.SetActive(false);

        // The two inputs tie each item id to its objective, the models to reveal and a text key;
        // these ids match the ones BuildBatteries and RegisterPartDrop use for the same mission.
        group.gameObject.AddComponent<PowerBox>().Init(_context, "object.generator", "mission.power_outage",
            new[]
            {
                new PowerBoxInput { ItemId = "item.battery", ObjectiveId = "count_batteries", Models = sockets, NotNeededKey = "generator.battery_not_needed" },
                new PowerBoxInput { ItemId = "item.generator_part", ObjectiveId = "install_part", Models = new[] { install }, NotNeededKey = "generator.part_not_needed" }
            },
            rig, lamp.GetComponent<Renderer>(), slot);
    }

    // The battery cell shown in a tray socket.
    private GameObject BatteryModel(Transform parent, Vector3 localPosition)
    {
        // The model has the same visuals as the pick-up from Battery, but no collider, rigidbody
        // or Grabbable.
        var group = Shapes.Group("Battery", parent, localPosition);
        BatteryParts(group.transform, Vector3.zero);
        return group;
    }

    /// <summary>
    /// Each unit cylinder is 2 tall at scale 1, so the body's y scale of 0.37 gives it a height of
    /// 0.74, and centred at 0.37 its bottom rests on basePosition; the terminal tops out at 0.83.
    /// </summary>
    private void BatteryParts(Transform parent, Vector3 basePosition)
    {
        Shapes.Visual(PrimitiveType.Cylinder, "Body", parent, basePosition + new Vector3(0f, 0.37f, 0f),
            new Vector3(0.42f, 0.37f, 0.42f), _palette.Get(new Color(0.3f, 0.8f, 0.4f)));
        Shapes.Visual(PrimitiveType.Cylinder, "Band", parent, basePosition + new Vector3(0f, 0.5f, 0f),
            new Vector3(0.44f, 0.07f, 0.44f), _palette.Get(new Color(1f, 0.9f, 0.3f), true));
        Shapes.Visual(PrimitiveType.Cylinder, "Terminal", parent, basePosition + new Vector3(0f, 0.78f, 0f),
            new Vector3(0.16f, 0.05f, 0.16f), _palette.Get(GreyboxPalette.Stone));
    }

    // The generator part as a pick-up on the ground; handing it in puts it back and toasts everyone.
    private void RegisterPartDrop(Vector3 position) =>
        RegisterItemDrop("mission.power_outage", "install_part", "item.generator_part", "item.generator_part.name",
            position, GeneratorPart);

    /// <summary>
    /// Creates the mission pick-up at a single position, present only on its own objective step,
    /// and registers a story handler under itemId that returns the item.
    /// </summary>
    private void RegisterItemDrop(string missionId, string objectiveId, string itemId, string nameKey, Vector3 position,
        System.Func<Vector3, GameObject> make)
    {
        // The first lambda argument is not used; make receives only the local position.
        var items = MissionItems.Create(_context, missionId, objectiveId, _root, new[] { position },
            (_, local) => make(local), onlyOnItsStep: true);
        _context.Story.Items.Register(itemId, () =>
        {
            // If PutBack fails, the handler reports false and no toast is sent.
            if (!items.PutBack()) return false;
            // Every player gets the item-received toast with the item's localized name filled in.
            _context.Players.ToastAll(_context.Text.Format("toast.item_received", _context.Text.Get(nameKey)), "gift");
            return true;
        });
    }

    // The replacement gear the player can pick up and carry to the cabinet.
    private GameObject GeneratorPart(Vector3 position)
    {
        // The part is parented to the city root, so position is local to that root.
        var part = Shapes.Group("GeneratorPart", _root, position);
        // The flat box covers the gear: the teeth reach about 0.32 from the centre, so 0.62 spans
        // their width, and 0.14 covers their thickness.
        part.AddComponent<BoxCollider>().size = new Vector3(0.62f, 0.14f, 0.62f);
        GearParts(part.transform, Vector3.zero, Quaternion.identity);
        var body = part.AddComponent<Rigidbody>();
        body.mass = 1f;
        body.interpolation = RigidbodyInterpolation.Interpolate;
        // The part gets the same first damping value as the battery and a lower second one, 0.4
        // against 0.6.
        PhysicsTools.PhysicsCompat.SetDamping(body, 0.05f, 0.4f);
        // The grab id matches the item id the PowerBox input expects.
        part.AddComponent<Grabbable>().Init("item.generator_part");
        // A point light above the part makes it easy to spot.
        Spark(part.transform, new Color(1f, 0.65f, 0.25f));
        return part;
    }

    // The gear: a disc with eight teeth and a glowing hub. An optional color tints the disc and teeth.
    private void GearParts(Transform parent, Vector3 center, Quaternion rotation, Color? color = null)
    {
        // Without a colour, disc and teeth are orange; the hub always keeps its own glowing cyan.
        var paint = _palette.Get(color ?? new Color(1f, 0.55f, 0.15f));
        var gear = Shapes.Group("Gear", parent, center, rotation).transform;
        Shapes.Visual(PrimitiveType.Cylinder, "Disc", gear, Vector3.zero, new Vector3(0.48f, 0.05f, 0.48f), paint);
        for (var tooth = 0; tooth < 8; tooth++)
        {
            // Eight teeth at 45 degree steps go fully round the disc.
            var angle = tooth * 45f;
            // Rotating forward about y gives each tooth's outward direction; a tooth centre at
            // 0.27 sits just outside the disc radius of 0.24, and its depth of 0.1 overlaps the
            // rim.
            var direction = Quaternion.Euler(0, angle, 0) * Vector3.forward;
            Shapes.Visual(PrimitiveType.Cube, "Tooth" + tooth, gear, direction * 0.27f,
                new Vector3(0.11f, 0.1f, 0.1f), paint, Quaternion.Euler(0, angle, 0));
        }

        // The hub is thicker than the disc, 0.07 against 0.05, so it stands out on both faces.
        Shapes.Visual(PrimitiveType.Cylinder, "Hub", gear, Vector3.zero, new Vector3(0.18f, 0.07f, 0.18f),
            _palette.Get(new Color(0.4f, 0.95f, 1f), true));
    }

    // A little red phone booth: glass walls on three sides, a stepped red roof with a glowing crown,
    // a sign, a phone on the back wall, and a swing door at the front. The player interacts with the door.
    private void PhoneBooth(Transform parent, Vector3 localPosition, Quaternion localRotation)
    {
        var group = Shapes.Group("PhoneBooth", parent, localPosition, localRotation).transform;
        var red = _palette.Get(new Color(0.9f, 0.15f, 0.15f));
        var glass = _palette.Get(new Color(0.78f, 0.93f, 1f));
        var dark = _palette.Get(GreyboxPalette.Dark);
        // One box covers the whole booth, 1.3 wide and from the ground to 2.9 high, instead of one
        // collider per part.
        var collider = group.gameObject.AddComponent<BoxCollider>();
        collider.center = new Vector3(0f, 1.45f, 0f);
        collider.size = new Vector3(1.3f, 2.9f, 1.3f);

        // Raised base block.
        Shapes.Bevel("Base", group, new Vector3(0f, 0.08f, 0f), new Vector3(1.45f, 0.16f, 1.45f), 0.04f, dark);

        // Four corner posts.
        for (var x = -1; x <= 1; x += 2)
        for (var z = -1; z <= 1; z += 2)
        {
            // The posts stand at the four corners, ±0.56, and span 0.16 to 2.68, so they rest on
            // the base.
            Shapes.Bevel("Post", group, new Vector3(x * 0.56f, 1.42f, z * 0.56f), new Vector3(0.16f, 2.52f, 0.16f), 0.03f, red);
        }

        // Back and side glass; the front is left to the swing door.
        GlassPanel(group, new Vector3(0f, 1.35f, -0.56f), Quaternion.identity, glass, red);
        // The side panels are turned 90 degrees so their width runs along z.
        GlassPanel(group, new Vector3(-0.56f, 1.35f, 0f), Quaternion.Euler(0, 90, 0), glass, red);
        GlassPanel(group, new Vector3(0.56f, 1.35f, 0f), Quaternion.Euler(0, 90, 0), glass, red);

        // Stepped roof with a glowing crown.
        Shapes.Bevel("Roof", group, new Vector3(0f, 2.78f, 0f), new Vector3(1.4f, 0.22f, 1.4f), 0.05f, red);
        Shapes.Bevel("RoofTop", group, new Vector3(0f, 2.95f, 0f), new Vector3(1.1f, 0.14f, 1.1f), 0.05f, red);
        Shapes.Visual(PrimitiveType.Sphere, "Crown", group, new Vector3(0f, 3.08f, 0f), new Vector3(0.24f, 0.16f, 0.24f), _palette.Get(new Color(1f, 0.82f, 0.25f), true));

        // Sign: dark band on the front with the word.
        Shapes.Visual(PrimitiveType.Cube, "SignBand", group, new Vector3(0f, 2.5f, 0.62f), new Vector3(1f, 0.22f, 0.04f), dark);
        // The label sits at z 0.65, just ahead of the band's front face at 0.62, and faces +z, out
        // of the booth.
        Shapes.Label(_context.Text.Get("booth.sign"), group, new Vector3(0f, 2.5f, 0.65f), 0.14f, GreyboxPalette.White, facesPositiveZ: true, _context.Fonts.Heavy);

        // The phone on the back wall, with the handset beside it.
        Shapes.Bevel("Phone", group, new Vector3(0f, 1.45f, -0.45f), new Vector3(0.32f, 0.42f, 0.14f), 0.03f, dark);
        Shapes.Visual(PrimitiveType.Capsule, "Handset", group, new Vector3(-0.2f, 1.5f, -0.4f), new Vector3(0.08f, 0.14f, 0.08f), dark);

        // Swing door, hinged on its left edge.
        var door = Shapes.Group("Door", group, new Vector3(-0.48f, 0f, 0.58f)).transform;
        // The door group's origin is the hinge at x = -0.48; a 0.96 wide panel centred 0.48 from
        // it spans from the hinge to the free edge, so rotating the group swings it about that
        // edge.
        GlassPanel(door, new Vector3(0.48f, 1.35f, 0f), Quaternion.identity, glass, red);
        // The handle at 0.84 sits near the free edge, away from the hinge.
        Shapes.Visual(PrimitiveType.Cube, "Handle", door, new Vector3(0.84f, 1.3f, 0.06f), new Vector3(0.05f, 0.22f, 0.05f),
            _palette.Get(GreyboxPalette.Stone));

        // Player-side interaction point: just outside the door.
        var front = Shapes.Group("Front", group, new Vector3(0f, 1.2f, 0.7f)).transform;
        // The booth behaviour receives the door transform to swing and the front point outside the
        // door.
        group.gameObject.AddComponent<PhoneBooth>().Init(_context, door, front);
    }

    /// <summary>
    /// A glass sheet with three horizontal bars at -0.5, 0 and 0.5 and one vertical mullion; the
    /// frame pieces are 0.07 deep against the glass's 0.04, so they stand out on both sides.
    /// </summary>
    private static void GlassPanel(Transform parent, Vector3 localPosition, Quaternion localRotation, Material glass, Material frame)
    {
        var pane = Shapes.Group("Pane", parent, localPosition, localRotation).transform;
        Shapes.Visual(PrimitiveType.Cube, "Glass", pane, Vector3.zero, new Vector3(0.96f, 2.1f, 0.04f), glass);
        for (var bar = 0; bar < 3; bar++)
        {
            Shapes.Visual(PrimitiveType.Cube, "Bar" + bar, pane, new Vector3(0f, -0.5f + bar * 0.5f, 0f),
                new Vector3(0.96f, 0.05f, 0.07f), frame);
        }

        Shapes.Visual(PrimitiveType.Cube, "Mullion", pane, Vector3.zero, new Vector3(0.05f, 2.1f, 0.07f), frame);
    }

    // Batteries to find around town for the generator; pure pick-up, in any order.
    private void BuildBatteries() =>
        MissionItems.Create(_context, "mission.power_outage", "count_batteries", _root, BatterySpots,
            (_, position) => Battery(position), onlyOnItsStep: false);

    /// <summary>
    /// The loose battery is the same model as in the sockets, with a collider, physics and a grab
    /// handle added.
    /// </summary>
    private GameObject Battery(Vector3 position)
    {
        var battery = Shapes.Group("Battery", _root, position);
        var collider = battery.AddComponent<CapsuleCollider>();
        collider.radius = 0.21f;
        // A height of 0.84 centred at 0.41 covers -0.01 to 0.83, the battery's body from its base
        // up to the top of its terminal.
        collider.height = 0.84f;
        collider.center = new Vector3(0f, 0.41f, 0f);
        BatteryParts(battery.transform, Vector3.zero);
        var body = battery.AddComponent<Rigidbody>();
        // The battery is heavier than the generator part, 1.5 against 1.
        body.mass = 1.5f;
        body.interpolation = RigidbodyInterpolation.Interpolate;
        PhysicsTools.PhysicsCompat.SetDamping(body, 0.05f, 0.6f);
        body.centerOfMass = new Vector3(0f, 0.08f, 0f); // low center of mass so it settles upright
        // The grab id matches the battery input's ItemId in BuildPowerBox.
        battery.AddComponent<Grabbable>().Init("item.battery");
        Spark(battery.transform, new Color(0.5f, 1f, 0.55f));
        return battery;
    }

    /// <summary>
    /// Adds a point light 1.1 above the item; SetParent with false keeps the local offset relative
    /// to the item.
    /// </summary>
    private static void Spark(Transform item, Color color)
    {
        var glow = new GameObject("Glow").AddComponent<Light>();
        glow.transform.SetParent(item, false);
        glow.transform.localPosition = new Vector3(0f, 1.1f, 0f);
        glow.type = LightType.Point;
        glow.color = color;
        glow.range = 3.5f;
        glow.intensity = 1.5f;
    }

    // The park: a lawn with a small hill, a few trees, benches, and a secret spot with a staircase.
    private void BuildPark(Vector3 center)
    {
        // The park is turned toward the plaza, so every position below is local to that facing.
        var park = Shapes.Group("Park", _root, center, FacingPlaza(center)).transform;
        // A unit cylinder scaled 34 across gives a lawn disc 34 wide.
        Shapes.Visual(PrimitiveType.Cylinder, "Lawn", park, new Vector3(0f, 0.02f, 0f), new Vector3(34f, 0.02f, 34f),
            _palette.Ground(new Color(0.45f, 0.75f, 0.38f), new Vector2(34f, 34f)));
        // The hill sphere is 18 wide and 6 tall, centred 1.6 below ground, so only a cap rising to
        // 1.4 shows.
        Shapes.Solid(PrimitiveType.Sphere, "Hill", park, new Vector3(4f, -1.6f, -4f), new Vector3(18f, 6f, 18f),
            _palette.Get(new Color(0.5f, 0.78f, 0.4f)));

        // The angle steps 0.7 radians per tree, covering about 321 degrees; the x radius is 11, 13
        // or 15 by i % 3 and the z radius 11 or 14 by i % 2. For i = 4, the angle is 2.8 with x
        // radius 13 and z radius 11, which gives about (-12.3, 3.7).
        for (var i = 0; i < 9; i++)
        {
            var angle = i * 0.7f;
            var radius = 11f + (i % 3) * 2f;
            // Tree takes a world point, so the local spot goes through park.TransformPoint to
            // carry the park's rotation.
            Tree(park.TransformPoint(new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * (11f + (i % 2) * 3f))), 0.9f + (i % 3) * 0.15f);
        }

        Bench(park, new Vector3(-4f, 0f, 6f), Quaternion.Euler(0, 160, 0));
        Bench(park, new Vector3(-7f, 0f, -2f), Quaternion.Euler(0, 100, 0));

        // Secret spot behind the hill: a staircase of posts up to a lookout with a spinning star and a
        // discover zone.
        var secret = Shapes.Group("SecretSpot", park, new Vector3(-10f, 0f, -12f)).transform;
        // Six posts step 1.9 in x and 0.6 in z. Each is a cylinder scaled height / 2 and centred
        // at height / 2, so it stands on the ground at its full height, from 0.8 up to 4.55.
        for (var step = 0; step < 6; step++)
        {
            var height = 0.8f + step * 0.75f;
            Shapes.Solid(PrimitiveType.Cylinder, "Post" + step, secret, new Vector3(step * 1.9f, height / 2f, step * 0.6f),
                new Vector3(1.2f, height / 2f, 1.2f), _palette.Get(new Color(0.7f, 0.55f, 0.4f)));
        }

        // The lookout continues the line of posts, and its top at 4.8 sits just above the last
        // post at 4.55.
        var lookout = new Vector3(11.7f, 0f, 3.6f);
        Shapes.Solid(PrimitiveType.Cylinder, "Lookout", secret, lookout + Vector3.up * 2.4f, new Vector3(3.2f, 2.4f, 3.2f),
            _palette.Get(new Color(0.7f, 0.55f, 0.4f)));
        // The star floats at 5.6, above the lookout top, turned 45 degrees on two axes.
        var star = Shapes.Visual(PrimitiveType.Cube, "Star", secret, lookout + Vector3.up * 5.6f, Vector3.one * 0.6f,
            _palette.Get(new Color(1f, 0.9f, 0.3f), true), Quaternion.Euler(45, 0, 45));
        var spin = star.AddComponent<Spinner>();
        spin.degreesPerSecond = new Vector3(0f, 120f, 0f);
        spin.bobAmplitude = 0.2f;
        // The discovery zone is centred on the lookout top, so the player has to climb the posts
        // to trigger it.
        Discovery(secret, "location.secret_spot", "place.secret_spot", lookout + Vector3.up * 4.8f, new Vector3(3f, 3f, 3f));

        // A few rocks on the lawn.
        var rocks = new[] { new Vector3(-9f, 0f, 9f), new Vector3(10f, 0f, 8f), new Vector3(-12f, 0f, -3f) };
        for (var i = 0; i < rocks.Length; i++)
        {
            // Each rock is picked by index and turned i × 110 degrees, so the three differ.
            _art.Spawn(_art.Pick("rocks", i), park, rocks[i], i * 110f, ArtCollision.Box, 1f);
        }

        // The park's discovery box, 30 × 6 wide, fits inside the 34 wide lawn.
        Discovery(park, "location.park", "place.park", Vector3.zero, new Vector3(30f, 6f, 30f));
    }

    // The mysterious tower: a tall shaft with a flat top, a floating orb ringed by spinning shards and
    // lit from within, and a sealed door at its foot.
    private void BuildTower(Vector3 position)
    {
        var tower = Shapes.Group("MysteriousTower", _root, position, FacingPlaza(position)).transform;
        // The shaft cylinder is 6 wide and 28 tall, from the ground to 28; the top slab covers 28
        // to 28.8.
        Shapes.Solid(PrimitiveType.Cylinder, "Shaft", tower, new Vector3(0f, 14f, 0f), new Vector3(6f, 14f, 6f),
            _palette.Get(new Color(0.48f, 0.42f, 0.62f)));
        Shapes.Solid(PrimitiveType.Cylinder, "Top", tower, new Vector3(0f, 28.4f, 0f), new Vector3(8f, 0.4f, 8f),
            _palette.Get(new Color(0.35f, 0.3f, 0.5f)));
        // The orb is 3.2 across and floats about 2.7 above the slab; its spinner only bobs it.
        var orb = Shapes.Visual(PrimitiveType.Sphere, "Orb", tower, new Vector3(0f, 31.5f, 0f), Vector3.one * 3.2f,
            _palette.Get(new Color(0.75f, 0.45f, 1f), true)).AddComponent<Spinner>();
        orb.bobAmplitude = 0.6f;
        orb.bobSpeed = 0.8f;

        var ring = Shapes.Group("Ring", tower, new Vector3(0f, 31.5f, 0f)).transform;
        // The ring has its own spinner at 25 degrees per second, so the shards turn separately
        // from the orb.
        ring.gameObject.AddComponent<Spinner>().degreesPerSecond = new Vector3(0f, 25f, 0f);
        for (var shard = 0; shard < 10; shard++)
        {
            // Ten shards are spaced 36 degrees apart at radius 3.4, clear of the orb's radius of
            // 1.6.
            var angle = shard * Mathf.PI * 2f / 10f;
            Shapes.Visual(PrimitiveType.Cube, "Shard" + shard, ring, new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * 3.4f,
                new Vector3(0.4f, 0.9f, 0.4f), _palette.Get(new Color(0.9f, 0.8f, 1f), true));
        }

        // The light sits at the orb's centre, with a range of 25 so it reaches the ground around
        // the tower.
        var glow = new GameObject("OrbLight").AddComponent<Light>();
        glow.transform.SetParent(tower, false);
        glow.transform.localPosition = new Vector3(0f, 31.5f, 0f);
        glow.type = LightType.Point;
        glow.color = new Color(0.8f, 0.5f, 1f);
        glow.range = 25f;
        glow.intensity = 2f;

        // The door sits at z 3.02, just outside the shaft's radius of 3, so it shows on the
        // surface.
        Shapes.Visual(PrimitiveType.Cube, "SealedDoor", tower, new Vector3(0f, 1.4f, 3.02f), new Vector3(1.8f, 2.8f, 0.1f),
            _palette.Get(new Color(0.25f, 0.2f, 0.35f)));
        Discovery(tower, "location.tower", "place.tower", Vector3.zero, new Vector3(16f, 6f, 16f));
    }

    // The garage: a lit, flat-roofed workshop with shutters on the street face and a scooter out front.
    private void BuildGarage(Vector3 position)
    {
        var size = new Vector3(9f, 5f, 8f);
        var style = new LandmarkStyle
        {
            Name = "Garage", NameKey = "place.garage", Size = size, RoofShape = RoofShape.Flat, Lit = true, Door = false,
            Wall = new Color(0.62f, 0.78f, 0.88f), Trim = new Color(0.3f, 0.36f, 0.46f), Roof = new Color(0.36f, 0.42f, 0.52f),
            Accent = new Color(0.95f, 0.6f, 0.2f)
        };
        // Building returns the interior transform; the shutters, scooter and zone below are placed
        // relative to it.
        var interior = Building(position, style);

        // Shutters on the street face, in alternating shades.
        for (var shutter = 0; shutter < 6; shutter++)
        {
            // Six shutters rise from 0.4 in 0.55 steps, alternating stone and grey, at 0.17 in
            // front of the street wall at size.z / 2.
            Shapes.Visual(PrimitiveType.Cube, "Shutter" + shutter, interior, new Vector3(0f, 0.4f + shutter * 0.55f, size.z / 2f + 0.17f),
                new Vector3(5f, 0.45f, 0.08f), _palette.Get(shutter % 2 == 0 ? GreyboxPalette.Stone : new Color(0.7f, 0.72f, 0.78f)));
        }

        // A customer's scooter parked out front.
        _vehicles.Scooter(interior, new Vector3(3.6f, 0f, size.z / 2f + 2f), 70f);

        // The zone lies 4 in front of the street face and is 6 wider than the building.
        Discovery(interior, "location.garage", "place.garage", new Vector3(0f, 0f, size.z / 2f + 4f), new Vector3(size.x + 6f, 4f, 9f));
    }
}

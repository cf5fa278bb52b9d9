using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Sounds;
using DralaRia.Game.Vehicles;
using DralaRia.Game.Work;
using UnityEngine;

namespace DralaRia.Game.World {
  public sealed partial class VehicleBuilder {
    /// <summary>
    /// One parked, lock-wired car: physics, engine sound, wheels, key and driver's seat.
    /// Body is the model-kit car when the kit covers the art id, otherwise the art piece;
    /// either way it gets a box collider.
    /// </summary>
    (Transform root, Seat seat, CarLock carLock, Vector3 worldSize) Parked(Transform parent, string modelId, Vector3 position, float yaw, int index) {
      CarShell shell = SpawnCar(modelId, parent, position, yaw, "Car" + index);
      if (shell == null) return (null, null, null, Vector3.zero);
      GameObject go = shell.Root.gameObject;
      Rigidbody body = go.AddComponent<Rigidbody>();
      body.mass = CarMass;
      CarPhysics car = go.AddComponent<CarPhysics>();
      car.Configure(CarTuning.Car(shell.WorldSize.z));
      VehicleSounds.Add(go, _sounds, VehicleVoice.Car);
      Dress(shell, car);
      Vector3 size = shell.LocalSize;
      float scale = shell.Scale;
      Transform driver = Shapes.Group("Driver", shell.Root, new Vector3(0f, size.y * 0.25f, 0f)).transform;
      // Exit spot just outside the driver's door, a little above the ground.
      Vector3 door = new Vector3(-(size.x * scale / 2f + 0.7f), 0.1f - size.y * 0.25f * scale, 0f);
      string keyId = CarKeyPrefix + index;
      CarLock carLock = new CarLock(keyId);
      Seat seat = go.AddComponent<Seat>();
      seat.Init(CarId, "prompt.drive", driver, door, SeatPose.Hidden, body, car, carLock);
      _keysToHide.Add((shell.Root, shell.ModelId, keyId, index, carLock));
      return (shell.Root, seat, carLock, shell.WorldSize);
    }

    // Art id to its model-kit car id ("car_" plus the part after the dot); null for an empty id.
    static string OurCar(string artId) {
      // Only null or empty gives null. An id without a dot is used whole, because IndexOf returns
      // -1 and Substring(0) is the full string.
      if (string.IsNullOrEmpty(artId)) return null;
      int dot = artId.IndexOf('.');
      return "car_" + artId.Substring(dot + 1).Replace('-', '_');
    }

    // A new parked car: the model-kit car when the kit covers the id, with a box collider
    // around its measured bounds, else the art piece with its own box collider.
    CarShell SpawnCar(string artId, Transform parent, Vector3 position, float yaw, string name) {
      string ours = OurCar(artId);
      if (ours != null && ModelKit.Has(ours)) {
        GameObject group = Shapes.Group(name, parent, position, Quaternion.Euler(0f, yaw, 0f));
        Transform root = group.transform;
        PlacedModel model = ModelKit.Place(ours, root, _palette);
        // The kit car's bounds are measured in its own root space, so the collider fits whatever
        // the kit placed. Scale stays at its default, and LocalSize doubles as WorldSize.
        Bounds local = LocalBounds(root, root);
        // A kit car with no mesh in it measures an empty box; it keeps a plain car's size, so it
        // still rests on the road.
        if (local.size == Vector3.zero) local = new Bounds(new Vector3(0f, 0.75f, 0f), new Vector3(1.9f, 1.5f, 4.2f));
        BoxCollider hull = group.gameObject.AddComponent<BoxCollider>();
        hull.center = local.center;
        hull.size = local.size;
        return new CarShell { Root = root, LocalSize = local.size, WorldSize = local.size, Model = model, ModelId = ours };
      }
      ArtPiece art = _art.Spawn(artId, parent, position, yaw, ArtCollision.Box);
      if (art == null) return null;
      // Art pieces take the root's x lossy scale as the uniform scale used for the door exit
      // offset.
      return new CarShell { Root = art.Root, LocalSize = art.LocalSize, Scale = art.Root.lossyScale.x, WorldSize = art.WorldSize, ModelId = artId };
    }

    // Wheels and lights for a freshly built shell. Model-kit cars get their kit wheels,
    // steer axle first; the police car also gets its flashing lights and siren. Shells
    // without a model get nothing here.
    void Dress(CarShell shell, CarPhysics car) {
      PlacedModel model = shell.Model;
      if (model == null) return;
      Transform wheel = model.Part("Wheel_FL");
      // The radius comes from the front-left wheel's height, or 0.34 when the model has no such
      // part.
      float radius = wheel != null ? LocalBounds(wheel, wheel).size.y / 2f : 0.34f;
      shell.Root.gameObject.AddComponent<VehicleWheels>().Init(car,
        new[] { wheel, model.Part("Wheel_FR"), model.Part("Wheel_RL"), model.Part("Wheel_RR") },
        new[] { true, true, false, false }, radius);
      if (shell.ModelId != "car_police") return;
      shell.Root.gameObject.AddComponent<EmergencyLights>().Init(car, _sounds, model.Renderers("FlashA"), model.Renderers("FlashB"),
        _palette.Get(new Color(0.23f, 0.51f, 1f), true), _palette.Get(new Color(0.22f, 0.24f, 0.32f), false),
        new Vector3(-0.3f, shell.LocalSize.y + 0.1f, 0f), "vehicle.siren.wail", _palette.Get(new Color(1f, 0.23f, 0.23f), true));
    }

    // Bounds of every mesh beneath the hierarchy, inactive ones included, measured as the
    // eight mapped corners of each local box in `space` — model parts carry their own
    // rotations, so a part's own bounds would not line up with `space`.
    static Bounds LocalBounds(Transform of, Transform space) {
      bool first = true;
      Bounds bounds = new Bounds();
      foreach (MeshFilter mesh in of.GetComponentsInChildren<MeshFilter>(true)) {
        if (mesh.sharedMesh == null) continue;
        Bounds local = mesh.sharedMesh.bounds;
        for (int corner = 0; corner < 8; corner++) {
          Vector3 cornerPoint = local.center + Vector3.Scale(local.extents,
            new Vector3((corner & 1) == 0 ? -1f : 1f, (corner & 2) == 0 ? -1f : 1f, (corner & 4) == 0 ? -1f : 1f));
          Vector3 point = space.InverseTransformPoint(mesh.transform.TransformPoint(cornerPoint));
          // The first corner seeds the bounds, so the result is never stretched toward the origin.
          // With no meshes, the result is an empty box at the origin.
          if (first) { bounds = new Bounds(point, Vector3.zero); first = false; }
          else bounds.Encapsulate(point);
        }
      }
      return bounds;
    }

    /// <summary>
    /// A box truck with a cab up front and a cargo bed behind, opened by two rear doors and a
    /// ramp. Delivery: a yellow body with parcels in the bed and a delivery job board.
    /// Ambulance: white with red markings, a stretcher and a first-aid kit in the bed.
    /// Both are driven from the same kind of locked seat with their own key.
    /// </summary>
    public void CargoTruck(Transform parent, CargoKind kind, Vector3 position, float yaw, int index = 0) {
      bool ambulance = kind == CargoKind.Ambulance;
      float length = ambulance ? 5.6f : 6.2f, width = 2.3f;
      float cabLen = ambulance ? 1.7f : 1.9f, cabH = ambulance ? 1.95f : 2.1f;
      float front = length / 2f, rear = front - cabLen; // Z of the front end and the cab's rear face
      // Cargo bed length and centre run from the cab's rear face back to the rear end at -front.
      // Delivery example: length 6.2 and cab 1.9 give front 3.1, rear 1.2, floor 4.3 and centerZ
      // -0.95.
      float floor = rear - (-front), centerZ = (rear + -front) / 2f;

      GameObject group = Shapes.Group(ambulance ? "Ambulance" : "DeliveryTruck", parent, position, Quaternion.Euler(0f, yaw, 0f));
      Transform root = group.transform;
      Material paint = _palette.Get(ambulance ? GreyboxPalette.White : new Color(1f, 0.82f, 0.25f));
      Material plastic = _palette.Get(ambulance ? GreyboxPalette.White : new Color(0.93f, 0.90f, 0.84f));
      Material band = _palette.Get(ambulance ? new Color(0.9f, 0.18f, 0.2f) : new Color(0.25f, 0.42f, 0.85f));
      Material rubber = _palette.Get(GreyboxPalette.Dark);
      Material glass = _palette.Get(new Color(0.55f, 0.8f, 0.95f));
      // One solid box collider under the whole rig.
      PlacedModel model = ModelKit.Place(ambulance ? "ambulance" : "truck_delivery", root, _palette);
      // With a placed model, the Hull calls below get false and the primitive-only visuals are
      // skipped, so the model supplies the look. Without one, the primitive parts are drawn.
      bool useParts = model == null;
      BoxCollider chassis = group.AddComponent<BoxCollider>();
      chassis.center = new Vector3(0f, 0.35f, 0f);
      chassis.size = new Vector3(width, 0.7f, length);
      // Underside slab, drawn only when there is no model.
      if (useParts) Shapes.Visual(PrimitiveType.Cube, "Chassis", root, new Vector3(0f, 0.45f, 0f),
        new Vector3(width - 0.1f, 0.5f, length - 0.1f), rubber, null);

      // Delivery example: frontWheelZ is -3.1 + 1.1 = -2.0 and rearWheelZ is 3.1 - 1.045 = 2.055.
      // The tuning below derives wheelbase and rear axle from these two values.
      float frontWheelZ = -length / 2f + 1.1f, rearWheelZ = length / 2f - cabLen * 0.55f;
      foreach (int side in new[] { -1, 1 } ) {
        if (!useParts) continue;
        foreach (float z in new[] { frontWheelZ, rearWheelZ })
          Shapes.Visual(PrimitiveType.Cylinder, "Wheel", root, new Vector3(side * (width / 2f - 0.15f), 0.42f, z), new Vector3(0.84f, 0.17f, 0.84f), rubber, Quaternion.Euler(0f, 0f, 90f));
      }

      // Cab, at the front.
      float cabCenterZ = length / 2f - cabLen / 2f;
      Hull(Shapes.Bevel("Cab", root, new Vector3(0f, 1.55f, cabCenterZ), new Vector3(width, 1.7f, cabLen), 0.12f, paint), useParts);
      if (useParts) {
        Shapes.Visual(PrimitiveType.Cube, "Windscreen", root, new Vector3(0f, 1.85f, length / 2f + 0.005f), new Vector3(width - 0.3f, 0.7f, 0.04f), glass, null);
        foreach (int side in new[] { -1, 1 }) {
          Shapes.Visual(PrimitiveType.Cube, "SideWindow", root, new Vector3(side * (width / 2f + 0.005f), 1.85f, cabCenterZ + 0.15f), new Vector3(0.04f, 0.6f, cabLen * 0.55f), glass, null);
          Shapes.Visual(PrimitiveType.Cube, "Headlight", root, new Vector3(side * (width / 2f - 0.3f), 0.95f, length / 2f + 0.01f), new Vector3(0.35f, 0.18f, 0.04f), _palette.Get(new Color(1f, 0.97f, 0.8f), true), null);
        }
      }

      // Cargo bed: floor, side walls, roof and the wall behind the cab.
      Hull(Shapes.Bevel("Floor", root, new Vector3(0f, 0.66f, centerZ), new Vector3(width - 0.04f, 0.08f, floor), 0.02f, _palette.Get(new Color(0.55f, 0.56f, 0.62f))), useParts);
      foreach (int side in new[] { -1, 1 })
        Hull(Shapes.Bevel("Side", root, new Vector3(side * (width / 2f - 0.05f), 0.7f + cabH / 2f, centerZ), new Vector3(0.1f, cabH, floor), 0.03f, plastic), useParts);
      Hull(Shapes.Bevel("Roof", root, new Vector3(0f, 0.7f + cabH + 0.06f, centerZ), new Vector3(width, 0.12f, floor + 0.02f), 0.04f, plastic), useParts);
      Hull(Shapes.Bevel("FrontWall", root, new Vector3(0f, 0.7f + cabH / 2f, rear - 0.05f), new Vector3(width, cabH, 0.1f), 0.03f, plastic), useParts);
      // Arch bumps over the back axle, added only alongside the model.
      if (!useParts)
        foreach (int side in new[] { -1, 1 })
          Hull(Shapes.Bevel("WheelWell", root, new Vector3(side * 0.95f, 0.83f, frontWheelZ), new Vector3(0.2f, 0.26f, 1.1f), 0.05f, plastic), false);
      // Interior light with a short range, so it stays inside the bed.
      Light bar = Shapes.Group("CargoLight", root, new Vector3(0f, 0.7f + cabH - 0.1f, centerZ)).AddComponent<Light>();
      // Range equals the bed length, so the light reaches about one bed length from its centre.
      bar.type = LightType.Point; bar.range = floor; bar.intensity = 0.8f;
      bar.shadows = LightShadows.None;

      if (ambulance) {
        foreach (int side in new[] { -1, 1 } ) {
          // A model brings its own markings, so none of the striping, cross or sirens are drawn
          // for it. Breaking out ends both sides at once.
          if (!useParts) break;
          float x = side * (width / 2f + 0.01f);
          Shapes.Visual(PrimitiveType.Cube, "Stripe", root, new Vector3(x, 1.05f, 0f), new Vector3(0.02f, 0.22f, length - 0.2f), band, null);
          Shapes.Visual(PrimitiveType.Cube, "CrossV", root, new Vector3(x, 2f, centerZ), new Vector3(0.02f, 0.75f, 0.25f), band, null);
          Shapes.Visual(PrimitiveType.Cube, "CrossH", root, new Vector3(x, 2f, centerZ), new Vector3(0.02f, 0.25f, 0.75f), band, null);
          Shapes.Visual(PrimitiveType.Cube, "Siren", root, new Vector3(side * 0.4f, 2.48f, cabCenterZ), new Vector3(0.6f, 0.16f, 0.3f), _palette.Get(side < 0 ? new Color(0.3f, 0.5f, 1f) : new Color(1f, 0.25f, 0.25f), true), null);
        }
        Shapes.Bevel("Stretcher", root, new Vector3(0.45f, 1.15f, centerZ), new Vector3(0.7f, 0.12f, floor - 0.8f), 0.04f, _palette.Get(new Color(0.5f, 0.75f, 0.95f)));
        for (int end = -1; end <= 1; end += 2)
          Shapes.Solid(PrimitiveType.Cube, "StretcherLeg", root, new Vector3(0.45f, 0.9f, centerZ + end * (floor / 2f - 0.6f)), new Vector3(0.6f, 0.4f, 0.08f), rubber);
        Shapes.Visual(PrimitiveType.Cube, "Pillow", root, new Vector3(0.45f, 1.25f, rear - 0.75f), new Vector3(0.55f, 0.1f, 0.35f), _palette.Get(GreyboxPalette.White), null);
        // The kit is placed in world space under the parent rather than under the truck, so its
        // position is mapped through the truck root and it is given the truck's yaw.
        Crate(root.TransformPoint(new Vector3(-0.5f, 0.95f, centerZ + 0.3f)), yaw, new Vector3(0.5f, 0.32f, 0.36f), GreyboxPalette.White, new Color(0.9f, 0.18f, 0.2f), "prop.first_aid_kit", 3f, parent);
      } else {
        foreach (int side in new[] { -1, 1 } )
          if (useParts) Shapes.Visual(PrimitiveType.Cube, "Sign", root, new Vector3(side * (width / 2f + 0.01f), 1.9f, centerZ), new Vector3(0.02f, 0.9f, floor * 0.7f), band, null);
        for (int i = 0; i < 4; i++)
          // Outboard, two levels high, the unloading ramp kept clear behind.
          Crate(root.TransformPoint(new Vector3(i % 2 == 0 ? -0.5f : 0.45f, 1f + (i / 2) * 0.5f, rear - 0.7f - (i % 2) * 0.1f)), yaw + i * 9f, new Vector3(0.55f, 0.45f, 0.5f), new Color(0.78f, 0.6f, 0.38f), new Color(0.55f, 0.4f, 0.25f), "prop.parcel", 4f, parent);
      }

      // Rear doors hinged at the outer edges; with a model they take over its door parts.
      GameObject rearDoors = Shapes.Group("Rear", root, new Vector3(0f, 0.7f, -front), null);
      float doorH = cabH;
      Transform[] panels = new Transform[2];
      foreach (int side in new[] { -1, 1 }) {
        Transform panelRoot = Shapes.Group(side < 0 ? "DoorL" : "DoorR", rearDoors.transform, new Vector3(side * width / 2f, 0f, 0f)).transform;
        Hull(Shapes.Bevel("Wing", panelRoot, new Vector3(-side * width / 4f, doorH / 2f, -0.05f), new Vector3(width / 2f - 0.02f, doorH, 0.08f), 0.03f, plastic), useParts);
        if (useParts)
          Shapes.Visual(PrimitiveType.Cube, "Handle", panelRoot, new Vector3(-side * (width / 2f - 0.15f), doorH / 2f, -0.11f), new Vector3(0.05f, 0.3f, 0.05f), rubber, null);
        else ModelKit.Adopt(model.Part(side < 0 ? "DoorL" : "DoorR"), panelRoot);
        if (ambulance && useParts) Shapes.Visual(PrimitiveType.Cube, "DoorStripe", panelRoot, new Vector3(-side * width / 4f, 0.35f, -0.1f), new Vector3(width / 2f - 0.1f, 0.22f, 0.02f), band, null);
        panels[side < 0 ? 0 : 1] = panelRoot;
      }
      // The ramp slopes from the bed's rear edge down to the ground.
      float openDeg = Mathf.Atan2(0.7f, 1.7f) * Mathf.Rad2Deg;
      GameObject ramp = Shapes.Group("Ramp", rearDoors.transform, new Vector3(0f, -0.35f, -0.85f), Quaternion.Euler(-openDeg, 0f, 0f));
      Shapes.Bevel("Plate", ramp.transform, Vector3.zero, new Vector3(1.4f, 0.06f, Mathf.Sqrt(1.7f * 1.7f + 0.7f * 0.7f)), 0.02f, _palette.Get(GreyboxPalette.Stone));
      BoxCollider rearTrigger = rearDoors.AddComponent<BoxCollider>();
      // The trigger sits just behind the rear opening, as a thin box the full truck width.
      rearTrigger.isTrigger = true; rearTrigger.center = new Vector3(0f, 0.8f, -0.2f); rearTrigger.size = new Vector3(width, 1.6f, 0.4f);

      Rigidbody body = group.AddComponent<Rigidbody>();
      // Heavier than a car, with a low centre of mass.
      body.mass = ambulance ? 2200f : 2600f;
      // Centre of mass is kept near the chassis slab height (y 0.35), below the tall body, so the
      // rig is less prone to tip in turns.
      body.centerOfMass = new Vector3(0f, 0.35f, 0f);
      CarPhysics car = group.AddComponent<CarPhysics>();
      CarTuning tuning = CarTuning.Car(length);
      tuning.Wheelbase = rearWheelZ - frontWheelZ; // distance between the axles
      // This is the frontWheelZ value negated: 2.0 for the delivery truck.
      tuning.RearAxle = -frontWheelZ;
      // Trucks run at 85% of the top speed that a car of the same length would have.
      tuning.TopSpeed *= 0.85f;
      car.Configure(tuning);
      VehicleSounds.Add(group, _sounds, ambulance ? VehicleVoice.Ambulance : VehicleVoice.Truck);
      if (model != null)
        group.AddComponent<VehicleWheels>().Init(car,
          new[] { model.Part("Wheel_FL"), model.Part("Wheel_FR"), model.Part("Wheel_RL"), model.Part("Wheel_RR") },
          new[] { true, true, false, false }, 0.42f);
      // Only the ambulance gets flashing lights and a siren.
      if (model != null && ambulance)
        group.AddComponent<EmergencyLights>().Init(car, _sounds, model.Renderers("FlashA"), model.Renderers("FlashB"),
          _palette.Get(new Color(0.23f, 0.51f, 1f), true), _palette.Get(new Color(0.16f, 0.22f, 0.42f), false),
          new Vector3(-0.55f, 2.7f, 1.45f), "vehicle.siren.hilo", null);
      // The door id carries the vehicle index, so each truck's doors get a distinct id.
      rearDoors.AddComponent<CargoDoors>().Init((ambulance ? "object.ambulance_doors." : "object.truck_doors.") + index, panels[0], panels[1], ramp, car);

      // Driver anchor in the cab, left of centre.
      Transform driver = Shapes.Group("Driver", root, new Vector3(-0.45f, 0.9f, cabCenterZ), null).transform;
      // The exit spot is on the cab's left, 0.8 past the side. It is 0.8 below the root, matching
      // the driver anchor height of 0.9 and then 0.1 above ground.
      Vector3 exitOffset = new Vector3(-(width / 2f + 0.8f), 0.1f - 0.9f, 0f); // cab-left, neither wedged in the wheel nor out on the step
      string keyId = CarKeyPrefix + (ambulance ? "ambulance" : "truck") + index;
      Seat seat = group.AddComponent<Seat>();
      CarLock truckLock = new CarLock(keyId);
      seat.Init(CarId, "prompt.drive", driver, exitOffset, SeatPose.Hidden, body, car, truckLock);
      seat.CameraDistance = 9f;
      if (ambulance) seat.HintKey = "toast.ambulance_hint";
      // Key slot indices are offset so that cars (0..), trucks (20+) and fire trucks (30+) do not
      // collide, as long as the counts stay below those gaps.
      _keysToHide.Add((root, null, keyId, 20 + index, truckLock));

      // Only the delivery truck gets a job board; the board's size box is width × 3 × length.
      if (!ambulance) JobBoardFor(root, "delivery", seat, truckLock, new Vector3(width, 3f, length));
    }

    /// <summary>
    /// A fire truck from the model kit, skipped when the kit lacks it: drivable with its own
    /// key, with flashing lights and a siren, a water cannon when the model has one, and a
    /// fire job board.
    /// </summary>
    public void FireTruck(Transform parent, Vector3 position, float yaw, int index) {
      if (!ModelKit.Has("truck_fire")) return;
      GameObject group = Shapes.Group("FireTruck", parent, position, Quaternion.Euler(0f, yaw, 0f));
      Transform root = group.transform;
      PlacedModel model = ModelKit.Place("truck_fire", root, _palette);
      BoxCollider under = group.AddComponent<BoxCollider>();
      under.center = new Vector3(0f, 0.35f, 0f);
      under.size = new Vector3(2.3f, 0.7f, 6.4f);
      BoxCollider mid = group.AddComponent<BoxCollider>();
      // The middle box runs from 0.7 up to 2.75 and sits behind the cab; the cab box covers the
      // front. Together with the underside slab they approximate the model's outline.
      mid.center = new Vector3(0f, 1.7250001f, -1f);
      mid.size = new Vector3(2.3f, 2.05f, 4.4f);
      BoxCollider cab = group.AddComponent<BoxCollider>();
      cab.center = new Vector3(0f, 1.55f, 2.2f);
      cab.size = new Vector3(2.2f, 1.7f, 2f);
      Rigidbody body = group.AddComponent<Rigidbody>();
      body.mass = 3000f;
      body.centerOfMass = new Vector3(0f, 0.35f, 0f);
      CarPhysics car = group.AddComponent<CarPhysics>();
      CarTuning tuning = CarTuning.Car(6.4f);
      // Fire truck axle values are fixed to suit the model rather than derived from the wheel
      // parts.
      tuning.Wheelbase = 4.1f;
      tuning.RearAxle = 2f;
      tuning.TopSpeed *= 0.85f;
      car.Configure(tuning);
      VehicleSounds.Add(group, _sounds, VehicleVoice.Truck);
      group.AddComponent<VehicleWheels>().Init(car,
        new[] { model.Part("Wheel_FL"), model.Part("Wheel_FR"), model.Part("Wheel_RL"), model.Part("Wheel_RR") },
        new[] { true, true, false, false }, 0.42f);
      group.AddComponent<EmergencyLights>().Init(car, _sounds, model.Renderers("FlashA"), model.Renderers("FlashB"),
        _palette.Get(new Color(0.23f, 0.51f, 1f), true), _palette.Get(new Color(0.16f, 0.22f, 0.42f), false),
        new Vector3(0f, 2.75f, 1.4f), "vehicle.siren.hilo", null);
      FireHose hose = null;
      Transform cannon = model.Part("Cannon");
      // hose stays null when the model has no Cannon part. The fire job board receives it either
      // way.
      if (cannon != null) { hose = group.AddComponent<FireHose>(); hose.Init(root, cannon, _palette, _sounds); }

      Transform driver = Shapes.Group("Driver", root, new Vector3(-0.45f, 1f, 2.3f)).transform;
      Vector3 exitOffset = new Vector3(-1.95f, -0.9f, 0f);
      string keyId = CarKeyPrefix + "fire" + index;
      Seat seat = group.AddComponent<Seat>();
      CarLock carLock = new CarLock(keyId);
      seat.Init(CarId, "prompt.drive", driver, exitOffset, SeatPose.Hidden, body, car, carLock);
      seat.CameraDistance = 9.5f;
      // The fire truck passes its model id, while cargo trucks pass null, even when they are
      // model-based.
      _keysToHide.Add((root, "truck_fire", keyId, 30 + index, carLock));

      JobBoardFor(root, "fire", seat, carLock, new Vector3(2.3f, 3f, 6.4f), hose);
    }

    /// <summary>
    /// A helicopter from the model kit, removed again when the kit lacks it: collision boxes,
    /// spinning main and tail rotors, a blinking beacon and a searchlight, flown from the
    /// pilot's seat with <paramref name="lowestY"/> and <paramref name="range"/> handed to the
    /// flight physics, and able to crash.
    /// </summary>
    public void Helicopter(Transform parent, Vector3 position, float yaw, float lowestY, float range) {
      GameObject group = Shapes.Group("Helicopter", parent, position, Quaternion.Euler(0f, yaw, 0f));
      Transform root = group.transform;
      // The model hangs under "Lean" rather than the root, so the flight physics can tilt the
      // visuals while the collision boxes on the root stay level.
      Transform lean = Shapes.Group("Lean", root, Vector3.zero).transform;
      PlacedModel model = ModelKit.Place("helicopter", lean, _palette);
      // Without the model, the group is destroyed and nothing else is added, so no physics or seat
      // exists.
      if (model == null) { Object.Destroy(group); return; }
      // Collision boxes: cabin, tail boom, tail fin, skids.
      AddBox(group, new Vector3(0f, 1.5f, 0.15f), new Vector3(2f, 1.9f, 4.5f));
      AddBox(group, new Vector3(0f, 2.1f, -3.9f), new Vector3(0.8f, 0.8f, 4.4f));
      AddBox(group, new Vector3(0f, 3f, -6f), new Vector3(0.25f, 1.4f, 1.2f));
      AddBox(group, new Vector3(0f, 0.25f, 0f), new Vector3(2.3f, 0.5f, 3.3f));
      Transform rotor = Hub(model.Part("Rotor"), lean);
      Transform tailRotor = Hub(model.Part("TailRotor"), lean);
      GameObject light = new GameObject("Searchlight");
      light.transform.SetParent(lean, false);
      light.transform.localPosition = new Vector3(0.38f, 0.45f, 1.65f);
      light.transform.localRotation = Quaternion.Euler(65f, 0f, 0f); // tilted 65° down from the nose
      Light spot = light.AddComponent<Light>();
      spot.type = LightType.Spot; spot.range = 45f; spot.spotAngle = 42f; spot.intensity = 4f;
      spot.color = new Color(1f, 0.96f, 0.85f);
      // The searchlight starts off; HelicopterPhysics receives it and its lens materials, so it is
      // left to the flight physics to switch.
      spot.shadows = LightShadows.None; spot.enabled = false;
      Rigidbody body = group.AddComponent<Rigidbody>();
      body.mass = 1800f;
      body.centerOfMass = new Vector3(0f, 1f, 0f);
      HelicopterPhysics physics = group.AddComponent<HelicopterPhysics>();
      physics.Init(_sounds, lean, rotor, tailRotor, model.Renderers("Beacon"),
        _palette.Get(new Color(1f, 0.19f, 0.19f), true), _palette.Get(new Color(0.45f, 0.1f, 0.1f), false),
        spot, model.Renderers("SpotLens"), _palette.Get(new Color(1f, 0.96f, 0.85f), true),
        _palette.Get(new Color(0.55f, 0.57f, 0.62f), false), lowestY, range);

      Transform pilot = Shapes.Group("Pilot", root, new Vector3(0.45f, 1.25f, 1f)).transform;
      Seat seat = group.AddComponent<Seat>();
      // The helicopter has no lock, so no key is registered for it.
      seat.Init(HelicopterId, "prompt.fly", pilot, new Vector3(1.9f, -1.15f, 0f), SeatPose.Hidden, body, physics, null);
      seat.CameraDistance = 15f;
      seat.HintKey = "toast.helicopter_hint";
      seat.HeldPromptKey = "prompt.land_to_leave";
      // The physics is handed the seat after the seat is set up with the physics.
      physics.UseSeat(seat);
      group.AddComponent<FlyerCrash>().Init(_context, physics, seat, lean, _palette);
    }
  }
}

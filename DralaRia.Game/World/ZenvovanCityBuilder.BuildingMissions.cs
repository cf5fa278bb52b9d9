using System;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Interaction;
using DralaRia.Game.PhysicsTools;
using DralaRia.Game.World.Tasks;
using DralaRia.Missions.Runtime;
using UnityEngine;

namespace DralaRia.Game.World
{
	public sealed partial class ZenvovanCityBuilder
	{
		public BuildingMissionCatalog BuildingMissions { get { return _buildingMissions; } }

		/// <summary>
		/// Places one chip per building, just outside its footprint on the side facing away from
		/// the world origin. Example: a building at (10, 0, 0) with footprint 4 gives outward (1,
		/// 0, 0) and along (0, 0, -1), so the chip lands at (13.6, 0.2, -1.5).
		/// </summary>
		private void BuildBrainChips(params ValueTuple<Vector3, float>[] buildings)
		{
			var spots = new Vector3[buildings.Length];
			for (var i = 0; i < buildings.Length; i++)
			{
				Vector3 position = buildings[i].Item1;
				var footprint = buildings[i].Item2;
				// Flattened to the ground plane before normalising, so a building's height never
				// tilts the offset; a building exactly at the origin in x and z gives a zero
				// vector and the chip sits on its centre, shifted only up.
				var outward = new Vector3(position.x, 0f, position.z).normalized;
				var along = Vector3.Cross(Vector3.up, outward);
				// Half the footprint reaches the wall, 1.6 more clears it; the 1.5 sideways step
				// keeps the chip off the building's straight outward line, and 0.2 up keeps it
				// from starting inside the ground.
				spots[i] = position + outward * (footprint / 2f + 1.6f) + along * 1.5f
					+ Vector3.up * 0.2f;
			}
			// One spot per building, in the same order as the buildings array; cycle is false
			// here, while a fetch item passes true.
			MissionItems.Create(_context, "mission.brain_machine", "find_chips", _root, spots,
				BrainChip, onlyOnItsStep: false);
		}

		private GameObject BrainChip(int i, Vector3 position)
		{
			var chip = Shapes.Group("BrainChip", _root, position,
				Quaternion.Euler(0f, i * 40f, 0f));
			var body = chip.AddComponent<BoxCollider>();
			// The collider's centre is raised by half its 0.1 height, so its bottom sits at the
			// chip's origin rather than sinking below it.
			body.center = new Vector3(0f, 0.05f, 0f);
			body.size = new Vector3(0.5f, 0.1f, 0.5f);
			ChipParts(chip.transform);
			var rb = chip.AddComponent<Rigidbody>();
			rb.mass = 0.6f;
			rb.interpolation = RigidbodyInterpolation.Interpolate;
			rb.SetDamping(0.05f, 0.5f);
			chip.AddComponent<Grabbable>().Init("item.brain_chip", false);
			Spark(chip.transform, ChipGlow);
			return chip;
		}

		private void RegisterBlueGearDrop(Vector3 position)
		{
			RegisterItemDrop("mission.brain_machine", "install_gear", "item.blue_gear", "item.blue_gear.name",
				position, BlueGearItem);
		}

		/// <summary>
		/// The new blue gear: a grabbable cog in the machine's blue, with a spark
		/// so it is easy to spot.
		/// </summary>
		private GameObject BlueGearItem(Vector3 position)
		{
			var gear = Shapes.Group("BlueGear", _root, position);

			// a broad flat box, easy to aim at
			gear.AddComponent<BoxCollider>().size = new Vector3(0.62f, 0.14f, 0.62f);
			GearParts(gear.transform, Vector3.zero, Quaternion.identity, BlueGear);
			var rb = gear.AddComponent<Rigidbody>();
			rb.mass = 1.0f;
			rb.interpolation = RigidbodyInterpolation.Interpolate;
			rb.SetDamping(0.05f, 0.4f);
			gear.AddComponent<Grabbable>().Init("item.blue_gear", false);
			Spark(gear.transform, BlueGear);
			return gear;
		}

		// --- buildings and their people ---

		private MissionTracker Tracker { get { return _context.Story.Progress.Missions; } }

		/// <summary>
		/// Does nothing at all when the catalogue cannot be loaded, so BuildingMissions stays as it
		/// was and no giver, clue, hall, prize or hatch is built.
		/// </summary>
		private void BuildBuildingMissions()
		{
			var catalog = LoadBuildingMissions();
			if (catalog == null) return;
			_buildingMissions = catalog;

			// The compiled missions and dialogues are added to the story before any giver, clue or
			// task hall is built.
			_context.Story.AddMissions(
				BuildingMissionCompiler.Missions(catalog, _context.Activities.Catalog, _context.Activities.IsPlayable),
				BuildingMissionCompiler.Dialogues(catalog));
			RegisterGiftThanks();

			var parent = Shapes.Group("BuildingMissions", _root, Vector3.zero).transform;
			foreach (var building in catalog.Buildings) BuildGiver(parent, catalog, building);

			foreach (var mission in catalog.Missions)
			{
				// Missions with an External part get no fetch item or clue here; every other
				// mission gets either a fetch item or, when it has no Fetch, a clue.
				if (mission.External != null) continue;
				if (mission.Fetch != null) BuildFetchItem(parent, mission);
				else BuildClue(parent, mission);
			}
			BuildWorldTasks(catalog);

			var prizes = Shapes.Group("CityPrizes", _root, Vector3.zero).transform;
			foreach (var prize in catalog.Prizes)
				if (prize.Kind == "town") BuildTownPrize(prizes, catalog, prize);
			BuildPrizeRides(catalog);
			BuildShowcases(catalog);
			BuildGiverCheers(catalog);
			BuildCellarHatches(parent);
		}

		/// <summary>
		/// The city's building missions, read from a Resources text asset; null when
		/// the asset is missing or cannot be read.
		/// </summary>
		private BuildingMissionCatalog LoadBuildingMissions()
		{
			var asset = Resources.Load<TextAsset>(BuildingMissionsResource);
			if (asset == null)
			{
				_context.Log.Error("Missing Resources/ZenvovanContent/building_missions.json.");
				return null;
			}
			try { return BuildingMissionsLoader.Load(asset.text); }
			catch (Exception e)
			{
				_context.Log.Error("Resources/ZenvovanContent/building_missions.json: " + e.Message);
				return null;
			}
		}

		/// <summary>
		/// Registers the <c>gift</c> line source: it names the next gift from the
		/// backpack through <c>gift.line</c>, or says <c>gift.none</c> when there is none.
		/// </summary>
		private void RegisterGiftThanks()
		{
			var text = _context.Text;
			var backpack = _context.Story.Backpack;
			// The line is worked out each time the source is asked, so it names whatever gift is
			// next in the backpack at that moment, not at registration.
			_context.Story.LineSources.Register("gift", node =>
			{
				var gift = backpack.NextGift();
				return gift == null ? text.Get("gift.none") : text.Format("gift.line", text.Get(gift.NameKey));
			});
		}

		private void BuildWorldTasks(BuildingMissionCatalog catalog)
		{
			// Keyed by building id, so all task missions of one building share a single hall, made
			// the first time one of them is met.
			var halls = new Dictionary<string, WorldTaskHall>();
			foreach (var mission in catalog.Missions)
			{
				if (mission.External != null || mission.Task == null) continue;
				var building = catalog.Buildings.Find(b => b.Id == mission.Building);
				if (building == null) continue;
				WorldTaskHall hall;
				if (!halls.TryGetValue(building.Id, out hall))
				{
					Transform anchor;
					// A null Place is looked up as the empty string instead of being passed to the
					// dictionary, which would throw on a null key.
					if (!_halls.TryGetValue(building.Place ?? string.Empty, out anchor))
					{
						_context.Log.Warn("Mission " + mission.Id + ": '" + building.Place + "' has no hall for its task.");
						// Skips only this mission; since no hall is stored for the building, its
						// next task mission tries the lookup again and warns again.
						continue;
					}
					var parent = Shapes.Group("Tasks", anchor, TaskSlot).transform;
					hall = parent.gameObject.AddComponent<WorldTaskHall>();

					// the task area takes the hall's accent colour; without a
					// theme it keeps the default orange
					var theme = InteriorThemes.Find(building.Place);
					Color stage;
					// Falls back to orange when there is no theme, no accent, or an accent that
					// does not parse as an HTML colour.
					stage = theme != null && !string.IsNullOrEmpty(theme.Accent)
						&& ColorUtility.TryParseHtmlString(theme.Accent, out var accent)
						? accent : new Color(0.95f, 0.55f, 0.2f);
					hall.Init(_context, parent, stage);
					halls[building.Id] = hall;
				}
				hall.Add(mission);
			}
		}

		/// <summary>
		/// One building's mission giver: the person (unless one already exists) and
		/// the basket where the chain's fetched things are handed in.
		/// </summary>
		private void BuildGiver(Transform group, BuildingMissionCatalog catalog, MissionBuilding building)
		{
			var giver = building.Giver;
			// An existing giver is not created again, but it still gets a basket below.
			if (!giver.Existing)
			{
				Vector3 standPos;
				Quaternion standRot;
				if (!SpotInWorld(giver.Stand, out standPos, out standRot, "the giver of '" + building.Id + "'"))
					return;

				// A later building whose giver has the same id replaces the earlier entry in
				// _givers.
				_givers[giver.Id] = NpcFactory.Create(_context, giver.Id, giver.NameKey,
					giver.Dialogue, GiverLook(giver), group, standPos + Vector3.up * 0.02f, standRot);
			}

			Vector3 basketPos;
			Quaternion basketRot;
			if (!SpotInWorld(giver.Basket, out basketPos, out basketRot, "the basket of '" + building.Id + "'"))
				return;
			var basket = Shapes.Group("Basket_" + giver.Id, group, basketPos, basketRot).transform;
			Basket(basket);

			var slotTile = Shapes.Group("BasketSlot", basket, new Vector3(0f, 0.6f, 0f));
			slotTile.AddComponent<BoxCollider>().size = new Vector3(1.1f, 1.2f, 1.1f);
			var slot = slotTile.AddComponent<DeliverySlot>();

			var returns = new Dictionary<string, string>();
			// Every fetch mission in the building's chain hands in here; the map from item id to
			// thanks dialogue lets the basket answer each item, and a repeated item id keeps the
			// last mission's dialogue.
			foreach (var later in catalog.ChainOf(building.Id))
			{
				if (later.External != null || later.Fetch == null) continue;
				returns[later.ItemId] = later.ThanksDialogue;
			}
			var name = _context.Text.Get(giver.NameKey);
			basket.gameObject.AddComponent<GiverBasket>().Init(_context, returns, slot,
				_context.Text.Format("bm.basket_not_yet", name));
		}

		private static NpcAppearance GiverLook(MissionGiver giver)
		{
			var look = new NpcAppearance
			{
				Goggles = false,
				Height = giver.Height > 0f ? giver.Height : 1.1f,
				Hat = giver.Hat,
				Glasses = giver.Glasses,
				Neck = giver.Neck,
			};
			// Each colour keeps the appearance's default when the giver's hex value cannot be
			// used.
			look.Body = Hex(giver.Body, look.Body);
			look.Skin = Hex(giver.Skin, look.Skin);
			look.Hair = Hex(giver.Hair, look.Hair);
			look.Trousers = Hex(giver.Trousers, look.Trousers);
			return look;
		}

		/// <summary>
		/// The delivery basket: woven strands around a wooden bottom, with a rim.
		/// </summary>
		private void Basket(Transform basket)
		{
			var wood = _palette.Get(new Color(0.8f, 0.6f, 0.32f));
			var dark = _palette.Get(new Color(0.6f, 0.42f, 0.2f));
			Shapes.Solid(PrimitiveType.Cylinder, "Bottom", basket, new Vector3(0f, 0.04f, 0f),
				new Vector3(0.8f, 0.04f, 0.8f), dark);
			const int strands = 12;
			for (var i = 0; i < strands; i++)
			{
				// Twelve strands are 30 degrees apart; each is pushed 0.4 out along its own
				// rotated forward axis, so together they ring the bottom, with even and odd
				// strands in alternating colours.
				var angle = i * (360f / strands);
				var rotation = Quaternion.Euler(0f, angle, 0f);
				Shapes.Visual(PrimitiveType.Cube, "Weave", basket, rotation * new Vector3(0f, 0.24f, 0.4f),
					new Vector3(0.22f, 0.4f, 0.04f), i % 2 == 0 ? wood : dark, rotation);
			}
			Shapes.Visual(PrimitiveType.Cylinder, "Rim", basket, new Vector3(0f, 0.45f, 0f),
				new Vector3(0.88f, 0.03f, 0.88f), dark);
		}

		/// <summary>
		/// A fetch mission's item, standing on its spot and created through the
		/// mission's items.
		/// </summary>
		private void BuildFetchItem(Transform group, BuildingMission mission)
		{
			var fetch = mission.Fetch;
			Vector3 position;
			Quaternion rotation;
			if (!SpotInWorld(fetch.At, out position, out rotation, "mission " + mission.Id)) return;
			var holder = Shapes.Group("Fetch_" + mission.Key, group, position, rotation).transform;
			var color = Hex(fetch.Color, Color.white);

			// A single spot at the holder's origin; the item is built in the holder's local space,
			// so it takes the spot's position and rotation.
			MissionItems.Create(_context, mission.Id, "fetch", holder, new[] { Vector3.zero },
				(i, local) => FetchItem(holder, mission, local, color), onlyOnItsStep: true);
		}

		private GameObject FetchItem(Transform holder, BuildingMission mission, Vector3 local, Color color)
		{
			var item = Shapes.Group("Item_" + mission.Key, holder, local).transform;
			Bounds bounds;
			if (!MissionPropModels.Build(mission.Fetch.Model, item, color, _palette, out bounds,
				mission.Fetch.Text, _context.Fonts.Heavy))
			{
				_context.Log.Warn("Mission " + mission.Id + ": unknown model '" + mission.Fetch.Model + "', a plain box stands in.");
				bounds = new Bounds(new Vector3(0f, 0.15f, 0f), Vector3.one * 0.3f);
				Shapes.Visual(PrimitiveType.Cube, "Box", item, bounds.center, bounds.size, _palette.Get(color));
			}

			var trigger = item.gameObject.AddComponent<BoxCollider>();
			trigger.center = bounds.center;
			trigger.size = bounds.size;
			var rb = item.gameObject.AddComponent<Rigidbody>();
			rb.mass = 1.0f;
			rb.interpolation = RigidbodyInterpolation.Interpolate;
			rb.SetDamping(0.05f, 0.5f);
			item.gameObject.AddComponent<Grabbable>().Init(mission.ItemId, false);
			Spark(item, new Color(1f, 0.85f, 0.35f));
			return item.gameObject;
		}

		/// <summary>
		/// A know step's clue object: a book on its lectern, a plaque, a clock or a
		/// board. It shows only while the mission's clue or answer objective is active.
		/// </summary>
		private void BuildClue(Transform group, BuildingMission mission)
		{
			var know = mission.Know;
			Vector3 position;
			Quaternion rotation;
			if (!SpotInWorld(know.At, out position, out rotation, "mission " + mission.Id)) return;
			var clue = Shapes.Group("Clue_" + mission.Key, group, position, rotation);
			ClueModel(clue.transform, know.Clue);

			// a click box over the tall clue
			var box = clue.AddComponent<BoxCollider>();
			box.center = new Vector3(0f, 0.9f, 0f);
			box.size = new Vector3(1.2f, 1.8f, 0.5f);
			clue.AddComponent<ClueBoard>().Init(_context, mission.ClueId, mission.ClueDialogue,
				BuildingMissionCompiler.ClueNameKey(know.Clue));

			// the clue only shows while there is something to know, switched by a
			// holder it is moved under, keeping its place in the world
			var holder = Shapes.Group("ClueHolder_" + mission.Key, group);
			clue.transform.SetParent(holder.transform, true);
			var missionId = mission.Id;
			// The condition is checked through Tracker each time it is asked, so the clue follows
			// objective changes while the game runs.
			holder.AddComponent<ConditionalShow>().Init(() =>
				Tracker.IsObjectiveActive(missionId, "clue") || Tracker.IsObjectiveActive(missionId, "answer"),
				new[] { clue }, null, null);
		}

		/// <summary>
		/// What the clue looks like, keyed by its model: a book, a plaque, a clock, or
		/// otherwise a board.
		/// </summary>
		private void ClueModel(Transform clue, string kind)
		{
			var wood = _palette.Get(GreyboxPalette.Wood);
			var paper = _palette.Get(new Color(0.98f, 0.95f, 0.85f));
			var dark = _palette.Get(GreyboxPalette.Dark);
			switch (kind)
			{
				case "book":
					// a lectern with the book open on it, the page lying up at the reader
					Shapes.Visual(PrimitiveType.Cylinder, "Stand", clue, new Vector3(0f, 0.5f, 0f),
						new Vector3(0.12f, 0.5f, 0.12f), wood);
					Shapes.Visual(PrimitiveType.Cube, "Desk", clue, new Vector3(0f, 1.05f, 0f),
						new Vector3(0.7f, 0.06f, 0.5f), wood, Quaternion.Euler(-25f, 0f, 0f));
					for (var side = -1; side <= 1; side += 2)
						Shapes.Visual(PrimitiveType.Cube, "Page", clue, new Vector3(side * 0.16f, 1.1f, 0.01f),
							new Vector3(0.3f, 0.02f, 0.4f), paper, Quaternion.Euler(-25f, 0f, side * -6f));
					Shapes.Visual(PrimitiveType.Cube, "Cover", clue, new Vector3(0f, 1.08f, 0f),
						new Vector3(0.66f, 0.02f, 0.44f), _palette.Get(new Color(0.55f, 0.2f, 0.25f)),
						Quaternion.Euler(-25f, 0f, 0f));
					break;
				case "plaque":
					// a bronze plaque on a stone wall
					Shapes.Bevel("Stone", clue, new Vector3(0f, 0.75f, -0.1f), new Vector3(0.9f, 1.5f, 0.3f),
						0.06f, _palette.Get(new Color(0.25f, 0.25f, 0.3f)), solid: false);
					for (var i = 0; i < 6; i++)
						Shapes.Visual(PrimitiveType.Cube, "Line", clue, new Vector3(0f, 0.6f + i * 0.13f, 0.06f),
							new Vector3(0.7f, 0.02f, 0.01f), _palette.Get(new Color(0.6f, 0.6f, 0.65f)));
					Shapes.Visual(PrimitiveType.Cube, "Plaque", clue, new Vector3(0f, 0.35f, 0.08f),
						new Vector3(0.6f, 0.25f, 0.03f), _palette.Get(new Color(0.85f, 0.68f, 0.3f)));
					break;
				case "clock":
					// a clock on a post, with a cuckoo house in it
					Shapes.Visual(PrimitiveType.Cylinder, "Post", clue, new Vector3(0f, 0.6f, -0.1f),
						new Vector3(0.1f, 0.6f, 0.1f), wood);
					Shapes.Visual(PrimitiveType.Cube, "House", clue, new Vector3(0f, 1.45f, 0f),
						new Vector3(0.5f, 0.55f, 0.25f), wood);
					Shapes.Visual(PrimitiveType.Cube, "RoofL", clue, new Vector3(-0.14f, 1.8f, 0f),
						new Vector3(0.36f, 0.05f, 0.32f), dark, Quaternion.Euler(0f, 0f, 35f));
					Shapes.Visual(PrimitiveType.Cube, "RoofR", clue, new Vector3(0.14f, 1.8f, 0f),
						new Vector3(0.36f, 0.05f, 0.32f), dark, Quaternion.Euler(0f, 0f, -35f));
					Shapes.Visual(PrimitiveType.Cylinder, "Face", clue, new Vector3(0f, 1.38f, 0.13f),
						new Vector3(0.3f, 0.01f, 0.3f), paper, Quaternion.Euler(90f, 0f, 0f));
					Shapes.Visual(PrimitiveType.Cube, "Hand", clue, new Vector3(0f, 1.43f, 0.14f),
						new Vector3(0.02f, 0.11f, 0.01f), dark);
					Shapes.Visual(PrimitiveType.Cube, "HandShort", clue, new Vector3(0.03f, 1.38f, 0.14f),
						new Vector3(0.07f, 0.02f, 0.01f), dark);
					Shapes.Visual(PrimitiveType.Sphere, "Cuckoo", clue, new Vector3(0f, 1.66f, 0.15f),
						new Vector3(0.1f, 0.08f, 0.1f), _palette.Get(new Color(1f, 0.8f, 0.2f)));
					for (var side = -1; side <= 1; side += 2)
						Shapes.Visual(PrimitiveType.Cylinder, "Weight", clue, new Vector3(side * 0.1f, 1, 0.05f),
							new Vector3(0.06f, 0.1f, 0.06f), _palette.Get(new Color(0.85f, 0.68f, 0.3f)));
					break;
				default:
					// a sandwich board with the clue written on it
					for (var side = -1; side <= 1; side += 2)
						Shapes.Visual(PrimitiveType.Cylinder, "Leg", clue, new Vector3(side * 0.45f, 0.6f, 0f),
							new Vector3(0.08f, 0.6f, 0.08f), wood);
					Shapes.Bevel("Board", clue, new Vector3(0f, 1.2f, 0f), new Vector3(1.1f, 0.7f, 0.06f),
						0.03f, _palette.Get(new Color(0.95f, 0.88f, 0.6f)), solid: false);
					for (var i = 0; i < 4; i++)
						Shapes.Visual(PrimitiveType.Cube, "Line", clue,
							new Vector3(-0.05f + (i % 2) * 0.05f, 1.4f - i * 0.13f, 0.035f),
							new Vector3(0.8f - (i % 2) * 0.2f, 0.03f, 0.01f), dark);
					Shapes.Visual(PrimitiveType.Cube, "Mark", clue, new Vector3(0.45f, 1.48f, 0.04f),
						new Vector3(0.1f, 0.1f, 0.01f), _palette.Get(new Color(1f, 0.82f, 0.25f), true),
						Quaternion.Euler(0f, 0f, 45f));
					break;
			}
			Spark(clue, new Color(1f, 0.9f, 0.5f));
		}

		/// <summary>
		/// Cellar hatches: two near the old west quarter's centre and one at the
		/// museum's cellar, when that spot is known.
		/// </summary>
		private void BuildCellarHatches(Transform group)
		{
			var hatches = new List<ValueTuple<Vector3, Quaternion>>();
			hatches.Add(new ValueTuple<Vector3, Quaternion>(OldWestCentre + new Vector3(-8.6f, 0f, -24.5f), Quaternion.identity));
			hatches.Add(new ValueTuple<Vector3, Quaternion>(OldWestCentre + new Vector3(-8.6f, 0f, -9.6f), Quaternion.identity));
			Vector3 position;
			Quaternion rotation;
			if (SpotInWorld(MuseumCellar, out position, out rotation, "the museum's cellar"))
				hatches.Add(new ValueTuple<Vector3, Quaternion>(position, rotation));
			var darkWood = _palette.Get(new Color(0.45f, 0.3f, 0.18f));
			var dark = _palette.Get(GreyboxPalette.Dark);
			foreach (var spot in hatches)
			{
				// Each hatch is pushed 1.1 forward along its own rotation from the given spot.
				var hatch = Shapes.Group("CellarHatch", group, spot.Item1 + spot.Item2 * new Vector3(0f, 0f, 1.1f), spot.Item2).transform;
				Shapes.Solid(PrimitiveType.Cube, "Frame", hatch, new Vector3(0f, 0.05f, 0f),
					new Vector3(1.3f, 0.1f, 1.1f), darkWood);
				for (var plank = 0; plank < 4; plank++)
					Shapes.Visual(PrimitiveType.Cube, "Plank", hatch, new Vector3(-0.45f + plank * 0.3f, 0.11f, 0f),
						new Vector3(0.26f, 0.02f, 1f), _palette.Get(new Color(0.55f, 0.37f, 0.22f)));
				Shapes.Visual(PrimitiveType.Cylinder, "Ring", hatch, new Vector3(0f, 0.13f, 0.3f),
					new Vector3(0.12f, 0.02f, 0.12f), dark);
			}
		}

		/// <summary>A spot's place in the world, from its building's floor.</summary>
		private bool SpotInWorld(MissionSpot spot, out Vector3 position, out Quaternion rotation, string what)
		{
			position = Vector3.zero;
			rotation = Quaternion.identity;
			Vector3 floor;
			Quaternion building;
			bool streetStill;
			// Fails for a null spot or an anchor the city does not know; the outputs are then zero
			// and identity and must not be used.
			if (spot == null || !MissionAnchor(spot.Anchor, out floor, out building, out streetStill))
			{
				_context.Log.Error("Building missions: " + what + " is by '" + (spot == null ? null : spot.Anchor)
					+ "', a place the city does not know.");
				return false;
			}
			position = floor + building * new Vector3(spot.X, 0f, spot.Z);
			// A spot whose anchor says the street is still follows the terrain height at its own x
			// and z when there is a sea; otherwise it keeps the floor's height. spot.Y is added on
			// top either way.
			var ground = streetStill && _sea != null ? GroundAt(position.x, position.z) : floor.y;
			position.y = ground + spot.Y;
			rotation = building * Quaternion.Euler(0f, spot.Yaw, 0f);
			return true;
		}

		// --- buried finds ---

		/// <summary>
		/// Seeds the city with its buried finds: up to four along the mainland shore and
		/// up to three on each island, each on ground clear of anything standing there.
		/// </summary>
		private void BuildBuriedFinds()
		{
			// push moved transforms into physics first, so the clear-ground probes see them
			Physics.SyncTransforms();
			var host = Shapes.Group("BuriedFinds", _root, Vector3.zero).transform;
			var n = 0;

			// four bearings around the shore
			var bearings = new[] { 35f, 125f, 215f, 305f };
			foreach (var bearing in bearings)
			{
				Vector3 spot;
				if (FindShoreSpot(bearing, 30f, 1.5f, out spot))
					Buried(host, spot, "buried.city." + (++n), n);
			}

			foreach (var island in _builtIslands)
			{
				var id = "buried.island." + Short(island.Data.Id) + ".";
				var placed = 0;
				// up to 12 attempts at 3 finds per island, trying a few heights at each distance
				for (var attempt = 0; attempt < 12 && placed < BuriedPerIsland; attempt++)
				{
					// Distance grows 120 with each find placed and 25 with each attempt, cycling
					// over four steps. Example: the second find (placed 1) on attempt 6 tries 75 +
					// 120 + 50 = 245.
					var d = 75f + placed * 120f + (attempt % 4) * 25f;
					foreach (var rise in new[] { 0.55f, 0.4f, 0.7f, 0.25f })
					{
						var spot = island.At(d, rise);
						spot.y = IslandHeight(island, spot.x, spot.z);
						// Spots below 0.3 are skipped.
						if (spot.y < 0.3f) continue; // down by the water's edge
						if (!BuriedClear(spot)) continue; // something already stands here
						placed++;
						// The number passed along mixes the running count, the find's index and
						// the island id's length, so finds on different islands differ.
						Buried(host, spot, id + placed, n + placed + island.Data.Id.Length);
						// Only the first height that works is used at each distance.
						break;
					}
				}
				// Moves on by three per island even when fewer were placed, so the numbers of
				// later islands do not shift.
				n += BuriedPerIsland;
			}
		}

		/// <summary>
		/// Whether the ground here is clear: nothing solid in a box just above it.
		/// </summary>
		private static bool BuriedClear(Vector3 ground)
		{
			var centre = ground + new Vector3(0f, 1.3f, 0f);
			// The box spans 1 to 2.3 above the ground and 1.2 to each side; it tests every layer
			// and ignores triggers, so only solid colliders block a find.
			return Physics.OverlapBox(centre, new Vector3(1.2f, 1f, 1.2f), Quaternion.identity,
				~0, QueryTriggerInteraction.Ignore).Length == 0;
		}
	}
}

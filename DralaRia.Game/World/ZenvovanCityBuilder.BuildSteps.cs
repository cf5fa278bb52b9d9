/*
 * Builds the whole city as a lazy iterator: a root object is created, layout content is loaded and
 * shared prop helpers are made, then each district, building and decoration step runs in a fixed
 * order, each followed by a yield. Most steps are timed through LoadTimes.Measure under a "city."
 * label. The Old West far world is built between the building steps and the era steps, and its
 * builder is passed on to ConnectTimeMachines. Final passes hide car keys, dress surfaces and
 * initialise the far worlds. Two private enums sit alongside for use by other parts of the class.
 */
using System;
using System.Collections.Generic;
using DralaRia.Core;
using DralaRia.Missions;
using DralaRia.Stats;
using DralaRia.MiniGames;
using UnityEngine;
using Random = UnityEngine.Random;
using Space = UnityEngine.Space;

namespace DralaRia.Game.World
{
        public sealed partial class ZenvovanCityBuilder
        {
                        /// <summary>
                        /// Nothing runs until the caller starts enumerating, and work only advances
                        /// while it keeps enumerating. Each step's value comes from Part(), and the
                        /// last value is 1f. A caller that stops early leaves a half-built city
                        /// under _root.
                        /// </summary>
                        public System.Collections.Generic.IEnumerable<float> BuildInParts()
        {
            // Every later step hangs its objects off _root, so it must exist before anything else.
            _root = new GameObject("ZenvovanCity").transform;
            using (LoadTimes.Measure("city.LoadLayoutContent")) LoadLayoutContent();

            // _wind must exist before LivelyProps and StreetFurniture are constructed, because
            // both take it.
            _wind = _root.gameObject.AddComponent<WindSway>();
            _farWorlds = _root.gameObject.AddComponent<FarWorlds>();

            // The prop helpers consumed through the whole build.
            _lively = new LivelyProps(_palette, _wind);
            // This one VehicleBuilder is reused later by OldWestBuilder and by the car-key pass.
            _vehicles = new VehicleBuilder(_palette, _art, _context.Sound, _context);
            _furniture = new StreetFurniture(_palette, _wind);

            // The nested iterator's own value is ignored; each of its steps becomes one Part()
            // yield here.
            foreach (float p in BuildEnvironment()) yield return Part();
            // The using statement ends when the build call returns, so the following yield is not
            // counted in the measured time.
            using (LoadTimes.Measure("city.BuildPlaza"))          BuildPlaza();                           yield return Part();

            using (LoadTimes.Measure("city.BuildPuzzleWorkshop")) BuildPuzzleWorkshop(LogicWorkshopAt);   yield return Part();
            using (LoadTimes.Measure("city.BuildMemoryLab"))      BuildMemoryLab(MemoryLabAt);            yield return Part();
            using (LoadTimes.Measure("city.BuildEnglishCafe"))    BuildEnglishCafe(EnglishCafeAt);        yield return Part();
            using (LoadTimes.Measure("city.BuildLibrary"))        BuildLibrary(LibraryAt);                yield return Part();
            using (LoadTimes.Measure("city.BuildMentalGym"))      BuildMentalGym(MentalGymAt);            yield return Part();
            using (LoadTimes.Measure("city.BuildAcademy"))        BuildAcademy(MathsAcademyAt);           yield return Part();
            using (LoadTimes.Measure("city.BuildTower"))          BuildTower(TowerAt);                    yield return Part();
            using (LoadTimes.Measure("city.BuildScienceLab"))     BuildScienceLab(ScienceLabAt);          yield return Part();
            using (LoadTimes.Measure("city.BuildHawkinsCentre"))  BuildHawkinsCentre(HawkinsCentreAt);    yield return Part();
            using (LoadTimes.Measure("city.BuildZennebexInstitute")) BuildZennebexInstitute(ZennebexInstituteAt); yield return Part();
            using (LoadTimes.Measure("city.BuildPark"))           BuildPark(ParkAt);                      yield return Part();
            using (LoadTimes.Measure("city.BuildArtStudio"))      BuildArtStudio(ArtStudioAt);            yield return Part();
            using (LoadTimes.Measure("city.BuildGarage"))         BuildGarage(GarageAt);                  yield return Part();
            using (LoadTimes.Measure("city.BuildHelipad"))        BuildHelipad(HelipadAt);                yield return Part();
            using (LoadTimes.Measure("city.BuildExplorersHouse")) BuildExplorersHouse(ExplorersHouseAt);  yield return Part();
            using (LoadTimes.Measure("city.BuildMusicHouse"))     BuildMusicHouse(MusicHouseAt);          yield return Part();
            using (LoadTimes.Measure("city.BuildPowerDistrict"))  BuildPowerDistrict(PowerDistrictAt);    yield return Part();
            using (LoadTimes.Measure("city.BuildHistoryMuseum"))  BuildHistoryMuseum(HistoryMuseumAt);    yield return Part();
            using (LoadTimes.Measure("city.BuildTimeMachine"))    BuildTimeMachine(TimeMachineAt);        yield return Part();
            using (LoadTimes.Measure("city.BuildThirdRing"))      BuildThirdRing();                       yield return Part();
            using (LoadTimes.Measure("city.BuildPlayground"))     BuildPlayground(PlaygroundAt);          yield return Part();
            using (LoadTimes.Measure("city.BuildInventor"))       BuildInventor();                        yield return Part();
            using (LoadTimes.Measure("city.BuildBatteries"))      BuildBatteries();                       yield return Part();
            // Receives two tuples that pair existing sites (the memory lab and music house
            // positions) with a number.
            using (LoadTimes.Measure("city.BuildBrainChips"))     BuildBrainChips(                            (MemoryLabAt, 10f),                       (MusicHouseAt, 8f));                                    yield return Part();
            // Built outside any timer, then registered with _farWorlds at OldWestCentre with a
            // square half-extent of FarWorldHalf on both axes.
            var oldWest = new OldWestBuilder(_context, _vehicles);
            _farWorlds.Add(oldWest.Build(_root, OldWestCentre), OldWestCentre, new Vector2(FarWorldHalf, FarWorldHalf));
            yield return Part();
            // Needs the oldWest instance, so it has to come after the Old West build.
            using (LoadTimes.Measure("city.ConnectTimeMachines")) ConnectTimeMachines(oldWest);  yield return Part();
            // Same pattern as the environment pass: one Part() per inner step.
            foreach (float p in BuildEras()) yield return Part();
            using (LoadTimes.Measure("city.BuildBuildingMissions")) BuildBuildingMissions();             yield return Part();
            using (LoadTimes.Measure("city.BuildVillagers"))      BuildVillagers();                       yield return Part();
            using (LoadTimes.Measure("city.BuildFunPark"))        BuildFunPark();                         yield return Part();
            using (LoadTimes.Measure("city.BuildPaths"))          BuildPaths();                           yield return Part();
            using (LoadTimes.Measure("city.BuildStreets"))        BuildStreets();                         yield return Part();
            using (LoadTimes.Measure("city.BuildNeighbourhoods")) BuildNeighbourhoods();                  yield return Part();
            using (LoadTimes.Measure("city.BuildHome"))           BuildHome();                            yield return Part();
            using (LoadTimes.Measure("city.BuildHarbour"))        BuildHarbour();                         yield return Part();
            using (LoadTimes.Measure("city.BuildRingTrees"))      BuildRingTrees();                       yield return Part();
            using (LoadTimes.Measure("city.BuildWildlife"))       BuildWildlife();                        yield return Part();
            using (LoadTimes.Measure("city.BuildGardens"))        BuildGardens();                         yield return Part();
            using (LoadTimes.Measure("city.BuildGuideBeacons"))   BuildGuideBeacons();                    yield return Part();
            using (LoadTimes.Measure("city.BuildShoreLandmarks")) BuildShoreLandmarks();                  yield return Part();
            using (LoadTimes.Measure("city.BuildBuriedFinds"))    BuildBuriedFinds();                     yield return Part();
            // Keys go into a new "CarKeys" group under _root. The predicate keeps only positions
            // whose y is below CampusFrame.Max.y; for example, if Max.y is 100, y 40 passes and y
            // 120 is rejected.
            _vehicles.HideKeys(Shapes.Group("CarKeys", _root).transform, p => p.y < CampusFrame.Max.y);
            // Runs after all geometry exists, so it reaches everything under the root.
            SurfaceSkins.Dress(_root.gameObject);
            // Init comes last, after every far world has been added.
            _farWorlds.Init(_context);
            yield return 1f;
        }

        /// <summary>
        /// Four dinosaur kinds, private to this builder.
        /// </summary>
        private enum Dinosaur
        {
            Tyrannosaurus,
            Triceratops,
            Edmontosaurus,
            Ankylosaurus,
        }

        /// <summary>
        /// None is the first member and so the default value 0.
        /// </summary>
        private enum EraLifeKind
        {
            None,
            Town,
            Wild,
            Space,
            Polar,
        }

        }
}

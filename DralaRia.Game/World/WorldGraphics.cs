/*
 * Holds the graphics quality levels and a flat table of string constants naming authored places,
 * activities, characters, dialogues, missions, objectives, items, objects and unlockable zones.
 * Most ids carry a dot-separated kind prefix such as location., activity., npc., dlg., mission.,
 * item., object. or zone.; objective ids carry no prefix at all.
 */
namespace DralaRia.Game.World
{
    /// <summary>
    /// Values are implicitly 0, 1 and 2 in declaration order, so numeric comparisons rank Low below
    /// Medium below High.
    /// </summary>
    public enum GraphicsLevel { Low, Medium, High }

    /// <summary>Stable ids for authored GreyBox content.</summary>
    public static class GreyboxIds
    {
        /// <summary>
        /// These are const, so each value is copied into calling code at compile time; changing one
        /// means rebuilding every assembly that uses it.
        /// </summary>
        public const string Plaza = "location.plaza";
        public const string EnglishCafe = "location.english_cafe";
        public const string MemoryLab = "location.memory_lab";
        public const string PuzzleWorkshop = "location.puzzle_workshop";
        public const string MusicHouse = "location.music_house";
        public const string Academy = "location.academy";
        public const string Park = "location.park";
        public const string Tower = "location.tower";
        public const string PowerDistrict = "location.power_district";
        public const string Garage = "location.garage";
        public const string Helipad = "location.helipad";
        public const string TimeMachine = "location.time_machine";

        public const string SecretSpot = "location.secret_spot";

        /// <summary>
        /// These activity ids reuse a location's suffix under "activity."; ids further down, such
        /// as the pairs variant, are separate ids, not aliases.
        /// </summary>
        public const string ActivityMemoryLab = "activity.memory_lab";
        public const string ActivityEnglishCafe = "activity.english_cafe";
        public const string ActivityPuzzleWorkshop = "activity.puzzle_workshop";

        /// <summary>
        /// Each character id here has a dialogue id with the same suffix under "dlg.".
        /// </summary>
        public const string NpcInventor = "npc.inventor";
        public const string NpcElectrician = "npc.electrician";
        public const string NpcLeo = "npc.leo";
        public const string NpcNora = "npc.nora";
        public const string NpcTim = "npc.tim";
        public const string NpcCafeOwner = "npc.cafe_owner";
        public const string DialogueInventor = "dlg.inventor";
        public const string DialogueElectrician = "dlg.electrician";
        public const string DialogueLeo = "dlg.leo";
        public const string DialogueNora = "dlg.nora";
        public const string DialogueTim = "dlg.tim";
        public const string DialogueCafeOwner = "dlg.cafe_owner";

        public const string MissionPowerOutage = "mission.power_outage";
        /// <summary>
        /// Objective ids are bare words with no kind prefix, unlike the rest of the table.
        /// </summary>
        public const string ObjectiveTalkElectrician = "talk_electrician";
        public const string ObjectiveBatteries = "count_batteries";
        public const string ItemBattery = "item.battery";
        public const string ObjectiveCafePart = "cafe_part";
        public const string ObjectiveInstallPart = "install_part";
        public const string ItemGeneratorPart = "item.generator_part";
        public const string Generator = "object.generator";

        public const string MissionBrainMachine = "mission.brain_machine";
        public const string NpcProfessorBrain = "npc.professor_brain";
        public const string DialogueProfessorBrain = "dlg.professor_brain";
        public const string ObjectiveChips = "find_chips";
        public const string ItemBrainChip = "item.brain_chip";
        public const string ObjectiveInstallGear = "install_gear";
        public const string ItemBlueGear = "item.blue_gear";
        public const string BrainMachine = "object.brain_machine";

        /// <summary>
        /// One of two "zone." ids in the table; the other is UnlockPowerDistrict.
        /// </summary>
        public const string UnlockOldWest = "zone.old_west";
        public const string TimeMachineConsole = "object.time_machine";
        /// <summary>
        /// The two console ids have distinct values, so the consoles can be told apart.
        /// </summary>
        public const string OldWestTimeMachineConsole = "object.time_machine_west";
        public const string OldWest = "location.old_west";
        public const string OldWestSaloon = "location.old_west_saloon";
        public const string NpcSheriff = "npc.sheriff";
        public const string NpcStorekeeper = "npc.storekeeper";
        public const string DialogueSheriff = "dlg.sheriff";
        public const string DialogueStorekeeper = "dlg.storekeeper";

        public const string MissionGoldRush = "mission.gold_rush";
        public const string ObjectiveFindGold = "find_gold";
        public const string ItemGoldNugget = "item.gold_nugget";
        public const string GoldScale = "object.gold_scale";
        public const string WestBell = "object.west_bell";
        public const string WestMine = "location.west_mine";
        public const string WestRanch = "location.west_ranch";
        public const string WestChurch = "location.west_church";
        public const string WestStation = "location.west_station";
        public const string ActivityWestStore = "activity.west_store";
        public const string NpcFarmer = "npc.farmer";
        public const string DialogueFarmer = "dlg.farmer";
        /// <summary>
        /// These two end in a dot and are not complete ids; each is meant to have a suffix added
        /// after it.
        /// </summary>
        public const string NpcTownsfolkPrefix = "npc.west_folk.";
        public const string DialogueTownsfolkPrefix = "dlg.west_folk.";

        public const string MissionMusicHouse = "mission.music_house";
        public const string ObjectiveInstruments = "find_instruments";
        public const string ItemInstrument = "item.instrument";
        public const string MusicStage = "object.music_stage";
        public const string NpcMusicTeacher = "npc.music_teacher";
        public const string DialogueMusicTeacher = "dlg.music_teacher";
        /// <summary>
        /// Activity ids from here on follow the same "activity." scheme, with a second segment
        /// naming a variant.
        /// </summary>
        public const string ActivityMusicNotes = "activity.music_house_notes";
        public const string ActivityMusicRhythm = "activity.music_house_rhythm";
        public const string ActivityMemoryLabPairs = "activity.memory_lab_pairs";
        public const string ActivityPuzzleWorkshopSlide = "activity.puzzle_workshop_slide";
        public const string ActivityAcademyCoins = "activity.academy_coins";
        public const string ActivityEnglishCafeWords = "activity.english_cafe_words";

        public const string ZennebexInstitute = "location.zennebex_institute";
        public const string ActivityZennebexNumberCode = "activity.zennebex_number_code";
        public const string ActivityZennebexNumberMemory = "activity.zennebex_number_memory";
        public const string ActivityZennebexSchulte = "activity.zennebex_schulte";
        public const string ActivityZennebexWordFlash = "activity.zennebex_word_flash";
        public const string ActivityZennebexSpeedReading = "activity.zennebex_speed_reading";
        public const string ActivityZennebexWordImages = "activity.zennebex_word_images";
        public const string HawkinsCentre = "location.hawkins_centre";
        public const string ActivityHawkinsCharacter = "activity.hawkins_character";
        public const string ActivityHawkinsBreathing = "activity.hawkins_breathing";
        public const string ActivityHawkinsPlayer = "activity.hawkins_player";
        public const string ActivityHawkinsProtagonist = "activity.hawkins_protagonist";
        public const string MentalGym = "location.mental_gym";
        public const string Library = "location.library";
        public const string ScienceLab = "location.science_lab";
        public const string HistoryMuseum = "location.history_museum";
        public const string ExplorersHouse = "location.explorers_house";
        public const string ArtStudio = "location.art_studio";

        /// <summary>
        /// This block mixes kinds: a "door." id, a "zone." id, a "button." id, an "object." id, a
        /// "world." id and a prefix.
        /// </summary>
        public const string PowerDistrictGate = "door.power_district";
        public const string UnlockPowerDistrict = "zone.power_district";
        public const string FountainButton = "button.fountain";
        public const string PhoneBooth = "object.phone_booth";
        public const string WorldGrip = "world.grip";
        /// <summary>
        /// Like the townsfolk prefixes, this ends in a dot and is not a complete id on its own.
        /// </summary>
        public const string PlayerPrefix = "player.";
    }
}

/*
 * Boots the game scene. Awake puts up a loading screen. Start freezes scaled time and runs Boot as
 * a nested coroutine, which loads JSON content from Resources into catalogs and wires progress,
 * saves, the minigame factory and activities into one GameContext. It then builds the city in
 * yielded parts while moving the loading bar, draws the maps and hands an IntroFlow to the
 * IntroDirector. When the intro ends, Arrived either reloads the scene for another profile through
 * ProfileLaunch or spawns the players through StartPlaying. The fields built in Boot are later
 * used by Arrived, Update and the teardown methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Core.Logging;
using DralaRia.Dialogue.Runtime;
using DralaRia.Game.Activities;
using DralaRia.Game.World;
using DralaRia.Missions.Runtime;
using DralaRia.MiniGames.Runtime;
using DralaRia.Progression.Appearance;
using DralaRia.Progression.Cosmetics;
using UnityEngine;

namespace DralaRia.Game.Bootstrap
{
    /// <summary>Loads the content and builds the city behind a loading screen, then hands over to the intro.</summary>
    public sealed class GameBootstrap : MonoBehaviour
    {
        /// <summary>
        /// Paths are relative to a Resources folder and leave out the .json extension that
        /// Resources.Load does not take. The ones ending in an underscore are prefixes that get a
        /// language code appended, so strings_ plus fr gives strings_fr.
        /// </summary>
        const string StringsResource = "ZenvovanContent/strings_";
        const string LanguagesResource = "ZenvovanContent/languages";
        const string MissionsResource = "ZenvovanContent/missions";
        const string DialoguesResource = "ZenvovanContent/dialogues";
        const string CosmeticsResource = "ZenvovanContent/cosmetics";
        const string ActivitiesResource = "ZenvovanContent/activities";
        const string AppearanceResource = "ZenvovanContent/appearance";
        const string WordsResource = "ZenvovanContent/english_words";
        const string NumberWordsResource = "ZenvovanContent/number_words";
        const string ReadingTextsResource = "ZenvovanContent/reading_texts";
        const string WordGamesResource = "ZenvovanContent/word_games_";
        const string WordImagesResource = "ZenvovanContent/word_images";
        const string ReflectionsResource = "ZenvovanContent/reflections";
        const string QuestionBanksResource = "ZenvovanContent/question_banks";
        const string SpanishWordsResource = "ZenvovanContent/spanish_words";
        const string TimeTripsResource = "ZenvovanContent/time_trips";
        const string NamesResource = "ZenvovanContent/names_es";
        /// <summary>
        /// NamesResource is the base Spanish list; NamesPrefix plus another code names the extra
        /// list that is merged into it.
        /// </summary>
        const string NamesPrefix = "ZenvovanContent/names_";
        const string SoundsResource = "ZenvovanContent/sounds";

        /// <summary>How high up the soul is dropped above Earth.</summary>
        const float DescentHeight = 32f;

        /// <summary>
        /// These stay null until Boot reaches them, which is why Update, OnApplicationQuit and
        /// OnDestroy reach them through null-conditional calls.
        /// </summary>
        GameContext _context;
        Story.StoryProgress _progress;
        Story.MissionBridge _missionBridge;
        Story.StorySaver _saver;
        SecondPlayerJoin _join;
        LoadingScreen _loading;
        /// <summary>
        /// Static, so it outlives the scene reloads this class triggers; LoadRoster resets it on
        /// every boot, and Arrived and AskName read it before writing the roster.
        /// </summary>
        static bool _rosterUnread;

        /// <summary>
        /// SlowPart is the time in seconds above which a build part gets logged. MapSettleFrames is
        /// the number of frames the bar takes to go from 0.9 to 1 after the maps are drawn.
        /// </summary>
        const float SlowPart = 1f;
        const int MapSettleFrames = 4;

        void Awake()
        {
            FrameWatch.MirrorLog();
            _loading = LoadingScreen.Show(gameObject);
        }

        /// <summary>
        /// Unity runs an IEnumerator Start as a coroutine, so each yield below hands control back
        /// for a frame.
        /// </summary>
        IEnumerator Start()
        {
            // Lets at least one frame finish, with the loading screen from Awake, before Boot's
            // long synchronous loads begin.
            yield return null;
            yield return new WaitForEndOfFrame();
            float started = Time.realtimeSinceStartup;
            // Scaled time is frozen during the build and set back to 1 once the city is done;
            // timings use realtimeSinceStartup, which timeScale does not affect.
            Time.timeScale = 0f;
            // The nested coroutine runs to its end before the timing, the loading screen removal
            // and the FrameWatch below.
            yield return Boot();
            Debug.Log("[DralaRia] Loaded in " + (Time.realtimeSinceStartup - started).ToString("0.0") + " s.");
            Destroy(_loading);
            gameObject.AddComponent<FrameWatch>();
        }

        IEnumerator Boot()
        {
            var log = new UnityLog();
            var events = new DralaRia.Core.Events.EventBus(log);
            // LoadContent returns null when the asset is missing or fails to parse, so each ??
            // gives an empty catalog and the game still starts.
            LanguageList languages = LoadContent(log, LanguagesResource, LanguageList.Load) ?? new LanguageList();
            // Turns the stored or system language code into one the language list can actually
            // play.
            string language = languages.Playable(LanguageSetting.Code);
            var text = LoadStrings(log, language);
            DralaRia.MiniGames.Questions.Typing.UseLanguage(language);
            var missions = LoadContent(log, MissionsResource, ContentLoader.LoadMissions) ?? new System.Collections.Generic.List<DralaRia.Missions.Definitions.MissionDefinition>();
            var dialogues = LoadContent(log, DialoguesResource, ContentLoader.LoadDialogues) ?? new DialogueCatalog();
            var cosmetics = LoadContent(log, CosmeticsResource, ContentLoader.LoadCosmetics) ?? new CosmeticCatalog();
            var appearance = LoadContent(log, AppearanceResource, ContentLoader.LoadAppearance) ?? new AppearanceCatalog();
            _progress = new Story.StoryProgress(events,
                new MissionTracker(missions, events), cosmetics, appearance);
            var story = new Story.StoryServices(dialogues, _progress, events, log);
            new Story.JokeBook(text).Register(story.LineSources);
            string savesFolder = System.IO.Path.Combine(Application.persistentDataPath, SavesFolder);
            var storage = Story.BrowserSaveStorage.Wrap(new DralaRia.Persistence.Storage.FileSaveStorage(savesFolder));
            var rosters = new DralaRia.Persistence.Storage.RosterStore(storage);
            var roster = LoadRoster(rosters, log);
            // Take reads the launch mode left by the previous scene. The slot comes first from
            // that launch, then from the roster's last slot, and otherwise is profile_0.
            ProfileLaunch.Mode launch = ProfileLaunch.Take();
            string slot = ProfileLaunch.Slot ?? roster.LastSlot ?? "profile_0";
            _saver = new Story.StorySaver(storage, _progress, log, slot);
            // The save must be loaded before Soul.Descended is read just below.
            _saver.Load();
            if (_progress.Soul.Descended)
            {
                // Only updates the roster in memory; it is written out later, in Arrived or
                // AskName.
                roster.Put(slot, _progress.Soul.CharacterName);
            }
            bool spanish = language == "es";
            string wordsResource = Localized(WordsResource, language);
            // Traced per language: for en this gives null. For es it loads the base list. For fr
            // it loads english_words_fr only if that asset exists; otherwise Localized returns the
            // base path, the comparison is false and the bank is null.
            var wordBank = language != "en" && (spanish || wordsResource != WordsResource)
                ? LoadContent(log, wordsResource, ContentLoader.LoadWords) : null;
            var numberWords = LoadContent(log, NumberWordsResource, DralaRia.Content.NumberWordsLoader.Load);
            // Number words always go to TimeWorlds, but only Spanish passes them to the minigames.
            var numberBank = spanish ? numberWords : null;
            var readingTextBank = LoadContent(log, Localized(ReadingTextsResource, language), ZennebexContentLoader.LoadReadingTexts);
            var wordImageBank = spanish
                ? LoadContent(log, WordImagesResource, ZennebexContentLoader.LoadWordImages) : null;
            // Registration is nested: built-in games first, then the reading and picture games,
            // then the memory games, each call returning the factory the next one extends.
            var factory = ZennebexMemoryGames.Register(ZennebexGames.Register(
                MiniGameFactory.WithBuiltInGames(wordBank), readingTextBank, wordImageBank), numberBank);
            var reflections = LoadContent(log, Localized(ReflectionsResource, language), ZennebexContentLoader.LoadReflections);
            HawkinsGames.Register(factory, reflections);
            var questionBank = LoadContent<DralaRia.MiniGames.Definitions.QuestionBank>(log, QuestionBanksResource,
                json => ZennebexContentLoader.LoadQuestionBanks(json, Translation(QuestionBanksResource, language)));
            DralaRia.MiniGames.Questions.QuestionGames.Register(factory, questionBank, numberBank,
                LoadContent<DralaRia.MiniGames.Definitions.WordList>(log, SpanishWordsResource, ZennebexContentLoader.LoadWordList),
                language, WordGamesFor(log, language));
            // The activities catalog can be null if its resource is missing, since no fallback is
            // given here.
            var activityService = new ActivityService(
                LoadContent(log, ActivitiesResource, ContentLoader.LoadActivities),
                factory,
                new DralaRia.Learning.Adaptive.ZoneAdaptiveEngine(
                    new DralaRia.Learning.Adaptive.AdaptiveSettings(),
                    new DralaRia.Core.Services.SystemClock()),
                _progress, events, log);
            _context = new GameContext(events, log, text,
                new GreyboxPalette(), ArtLibrary.Load(log), UI.UiFonts.Load(log),
                story, activityService, Sounds.SoundLibrary.Load(log, SoundsResource),
                Online.OnlineSession.Create(gameObject, log));
            Sounds.SoundVolumes.Apply(_context.Sound);
            // The save point's callback marks this slot to continue and reloads the scene, so the
            // next Boot picks it up through ProfileLaunch.Take.
            _context.Saves = new Story.SavePoint(_saver, storage, log, () =>
            {
                ProfileLaunch.Set(slot, ProfileLaunch.Mode.Continue);
                UnityEngine.SceneManagement.SceneManager.LoadScene(
                    UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
            });
            _context.Session = new GameSession(languages, slot);
            _missionBridge = new Story.MissionBridge(events, _progress.Missions, missions, _progress.Wardrobe,
                _progress.Activities, activityService.Catalog, text, _context.Players);
            var tripCatalog = LoadContent(log, TimeTripsResource, DralaRia.Content.TimeTripsLoader.Load) ?? new TimeTripCatalog();
            var city = new ZenvovanCityBuilder(_context,
                new TimeWorlds(tripCatalog, numberWords));
            // About 12% of the bar covers the content loads; the city build fills the bar from
            // 0.12 to 0.9.
            _loading.Progress = 0.12f;

            // One frame passes so the new bar value shows before the first build part.
            yield return null;

            float building = Time.realtimeSinceStartup;
            float partStarted = building;
            int part = 0;
            // Cameras found during the build stay off until it is done.
            var hidden = new System.Collections.Generic.List<Camera>();
            // Each step yields the fraction built so far, from 0 to 1. A value of 0.5 maps to 0.12
            // + 0.78 × 0.5 = 0.51 on the bar.
            foreach (float done in city.BuildInParts())
            {
                part++;
                // This runs after every part because a later part may create new cameras. A camera
                // still active is added again, and re-enabling it twice has no further effect.
                foreach (var camera in Camera.allCameras)
                {
                    camera.enabled = false;
                    hidden.Add(camera);
                }
                float now = Time.realtimeSinceStartup;
                // Only parts slower than SlowPart are logged. partStarted is reset after the
                // yield, so the wait for the frame is not counted in the next part.
                if (now - partStarted > SlowPart)
                {
                    log.Info("Loading: part " + part + " took " + (now - partStarted).ToString("0.0") + " s.");
                }
                _loading.Progress = Mathf.Lerp(0.12f, 0.9f, done);
                yield return null;
                partStarted = Time.realtimeSinceStartup;
            }
            foreach (var camera in hidden)
            {
                // A camera destroyed during the build compares equal to null in Unity and is
                // skipped.
                if (camera != null)
                {
                    camera.enabled = true;
                }
            }
            var cityRoot = city.Root;
            // Scaled time resumes only once every build part has run.
            Time.timeScale = 1f;
            log.Info("City built in " + (Time.realtimeSinceStartup - building).ToString("0.0") + " s.");
            log.Info("Slowest to build: " + LoadTimes.Report(15) + ".");
            RenderStyle.CreatePostProcessing(cityRoot);
            log.Info($"Render budget: {RenderBudget.Trim(cityRoot)} small pieces without shadows.");
            building = Time.realtimeSinceStartup;
            // Map drawing is timed separately from the build, reusing the building variable.
            _context.Maps = city.AddMaps();
            log.Info("Maps drawn in " + (Time.realtimeSinceStartup - building).ToString("0.0") + " s.");
            for (int frame = 0; frame < MapSettleFrames; frame++)
            {
                // The bar runs from 0.9 to 1 across the settle frames: with 4 frames it shows
                // 0.925, 0.95, 0.975 and then 1.
                _loading.Progress = Mathf.Lerp(0.9f, 1f, (frame + 1f) / MapSettleFrames);
                yield return null;
            }
            _context.Collections = new Story.PlayerCollections(_context, city.BuildingMissions);
            gameObject.AddComponent<Story.CollectionWatcher>().Init(_context);
            _context.Pictures = new GameObject("CollectionPictures").AddComponent<UI.CollectionPictures>();
            _context.Pictures.Init(_context.Palette);
            // The name shuffle draws from the Spanish list plus the active language's, so a
            // French player gets the same wide pool a Spanish one gets.
            var names = LoadContent(log, NamesResource, ContentLoader.LoadFirstNames) ?? new DralaRia.Progression.Onboarding.FirstNameList();
            if (language != "es" && Resources.Load<TextAsset>(NamesPrefix + language) != null)
            {
                names.Merge(LoadContent(log, NamesPrefix + language, ContentLoader.LoadFirstNames));
            }
            // nameList keeps roster order, so an index into it matches roster.Characters. ownIndex
            // is -1 when the slot is not in the roster, and then no name is left out of taken.
            var nameList = roster.Characters.ConvertAll(c => c.Name);
            int ownIndex = roster.Characters.FindIndex(c => c.Slot == slot);
            var taken = new DralaRia.Progression.Onboarding.TakenNames();
            for (int i = 0; i < nameList.Count; i++)
            {
                if (i != ownIndex)
                {
                    // Every other character's name is taken, so the current one may keep its own
                    // name.
                    taken.Add(nameList[i]);
                }
            }
            var intro = new DralaRia.Progression.Onboarding.IntroFlow(names, taken, _progress.Soul,
                characters: nameList, current: ownIndex, namesLater: true);
            // The title screen's choice waits for what was just loaded before opening its view.
            if (launch == ProfileLaunch.Mode.Continue)
            {
                // Any other mode, such as Title, calls neither method and leaves the choice to the
                // intro's view.
                intro.ContinueNow();
            }
            else if (launch == ProfileLaunch.Mode.New)
            {
                intro.BeginNow();
            }

            // Arrived is called back with the finished flow, carrying along the objects it needs
            // from this boot.
            gameObject.AddComponent<Intro.IntroDirector>()
                .Init(_context, intro, names, languages,
                    flow => Arrived(city, flow, storage, rosters, roster, names, slot), 0);
            events.Subscribe<LocationDiscoveredEvent>(e =>
                log.Info("Discovered " + e.LocationId));

            log.Info("Zenvovan City greybox ready.");
        }

        /// <summary>A save that failed to read still plays as a first time and is not overwritten unless the player starts over.</summary>
        static DralaRia.Persistence.Model.ProfileRoster LoadRoster(DralaRia.Persistence.Storage.RosterStore rosters, UnityLog log)
        {
            // Cleared first so a good read on this boot drops the flag from an earlier, failed
            // one.
            _rosterUnread = false;
            try
            {
                // Blocks on the async load; a failure ends with an empty roster and the flag set
                // instead of stopping the boot.
                return rosters.LoadAsync().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                log.Error("Could not read the list of characters: " + ex.Message);
                _rosterUnread = true;
                return new DralaRia.Persistence.Model.ProfileRoster();
            }
        }

        /// <summary>When the intro finishes, either starts playing or restarts the scene as the chosen one or a new one.</summary>
        void Arrived(ZenvovanCityBuilder city, DralaRia.Progression.Onboarding.IntroFlow intro,
            DralaRia.Persistence.Storage.ISaveStorage storage, DralaRia.Persistence.Storage.RosterStore rosters,
            DralaRia.Persistence.Model.ProfileRoster roster, DralaRia.Progression.Onboarding.FirstNameList names, string slot)
        {
            // Launching elsewhere rebuilds the scene.
            if (intro.Picked >= 0 || intro.WantsNewCharacter)
            {
                // Picked indexes roster.Characters, matching the character list given to the
                // intro.
                if (intro.Picked >= 0)
                {
                    ProfileLaunch.Set(roster.Characters[intro.Picked].Slot, ProfileLaunch.Mode.Continue);
                }
                else
                {
                    ProfileLaunch.Set(roster.NewSlot(), ProfileLaunch.Mode.New);
                }
                // The current profile's progress is written out before the scene reload drops it.
                _saver.Flush();
                UnityEngine.SceneManagement.SceneManager.LoadScene(
                    UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
                // No players are spawned; the reloaded scene boots again with the new launch set.
                return;
            }
            // The roster is written only once the character has descended, so an unfinished first
            // intro adds no entry, and a list that could not be read is written over only by a
            // character who came down in this run.
            if (_progress.Soul.Descended && (!_rosterUnread || intro.WentDown))
            {
                // Once this character's entry is written, the saved list counts as read again.
                // Example: if the read failed and a continued character did not come down this
                // run, nothing is written and the flag stays set.
                _rosterUnread = false;
                roster.Put(slot, _progress.Soul.CharacterName);
                roster.LastSlot = slot;
                try
                {
                    rosters.SaveAsync(roster).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    _context.Log.Error("Could not save the list of characters: " + ex.Message);
                }
            }
            // Spawning happens only on this path, after any roster write.
            var coop = StartPlaying(city, intro);
            // The first launch is unnamed: the name choice is the first time the player gets to
            // decide something of their own, right as they arrive.
            if (_progress.Soul.Unnamed && coop.FirstPlayer != null)
            {
                // The prompt goes on the first player's body; with no first player no name is
                // asked.
                AskName(coop.FirstPlayer, rosters, roster, names, slot);
            }
            // Joining a second player is handed to SecondPlayerJoin through the coop's two
            // callbacks; _join is also used at quit and destroy to save the guest.
            _join = new SecondPlayerJoin(_context, coop, storage, rosters, roster, names, slot);
            coop.ChooseJoiner = _join.Begin;
            coop.JoinerArrived = _join.Arrived;
        }

        /// <summary>Opens the name prompt on the first body, with lists that ignore whoever this profile already has a name for.</summary>
        void AskName(Player.PlayerRig rig, DralaRia.Persistence.Storage.RosterStore rosters,
            DralaRia.Persistence.Model.ProfileRoster roster, DralaRia.Progression.Onboarding.FirstNameList names, string slot)
        {
            // The current slot's own name is left out, so renaming to the same name is not
            // refused.
            var taken = new DralaRia.Progression.Onboarding.TakenNames();
            foreach (var c in roster.Characters)
            {
                if (c.Slot != slot)
                {
                    taken.Add(c.Name);
                }
            }
            // Seeded from the tick count, so suggestions change between runs.
            var random = new System.Random(Environment.TickCount);
            rig.Root.AddComponent<Intro.NamingPrompt>().Init(_context, rig, _progress.Soul,
                name => DralaRia.Progression.Onboarding.NameRules.CheckCharacterName(name, taken),
                () => DralaRia.Progression.Onboarding.NameRules.Suggest(names.Suggestions, random, taken),
                name =>
                {
                    // The roster in memory always takes the new name, even when writing it is
                    // skipped below.
                    roster.Put(slot, name);
                    try
                    {
                        // A list that could not be read is kept as it is; the name is in the save.
                        if (!_rosterUnread) rosters.SaveAsync(roster).GetAwaiter().GetResult();
                    }
                    catch (Exception ex)
                    {
                        _context.Log.Error("Could not save the list of characters: " + ex.Message);
                    }
                    _context.Log.Info("The character is now called " + name + ".");
                });
        }

        /// <summary>Places the players in the city, descending from above for a new character, and starts the systems that follow them.</summary>
        LocalCoop StartPlaying(ZenvovanCityBuilder city, DralaRia.Progression.Onboarding.IntroFlow intro)
        {
            // A continued character starts on the ground; any other one starts DescentHeight above
            // the spawn point.
            bool descend = !intro.Continued;
            var coop = gameObject.AddComponent<LocalCoop>();
            coop.Init(_context, city.SpawnPosition, city.SpawnRotation, city.Sea, descend ? DescentHeight : 0f);
            gameObject.AddComponent<DevShortcuts>().Init(_context);
            // Online is null when there is no session, and then nothing starts.
            _context.Online?.Begin(_context, intro.CharacterName);
            var minigameStats = _context.MinigameStats;
            if (minigameStats != null)
            {
                // The closure keeps the stats found here, so the online session reads a fresh
                // snapshot each time it asks.
                _context.Online?.UseMinigameStats(() => minigameStats.Snapshot().ToJson());
            }
            gameObject.AddComponent<Sounds.SoundDirector>().Init(_context.Sound, _context.Players, _context.Events,
                _context.Sky);
            var soul = _progress.Soul;
            // The tutorial only goes to the first player, and only until the soul marks it done.
            if (!soul.TutorialDone && coop.FirstPlayer != null)
            {
                coop.FirstPlayer.Root.AddComponent<Intro.TutorialGuide>().Init(_context, coop.FirstPlayer, soul);
            }
            _context.Log.Info(descend
                ? "Intro done: " + intro.CharacterName + " goes down to Earth."
                : "Continuing as " + intro.CharacterName + ".");
            return coop;
        }

        /// <summary>
        /// Public so other code can find the same folder under persistentDataPath.
        /// </summary>
        public const string SavesFolder = "saves";

        void Update()
        {
            // Unscaled time keeps advancing while timeScale is 0 during the build, so saver timing
            // does not stall.
            _saver?.Tick(Time.unscaledTime);
        }

        void OnApplicationQuit()
        {
            // Quit and destroy both flush, so on quitting this may run twice.
            _saver?.Flush();
            _join?.SaveGuest();
        }

        void OnDestroy()
        {
            _saver?.Flush();
            _join?.SaveGuest();
            // The bridge and progress are released only on destroy, after the last flush has used
            // them.
            _missionBridge?.Dispose();
            _progress?.Dispose();
        }

        /// <summary>
        /// Logs the missing asset or parse error and returns null. The class constraint makes
        /// default null, which the callers' ?? fallbacks rely on.
        /// </summary>
        static T LoadContent<T>(UnityLog log, string resource, Func<string, T> parse) where T : class
        {
            var asset = Resources.Load<TextAsset>(resource);
            if (asset == null)
            {
                log.Error("Missing Resources/" + resource + ".json.");
                return default;
            }
            try
            {
                return parse(asset.text);
            }
            catch (Exception ex)
            {
                log.Error("Resources/" + resource + ".json: " + ex.Message);
                return default;
            }
        }

        static DralaRia.MiniGames.Definitions.WordGames WordGamesFor(UnityLog log, string language)
        {
            // Spanish gets no word games, and a missing file for another language also returns
            // null, without logging anything.
            if (language == "es")
            {
                return null;
            }
            var asset = Resources.Load<TextAsset>(WordGamesResource + language);
            if (asset == null)
            {
                return null;
            }
            try
            {
                return ZennebexContentLoader.LoadWordGames(asset.text);
            }
            catch (Exception ex)
            {
                log.Error("Resources/ZenvovanContent/word_games_" + language + ".json: " + ex.Message);
                return null;
            }
        }

        /// <summary>The language's own bank, or the shared Spanish one when this language has none.</summary>
        static string Localized(string resource, string language)
            => language != "es" && Resources.Load<TextAsset>(resource + "_" + language) != null
                ? resource + "_" + language
                : resource;

        /// <summary>The language's translation table for the resource, or none for Spanish or when it is missing.</summary>
        static string Translation(string resource, string language)
        {
            // Spanish is the base text, so it has no translation table.
            if (language == "es")
            {
                return null;
            }
            var asset = Resources.Load<TextAsset>(resource + "_" + language);
            return asset != null ? asset.text : null;
        }

        /// <summary>
        /// Spanish is the language the strings are written in and the fallback; any other language is
        /// layered over it, so a missing or unfinished translation shows the Spanish line instead of its #key.
        /// </summary>
        static LocalizationTable LoadStrings(UnityLog log, string language)
        {
            // Spanish is always loaded first as the base; when it is missing, FromJson gets null
            // text.
            var spanish = Resources.Load<TextAsset>(StringsResource + "es");
            if (spanish == null)
            {
                log.Error("Missing Resources/" + StringsResource + "es.json; text will show as #keys.");
            }
            var text = LocalizationTable.FromJson("es", spanish != null ? spanish.text : null);
            if (language == "es")
            {
                return text;
            }
            var asset = Resources.Load<TextAsset>(StringsResource + language);
            if (asset == null)
            {
                // A missing translation falls back to the Spanish table itself rather than
                // failing.
                log.Warn("Missing Resources/" + StringsResource + language + ".json; playing in Spanish.");
                return text;
            }
            // The language's table is built over the Spanish one, so any key it lacks is looked up
            // in Spanish.
            return LocalizationTable.FromJson(language, asset.text, fallback: text);
        }
    }
}

/*
 * Plays through the game unattended and records what it finds, starting either from a run file in
 * the editor or from a command-line flag. It adds virtual input devices and queues keyboard and
 * gamepad state events to drive the intro, the controls, the menus and map, loose physics objects,
 * the hall tasks, every interactable thing and a second player. Each step is recorded as a stop
 * with frame timing, a position check, a screenshot and the log lines seen meanwhile. Two other
 * input modes replace the walk: a speed test that writes perf.md, and a test that walks into hall
 * props. Every step runs through Safe, so an exception becomes a problem on that area. Problems
 * join the current stop of the same area through the shared _current field, and Finish writes
 * report.json, report.md and a done file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.Cameras;
using DralaRia.Game.Intro;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Game.UI;
using DralaRia.Game.Vehicles;
using DralaRia.Game.World;
using DralaRia.Game.World.Tasks;
using DralaRia.Missions.Definitions;
using DralaRia.Missions.Runtime;
using DralaRia.Progression.Onboarding;
using Unity.Profiling;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace DralaRia.Game.Tour
{
    // Walks through the game and reports what looks wrong.
    public sealed class AutoTour : MonoBehaviour
    {
        /// <summary>
        /// Resolved against the folder above Application.dataPath; StartIfAsked looks for the run
        /// file here and, when the settings name no output, creates a timestamped run folder under
        /// it.
        /// </summary>
        public const string FolderName = "Logs/AutoTour";
        /// <summary>
        /// Read only when running in the editor; outside the editor the command-line flag is the
        /// only way to start a run.
        /// </summary>
        public const string RunFile = "run.json";
        /// <summary>
        /// Finish writes this into the parent of the output folder, holding the output path. With
        /// the default output that parent is FolderName, so the file sits beside every run folder.
        /// </summary>
        public const string DoneFile = "done.txt";
        /// <summary>
        /// Used when no run file applies; a run started this way gets default RunSettings, which
        /// means the keyboard walk with no stop limit.
        /// </summary>
        const string CommandLineFlag = "-autotour";

        /// <summary>
        /// Seconds to wait after scene load before Intro starts looking for an IntroDirector or a
        /// player.
        /// </summary>
        const float TitleSeconds = 3f;
        /// <summary>
        /// Pause after a player appears so the landing settles; used after the first intro and
        /// after player two's intro.
        /// </summary>
        const float LandingSeconds = 9f;
        /// <summary>
        /// Default wait before a Photograph takes its picture. Visit also uses it after a thing
        /// that moved the player more than 5 m, or after a DockBell.
        /// </summary>
        const float StopSeconds = 1.6f;
        const float DoorDistance = 4f;
        /// <summary>
        /// Photograph marks a fall when the player ends more than this far below the groundY it was
        /// given. Example: groundY 0 and a player at y -4.5 is a fall of 4.5 m, while -3.9 is not.
        /// </summary>
        const float FallDepth = 4f;
        /// <summary>
        /// A stop whose average frame time is above 50 ms, which is under 20 frames per second,
        /// gets a "slow" problem.
        /// </summary>
        const float SlowFrameMs = 50f;
        /// <summary>
        /// Screenshots wider than this are scaled down with their aspect kept. A 1920x1080 game
        /// view is saved as 1280x720, because 1080 * 1280 / 1920 rounds to 720.
        /// </summary>
        const int MaxPictureWidth = 1280;

        // How far from a thing the player is put to face it.
        const float StandOff = 2.6f;
        /// <summary>
        /// Targets drops a candidate whose type matches one already kept and whose interaction
        /// point lies within 2 m of it.
        /// </summary>
        const float SamePlace = 2f;

        // How long the intro has to get the player out of the door.
        const float IntroLimitSeconds = 300f;

        /// <summary>
        /// Time allowed after a setting change before the profiler recorders start, so the first
        /// measured frames are not the ones that rebuild state.
        /// </summary>
        const float PerfWarmSeconds = 2.5f;
        /// <summary>
        /// Length of one measured window in MeasureSetting. Frame count and costs are averaged over
        /// it.
        /// </summary>
        const float PerfMeasureSeconds = 5f;

        // How far in front of a task hall the player looks at the task from.
        const float TaskLookFrom = 4.2f;

        /// <summary>
        /// Size of the off-screen texture WebShot renders into, which does not depend on the game
        /// window's size.
        /// </summary>
        const int WebWidth = 1920;
        const int WebHeight = 1080;

        /// <summary>
        /// How long WalkInto holds W toward a prop while it samples the player position every
        /// physics step.
        /// </summary>
        const float SolidWalkSeconds = 2.5f;

        /// <summary>
        /// Button looks up the GamepadButton whose control is the pressed ButtonControl, because
        /// GamepadState.WithButton takes the enum value and not a control.
        /// </summary>
        static readonly GamepadButton[] PadButtons;
        /// <summary>
        /// Each entry is started as a ProfilerRecorder in MeasureSetting. Its position is the index
        /// that Stat and StatMs read when a table row is built, so reordering it changes the
        /// columns.
        /// </summary>
        static readonly (ProfilerCategory category, string name)[] PerfStats;
        /// <summary>
        /// GetField and GetMethod return null when the name is not found. The users guard with ?.
        /// or an explicit null check, so a renamed member makes the step report a problem or do
        /// nothing instead of throwing.
        /// </summary>
        static readonly FieldInfo HallMissionsField;
        static readonly FieldInfo HallDeviceField;
        static readonly FieldInfo HallResetField;
        static readonly MethodInfo DeviceComplete;
        static readonly FieldInfo CameraTarget;
        static readonly FieldInfo CameraPitch;

        /// <summary>
        /// Runs once before the first use of AutoTour. It fills the static tables and resolves the
        /// reflection handles a single time for the whole run.
        /// </summary>
        static AutoTour()
        {
            PadButtons = new[]
            {
                GamepadButton.South, GamepadButton.East, GamepadButton.West, GamepadButton.North,
                GamepadButton.DpadUp, GamepadButton.DpadDown, GamepadButton.DpadLeft, GamepadButton.DpadRight,
                GamepadButton.LeftShoulder, GamepadButton.RightShoulder, GamepadButton.LeftTrigger, GamepadButton.RightTrigger,
                GamepadButton.LeftStick, GamepadButton.RightStick, GamepadButton.Start, GamepadButton.Select,
            };
            // The speed test reads these by index: 0-6 the render and memory counters, 7 the main
            // thread and 8-15 the time markers (ns) of the table's columns.
            PerfStats = new[]
            {
                (ProfilerCategory.Render, "Batches Count"),
                (ProfilerCategory.Render, "SetPass Calls Count"),
                (ProfilerCategory.Render, "Draw Calls Count"),
                (ProfilerCategory.Render, "Triangles Count"),
                (ProfilerCategory.Render, "Shadow Casters Count"),
                (ProfilerCategory.Render, "Vertices Count"),
                (ProfilerCategory.Memory, "GC Allocated In Frame"),
                (ProfilerCategory.Internal, "Main Thread"),
                (ProfilerCategory.Scripts, "Update.ScriptRunBehaviourUpdate"),
                (ProfilerCategory.Scripts, "PreLateUpdate.ScriptRunBehaviourLateUpdate"),
                (ProfilerCategory.Scripts, "FixedUpdate.ScriptRunBehaviourFixedUpdate"),
                (ProfilerCategory.Physics, "FixedUpdate.PhysicsFixedUpdate"),
                (ProfilerCategory.Render, "PostLateUpdate.FinishFrameRendering"),
                (ProfilerCategory.Scripts, "Update.ScriptRunDelayedDynamicFrameRate"),
                (ProfilerCategory.Gui, "GUI.Repaint"),
                (ProfilerCategory.Gui, "PostLateUpdate.PlayerUpdateCanvases"),
            };
            // The tour reaches into a few private fields to set things up the way a player would
            // find them: a hall's missions, device and reset button, and where a camera looks.
            BindingFlags flags = BindingFlags();
            // The flags include NonPublic and Instance, which is what lets these private instance
            // fields and the private Complete method be found.
            HallMissionsField = typeof(WorldTaskHall).GetField("_missions", flags);
            HallDeviceField = typeof(WorldTaskHall).GetField("_device", flags);
            HallResetField = typeof(WorldTaskHall).GetField("_reset", flags);
            DeviceComplete = typeof(WorldTaskDevice).GetMethod("Complete", flags);
            CameraTarget = typeof(ThirdPersonCamera).GetField("target", flags);
            CameraPitch = typeof(ThirdPersonCamera).GetField("_pitch", flags);
        }

        /// <summary>
        /// The virtual keyboard the tour types on; null means the devices have been removed, which
        /// is what OnDestroy checks.
        /// </summary>
        Keyboard _keyboard;
        /// <summary>
        /// Either the first gamepad already present or one added by the tour. SecondPlayer swaps
        /// player two's pad in here while driving the second intro, so every helper that presses on
        /// _padOne drives player two during that time.
        /// </summary>
        Gamepad _padOne;
        /// <summary>
        /// Always added by the tour; SecondPlayer presses A on it to make a second player join.
        /// </summary>
        Gamepad _padTwo;
        /// <summary>
        /// Input System settings as they were before AddDevices changed them; RemoveDevices writes
        /// them back.
        /// </summary>
        InputSettings.BackgroundBehavior _backgroundWas;
        InputSettings.EditorInputBehaviorInPlayMode _editorInputWas;
        /// <summary>
        /// Last state sent to each pad. A queued GamepadState replaces the pad's whole state, so
        /// every change starts from this copy. That lets a button press keep the triggers held, as
        /// Hands needs when it jumps while holding a thing.
        /// </summary>
        readonly Dictionary<Gamepad, GamepadState> _padStates = new Dictionary<Gamepad, GamepadState>();
        /// <summary>
        /// The markdown text of perf.md. It is built by Census and MeasureSetting and rewritten to
        /// disk after every measured setting.
        /// </summary>
        readonly StringBuilder _perf = new StringBuilder();

        /// <summary>
        /// Filled by JsonUtility from run.json, which reads public fields only; the command-line
        /// flag creates it with every field at its default.
        /// </summary>
        [Serializable]
        public sealed class RunSettings
        {
            /// <summary>
            /// Folder the run writes into; when empty, StartIfAsked puts a timestamped folder under
            /// FolderName.
            /// </summary>
            public string output;
            /// <summary>
            /// Caps how many targets Everything visits; zero or a negative value means all of them.
            /// </summary>
            public int maxStops;
            public string input; // "pad", "perf", "solid"; anything else is the keyboard
        }

        /// <summary>
        /// One entry in the report. Its index is its position in the report list, and stops made by
        /// Problem have no picture.
        /// </summary>
        [Serializable]
        sealed class Stop
        {
            public int index;
            public string area;
            public string name;
            public string picture;
            public float x, y, z;
            public float averageMs;
            public float worstMs;
            /// <summary>
            /// Set by Photograph when the player ended more than FallDepth below the groundY it was
            /// given.
            /// </summary>
            public bool fell;
            /// <summary>
            /// Mean of (r+g+b)/765 over the sampled pixels, from 0 for black to 1 for white;
            /// Measure fills it, with variation and pinkShare.
            /// </summary>
            public float brightness;
            public float variation;
            public float pinkShare;
            /// <summary>
            /// Entries starting with "info:" are notes. Finish and Markdown do not count them when
            /// deciding whether a stop has problems.
            /// </summary>
            public List<string> problems = new List<string>();
            /// <summary>
            /// Log lines gathered since the previous stop; Photograph moves them here from
            /// _pendingLog.
            /// </summary>
            public List<string> log = new List<string>();
        }

        [Serializable]
        sealed class Report
        {
            public string started;
            public string finished;
            public string unityVersion;
            public int stops;
            /// <summary>
            /// Stops with at least one entry that does not start with "info:".
            /// </summary>
            public int stopsWithProblems;
            /// <summary>
            /// Number of error, assert and exception messages seen by OnLog; warnings go into the
            /// log lines but not into this count.
            /// </summary>
            public int errors;
            public List<Stop> list = new List<Stop>();
        }

        /// <summary>
        /// A class and not out parameters, because WalkInto is an iterator, and C# iterators cannot
        /// have ref or out parameters. Solid reads the two flags after Safe has run WalkInto to its
        /// end.
        /// </summary>
        sealed class SolidResult
        {
            public bool Tested;
            public bool Through;
        }

        GameBootstrap _bootstrap;
        /// <summary>
        /// The stop that Problem adds to while the area matches. Photograph sets it when it starts,
        /// and Problem sets it when it has to create a stop.
        /// </summary>
        Stop _current;
        RunSettings _settings;
        string _output;
        int _errors;
        /// <summary>
        /// OnLog is subscribed to logMessageReceivedThreaded, which can be called from threads
        /// other than the main one, so every access to _pendingLog and _errors takes this lock.
        /// </summary>
        readonly object _logLock = new object();
        /// <summary>
        /// Log lines waiting for the next stop. Photograph empties it into its stop, and Finish
        /// puts what is left on the last stop.
        /// </summary>
        readonly List<string> _pendingLog = new List<string>();
        readonly Report _report = new Report();

        // ------------------------------------------------------------ the devices

        // The physical gamepad is left where it was found; the added keyboard
        // and player two's gamepad are removed again.
        void AddDevices()
        {
            // Saved before the change so RemoveDevices can put both settings back as they were.
            _backgroundWas = InputSystem.settings.backgroundBehavior;
            _editorInputWas = InputSystem.settings.editorInputBehaviorInPlayMode;
            // The Game tab may not have focus when this runs.
            InputSystem.settings.backgroundBehavior = InputSettings.BackgroundBehavior.IgnoreFocus;
            // Together with IgnoreFocus, this lets queued input reach the game while another
            // editor window has focus.
            InputSystem.settings.editorInputBehaviorInPlayMode = InputSettings.EditorInputBehaviorInPlayMode.AllDeviceInputAlwaysGoesToGameView;

            // MakeCurrent makes this the device that Keyboard.current returns, so code that reads
            // the current keyboard sees the keys the tour queues.
            _keyboard = InputSystem.AddDevice<Keyboard>("AutoTourKeyboard");
            _keyboard.MakeCurrent();

            // The name given here is what RemoveDevices checks, so a gamepad that was already
            // connected stays connected after the run.
            _padOne = Gamepad.all.Count > 0 ? Gamepad.all[0] : InputSystem.AddDevice<Gamepad>("AutoTourPad1");
            _padTwo = InputSystem.AddDevice<Gamepad>("AutoTourPad2");
        }

        /// <summary>
        /// Called by Finish and by OnDestroy. Because it sets _keyboard to null, OnDestroy's check
        /// skips the second call after a finished run.
        /// </summary>
        void RemoveDevices()
        {
            if (_keyboard != null && _keyboard.added) InputSystem.RemoveDevice(_keyboard);
            if (_padTwo != null && _padTwo.added) InputSystem.RemoveDevice(_padTwo);
            if (_padOne != null && _padOne.added && _padOne.name == "AutoTourPad1")
                InputSystem.RemoveDevice(_padOne);
            InputSystem.settings.backgroundBehavior = _backgroundWas;
            InputSystem.settings.editorInputBehaviorInPlayMode = _editorInputWas;
            _keyboard = null;
            // Stale pad states would otherwise be merged into the next state if devices were added
            // again.
            _padStates.Clear();
        }

        // Press a key on the keyboard and let it out.
        IEnumerator Press(Key key)
        {
            // Each queued KeyboardState holds exactly the keys named, so queuing just this key
            // also releases any other key the tour was holding.
            _keyboard.MakeCurrent();
            InputSystem.QueueStateEvent(_keyboard, new KeyboardState(key));
            // Two frames down and two frames up, so code that checks for a press or release once
            // per frame sees both edges.
            yield return null;
            yield return null;
            InputSystem.QueueStateEvent(_keyboard, new KeyboardState());
            yield return null;
            yield return null;
        }

        // Hold it down for a while, the way a hand would while walking.
        IEnumerator HoldKey(Key key, float seconds)
        {
            // WaitForSecondsRealtime ignores Time.timeScale, so the hold still ends while a menu
            // has paused the world.
            _keyboard.MakeCurrent();
            InputSystem.QueueStateEvent(_keyboard, new KeyboardState(key));
            yield return new WaitForSecondsRealtime(seconds);
            InputSystem.QueueStateEvent(_keyboard, new KeyboardState());
            yield return null;
        }

        // Type text one character at a time, the way a name is typed into a form.
        IEnumerator Type(string text)
        {
            // QueueTextEvent sends a character for text input, which a name field reads, and not a
            // key state, so no key stays down between characters.
            foreach (char c in text)
            {
                InputSystem.QueueTextEvent(_keyboard, c);
                yield return null;
            }
            yield return null;
        }

        /// <summary>
        /// A pad not seen yet gets a default GamepadState, with every button released and sticks
        /// and triggers at zero. GamepadState is a struct, so change returns a modified copy, which
        /// is stored and queued.
        /// </summary>
        void SendPad(Gamepad pad, Func<GamepadState, GamepadState> change)
        {
            _padStates.TryGetValue(pad, out GamepadState state);
            state = change(state);
            _padStates[pad] = state;
            InputSystem.QueueStateEvent(pad, state);
        }

        /// <summary>
        /// The control must belong to a Gamepad, because the cast fails for any other device. Like
        /// Press, the button is held two frames and released for two.
        /// </summary>
        IEnumerator Button(ButtonControl button)
        {
            Gamepad pad = (Gamepad)button.device;
            GamepadButton which = PadButtons.FirstOrDefault(b => pad[b] == button);
            SendPad(pad, s => s.WithButton(which, true));
            yield return null;
            yield return null;
            SendPad(pad, s => s.WithButton(which, false));
            yield return null;
            yield return null;
        }

        /// <summary>
        /// The stick is identified by reference, and only that stick is set and later zeroed. This
        /// leaves buttons, triggers and the other stick as SendPad last stored them.
        /// </summary>
        IEnumerator HoldStick(StickControl stick, Vector2 value, float seconds)
        {
            Gamepad pad = (Gamepad)stick.device;
            bool left = stick == pad.leftStick;
            SendPad(pad, s =>
            {
                if (left) s.leftStick = value; else s.rightStick = value;
                return s;
            });
            yield return new WaitForSecondsRealtime(seconds);
            SendPad(pad, s =>
            {
                if (left) s.leftStick = Vector2.zero; else s.rightStick = Vector2.zero;
                return s;
            });
            yield return null;
        }

        /// <summary>
        /// Both triggers at once. The tour sends 1 to grab a loose thing and 0 to let go, and
        /// Hands, LevelBalance and ServePizza check whether a grab followed.
        /// </summary>
        void Triggers(Gamepad pad, float value)
        {
            SendPad(pad, s => { s.leftTrigger = value; s.rightTrigger = value; return s; });
        }

        /// <summary>
        /// Each action maps to one keyboard key and one _padOne button. Because SecondPlayer can
        /// swap _padOne, the same helpers drive player two during its intro.
        /// </summary>
        IEnumerator Use(bool pad) => pad ? Button(_padOne.buttonNorth) : Press(Key.E);
        IEnumerator Back(bool pad) => pad ? Button(_padOne.buttonEast) : Press(Key.Q);
        IEnumerator Down(bool pad) => pad ? Button(_padOne.dpad.down) : Press(Key.DownArrow);
        IEnumerator Confirm(bool pad) => pad ? Button(_padOne.buttonSouth) : Press(Key.Enter);

        /// <summary>
        /// Used in stop names and problem texts so each report says which device was driving.
        /// </summary>
        string Name(bool pad) => pad ? "gamepad" : "keyboard";

        // ---------------------------------------------------------- the speed test

        // Measures the world as it is and with each piece of it switched off on
        // its own, then the quality levels, then the cheapest settings together.
        IEnumerator Perf()
        {
            // Up to 120 s passes, polled every half second, until a player exists. Any intro still
            // running is skipped, so the measurements start in the world.
            float started = Time.realtimeSinceStartup;
            yield return new WaitForSecondsRealtime(3f);
            while (FirstRig() == null && Time.realtimeSinceStartup - started < 120f)
            {
                var skippable = FindAnyObjectByType<IntroDirector>();
                if (skippable != null && !skippable.TourOver) skippable.SkipForTour();
                yield return new WaitForSecondsRealtime(0.5f);
            }
            if (FirstRig() == null) { Problem("perf", "no player appeared; nothing measured"); yield break; }
            // Nine more seconds so loading, streaming and the first physics settling are over
            // before anything is counted.
            yield return new WaitForSecondsRealtime(9f);
            _perf.AppendLine("# Speed test " + DateTime.Now.ToString("s"));
            _perf.AppendLine();
            _perf.AppendLine(SystemInfo.graphicsDeviceName + " · " + SystemInfo.graphicsDeviceType + " · "
                + SystemInfo.processorType + " · " + Screen.width + "x" + Screen.height
                + " · graphics " + GraphicsQuality.Level + " · editor " + Application.isEditor);
            _perf.AppendLine();
            // Census writes the scene description and ends with the heading that the table below
            // belongs under.
            Census();
            PerfState saved = PerfState.Take();
            bool toonWas = WorldToon.On;
            // Whether the graphics level key existed matters: restoring writes the old level back,
            // or deletes the key if it was absent, rather than leaving the default 1 stored.
            bool hadKey = PlayerPrefs.HasKey("zenvovan.graphics");
            int oldLevel = PlayerPrefs.GetInt("zenvovan.graphics", 1);
            // Quitting in the middle of the run puts the settings back too.
            Application.quitting += saved.Restore;
            // The columns here must match, in order, the cells MeasureSetting appends for each
            // row.
            _perf.AppendLine("| setting | ms/frame | fps | CPU main ms | GPU ms | batches | setpass | tris (k) | shadow casters | scripts Update ms | LateUpdate ms | physics ms | GUI ms | GC KB/frame |");
            _perf.AppendLine("|---|---|---|---|---|---|---|---|---|---|---|---|---|---|");
            try
            {
                // Each entry is a label and a change applied on top of the restored baseline.
                // "level Medium" and "level Low" write the stored graphics level, apply it and
                // reconfigure every camera.
                var settings = new (string, Action)[]
                {
                    ("as shipped", () => { }),
                    ("no SSAO", () => PerfState.Ssao(false)),
                    ("no post-processing", () => PerfState.Post(false)),
                    ("no shadows", () => PerfState.Shadows(false)),
                    ("hard shadows 1024, 1 cascade, 40 m", () => PerfState.CheapShadows()),
                    ("no HDR", () => PerfState.Hdr(false)),
                    ("render scale 0.5", () => PerfState.Scale(0.5f)),
                    ("no on-screen interface (OnGUI)", () => PerfState.Gui(false)),
                    ("level Medium", () =>
                    {
                        PlayerPrefs.SetInt("zenvovan.graphics", 1);
                        GraphicsQuality.Apply();
                        foreach (Camera c in Camera.allCameras) RenderStyle.ConfigureCamera(c);
                    }),
                    ("level Low", () =>
                    {
                        PlayerPrefs.SetInt("zenvovan.graphics", 0);
                        GraphicsQuality.Apply();
                        foreach (Camera c in Camera.allCameras) RenderStyle.ConfigureCamera(c);
                    }),
                    ("all cheap (no SSAO/HDR, cheap shadows, scale 0.75)", () =>
                    {
                        PerfState.Ssao(false);
                        PerfState.Hdr(false);
                        PerfState.CheapShadows();
                        PerfState.Scale(0.75f);
                    }),
                    ("all cheap + no post", () =>
                    {
                        PerfState.Ssao(false);
                        PerfState.Hdr(false);
                        PerfState.CheapShadows();
                        PerfState.Scale(0.75f);
                        PerfState.Post(false);
                    }),
                    ("world toon off (URP Lit)", () => WorldToon.Set(false)),
                    ("world toon on", () => WorldToon.Set(true)),
                    ("cameras off (scripts + physics only)", () => PerfState.Cameras(false)),
                };
                foreach ((string setting, Action change) in settings)
                {
                    // Every setting starts from the snapshot, the stored graphics level, the
                    // applied quality and the toon flag as they were. This keeps changes from
                    // piling up, so "no shadows" is not measured with SSAO still off.
                    saved.Restore();
                    if (hadKey) PlayerPrefs.SetInt("zenvovan.graphics", oldLevel);
                    else PlayerPrefs.DeleteKey("zenvovan.graphics");
                    GraphicsQuality.Apply();
                    foreach (Camera c in Camera.allCameras) RenderStyle.ConfigureCamera(c);
                    WorldToon.Set(toonWas);
                    change();
                    yield return MeasureSetting(setting);
                    // perf.md is rewritten after every row, so a run stopped halfway still leaves
                    // the rows already measured.
                    File.WriteAllText(Path.Combine(_output, "perf.md"), _perf.ToString());
                }
            }
            finally
            {
                // This block also runs when a measurement throws, because the exception leaves the
                // try as it passes out of the iterator, so the baseline goes back in place either
                // way.
                saved.Restore();
                if (hadKey) PlayerPrefs.SetInt("zenvovan.graphics", oldLevel);
                else PlayerPrefs.DeleteKey("zenvovan.graphics");
                GraphicsQuality.Apply();
                foreach (Camera c in Camera.allCameras) RenderStyle.ConfigureCamera(c);
                Application.quitting -= saved.Restore;
                WorldToon.Set(toonWas);
            }
            // One full-screen picture with the world toon look off and one with it on, each after
            // a second to settle. WaitForEndOfFrame lets ReadPixels read the finished frame.
            foreach (bool toon in new[] { false, true })
            {
                WorldToon.Set(toon);
                yield return new WaitForSecondsRealtime(1f);
                yield return new WaitForEndOfFrame();
                var shot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
                shot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);
                shot.Apply(false);
                File.WriteAllBytes(Path.Combine(_output, toon ? "toon_on.jpg" : "toon_off.jpg"), shot.EncodeToJPG(88));
                Destroy(shot);
            }
            WorldToon.Set(toonWas);
            File.WriteAllText(Path.Combine(_output, "perf.md"), _perf.ToString());
        }

        // One setting's frame costs, measured after the change has settled.
        IEnumerator MeasureSetting(string name)
        {
            // Waited before the recorders exist, so the warm-up frames after the change never
            // reach the sums.
            yield return new WaitForSecondsRealtime(PerfWarmSeconds);
            // Each recorder keeps 4 samples; LastValue is the value of the last completed frame. A
            // marker that does not exist gives a recorder that is not Valid, and its sum stays at
            // zero.
            ProfilerRecorder[] recorders = PerfStats
                .Select(s => ProfilerRecorder.StartNew(s.category, s.name, 4, ProfilerRecorderOptions.Default))
                .ToArray();
            double[] sums = new double[recorders.Length];
            var slots = new FrameTiming[1];
            double cpuSum = 0;
            double gpuSum = 0;
            int cpuFrames = 0;
            int frames = 0;
            float started = Time.realtimeSinceStartup;
            // One frame passes first so the first LastValue read belongs to a frame after the
            // recorders started.
            yield return null;
            while (Time.realtimeSinceStartup - started < PerfMeasureSeconds)
            {
                for (int i = 0; i < recorders.Length; i++)
                {
                    if (recorders[i].Valid) sums[i] += recorders[i].LastValue;
                }
                // Frame timings must be captured before they are read. When none are available,
                // the CPU column falls back to the Main Thread marker and the GPU column shows
                // "-".
                FrameTimingManager.CaptureFrameTimings();
                if (FrameTimingManager.GetLatestTimings(1, slots) > 0)
                {
                    cpuSum += slots[0].cpuMainThreadFrameTime;
                    gpuSum += slots[0].gpuFrameTime;
                    cpuFrames++;
                }
                frames++;
                yield return null;
            }
            float elapsed = Time.realtimeSinceStartup - started;
            foreach (ProfilerRecorder r in recorders) r.Dispose();
            CultureInfo inv = CultureInfo.InvariantCulture;
            // The wall-clock time divided by the frames counted. Example: 5.0 s over 250 frames
            // gives 20.0 ms, shown as 50 fps. Math.Max keeps a window with no frames from dividing
            // by zero.
            double ms = elapsed * 1000d / Math.Max(1, frames);
            _perf.AppendLine("| " + name + " | " + ms.ToString("0.0", inv)
                + " | " + (1000 / ms).ToString("0", inv)
                + " | " + (cpuFrames > 0 ? (cpuSum / cpuFrames).ToString("0.0", inv) : StatMs(7))
                + " | " + (cpuFrames > 0 && gpuSum > 0 ? (gpuSum / cpuFrames).ToString("0.0", inv) : "-")
                + " | " + Stat(0, 1, "0")
                + " | " + Stat(1, 1, "0")
                + " | " + Stat(3, 1e-3, "0")
                + " | " + Stat(4, 1, "0")
                + " | " + StatMs(8)
                + " | " + StatMs(9)
                + " | " + StatMs(11)
                + " | " + (StatMs(14) == "-" ? StatMs(15) : StatMs(14))
                + " | " + Stat(6, 1.0 / 1024, "0.0")
                + " |");
            // A one-line summary of every counter for the console. A "(?)" after a value marks a
            // recorder that was not valid.
            var counters = new StringBuilder();
            for (int i = 0; i < PerfStats.Length; i++)
                counters.Append(PerfStats[i].name + "=" + (sums[i] / Math.Max(1, frames)).ToString("0", inv)
                    + (recorders[i].Valid ? "" : "(?)") + "; ");
            Debug.Log("[DralaRia] perf " + name + ": " + ms.ToString("0.0", inv) + " ms · " + counters);

            // The average of one counter per frame; "-" when it was never collected.
            string Stat(int i, double scale = 1, string format = "0")
            {
                // Returns "-" when the recorder is not valid and nothing positive was summed.
                // Otherwise it gives the per-frame average times scale. Example: 750,000,000 ns
                // over 300 frames is 2,500,000 ns, shown as 2.5 with the ms scale.
                if (!recorders[i].Valid && !(sums[i] > 0)) return "-";
                return (sums[i] / Math.Max(1, frames) * scale).ToString(format, CultureInfo.InvariantCulture);
            }

            string StatMs(int i) => Stat(i, 1e-6, "0.0");
        }

        // ------------------------------------------------------- what is in the scene

        // The things that make a frame cost what it does: how many objects are
        // running, what the lights are, which renderers are in view.
        void Census()
        {
            // Sorting is off because only counts and sets are taken, so the order of the objects
            // found does not matter.
            Renderer[] all = UnityEngine.Object.FindObjectsByType<Renderer>(FindObjectsSortMode.None);
            // Active means the renderer is enabled and its object is active in the hierarchy;
            // every count below is taken from this set.
            Renderer[] active = all.Where(r => r.enabled && r.gameObject.activeInHierarchy).ToArray();
            int visibleNow = active.Count(r => r.isVisible);
            int casting = active.Count(r => r.shadowCastingMode != UnityEngine.Rendering.ShadowCastingMode.Off);
            int skinned = active.Count(r => r is SkinnedMeshRenderer);
            // Shared materials are collected in a set, so a material used by many renderers counts
            // once.
            var materials = new HashSet<Material>();
            foreach (Renderer r in active)
                foreach (Material m in r.sharedMaterials)
                    if (m != null) materials.Add(m);
            Light[] lights = UnityEngine.Object.FindObjectsByType<Light>(FindObjectsSortMode.None)
                .Where(l => l.enabled && l.gameObject.activeInHierarchy).ToArray();
            Rigidbody[] bodies = UnityEngine.Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None)
                .Where(b => b.gameObject.activeInHierarchy).ToArray();
            int colliders = UnityEngine.Object.FindObjectsByType<Collider>(FindObjectsSortMode.None)
                .Count(c => c.enabled && c.gameObject.activeInHierarchy);
            AudioSource[] sources = UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None)
                .Where(a => a.enabled && a.gameObject.activeInHierarchy).ToArray();

            CultureInfo inv = CultureInfo.InvariantCulture;
            _perf.AppendLine("## Scene");
            _perf.AppendLine();
            _perf.AppendLine("- renderers active " + active.Length + " (of " + all.Length + "), visible now " + visibleNow
                + ", casting shadows " + casting + ", skinned " + skinned + ", materials " + materials.Count);
            // Lights are grouped by type plus their shadow mode when shadows are on. This gives
            // entries such as "Directional shadow Soft x1, Point x12".
            _perf.AppendLine("- lights active " + lights.Length + ": " + string.Join(", ",
                lights.GroupBy(l => l.type + (l.shadows == LightShadows.None ? "" : " shadow " + l.shadows))
                    .Select(g => g.Key + " x" + g.Count())));
            // Awake means neither sleeping nor kinematic, the bodies the physics step is still
            // moving.
            _perf.AppendLine("- rigidbodies " + bodies.Length + " (awake " + bodies.Count(b => !b.IsSleeping() && !b.isKinematic)
                + ", kinematic " + bodies.Count(b => b.isKinematic) + "), colliders " + colliders);
            _perf.AppendLine("- audio sources " + sources.Length + " (playing " + sources.Count(a => a.isPlaying) + ")");
            _perf.AppendLine("- cameras " + Camera.allCamerasCount + ": " + string.Join(", ", Camera.allCameras
                .Select(c => c.name + (c.targetTexture != null ? " (to texture " + c.targetTexture.width + "x" + c.targetTexture.height + ")" : ""))));
            _perf.AppendLine("- time: fixed step " + Time.fixedDeltaTime.ToString("0.000", inv) + " s, vSync " + QualitySettings.vSyncCount
                + ", target fps " + Application.targetFrameRate);
            _perf.AppendLine();
            BindingFlags binding = BindingFlags();
            var hooks = new Dictionary<Type, int>();
            // Counts the instances of each script type that is active and enabled. The hook check
            // below then keeps only the types that declare a per-frame method.
            foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
            {
                if (mb == null || !mb.isActiveAndEnabled) continue;
                hooks[mb.GetType()] = (hooks.TryGetValue(mb.GetType(), out int c) ? c : 0) + 1;
            }
            _perf.AppendLine("## Scripts that run every frame (active and enabled)");
            _perf.AppendLine();
            string[] phases = { "Update", "LateUpdate", "FixedUpdate", "OnGUI" };
            // Types are listed by instance count, largest first. A type is skipped when none of
            // the four hooks is declared between it and MonoBehaviour.
            foreach (KeyValuePair<Type, int> h in hooks.OrderByDescending(p => p.Value))
            {
                Type t = h.Key;
                string[] used = phases.Where(p => HasHook(t, p, binding)).ToArray();
                if (used.Length == 0) continue;
                _perf.AppendLine("- " + t.Name + " x" + h.Value + " (" + string.Join(", ", used) + ")");
            }
            VisibleBreakdown(active);
            // The level is read with -1 so an absent key can be deleted again afterwards. The same
            // view is then measured on Low with dynamic detail 0.55, to show what LOD and culling
            // hide at the lowest settings.
            int levelWas = PlayerPrefs.GetInt("zenvovan.graphics", -1);
            float detailWas = GraphicsQuality.DynamicDetail;
            PlayerPrefs.SetInt("zenvovan.graphics", 0);
            GraphicsQuality.SetDynamicDetail(0.55f);
            GraphicsQuality.Apply();
            foreach (Camera c in Camera.allCameras) RenderStyle.ConfigureCamera(c);
            _perf.AppendLine("### The same on Low, lowest detail");
            VisibleBreakdown(active);
            // The level, detail and camera setup go back before the speed table starts, so the
            // first row measures the settings as shipped.
            if (levelWas < 0) PlayerPrefs.DeleteKey("zenvovan.graphics");
            else PlayerPrefs.SetInt("zenvovan.graphics", levelWas);
            GraphicsQuality.SetDynamicDetail(detailWas);
            GraphicsQuality.Apply();
            foreach (Camera c in Camera.allCameras) RenderStyle.ConfigureCamera(c);
            _perf.AppendLine();
            _perf.AppendLine("## Speed with each piece switched off");
            _perf.AppendLine();
        }

        // Whether something is switched off on purpose: itself, or a parent
        // that ConditionalShow keeps hidden.
        static bool HiddenOnPurpose(MonoBehaviour target)
        {
            if (!target.gameObject.activeSelf) return true;
            for (Transform parent = target.transform.parent; parent != null; parent = parent.parent)
            {
                // A switched-off parent that ConditionalShow does not manage does not count. Far
                // worlds whose root is switched off are therefore still visited, and Visit moves
                // the player into them.
                if (!parent.gameObject.activeSelf && ConditionalShow.Managed.Contains(parent.gameObject)) return true;
            }
            return false;
        }

        // What is in the picture now: which renderers fall in the main camera's
        // frustum, past its layer cull distances and its LOD groups, and on
        // which part of the world.
        void VisibleBreakdown(Renderer[] active)
        {
            // Falls back to the first camera when none is tagged as main; with no camera at all,
            // nothing is written.
            Camera camera = Camera.main != null ? Camera.main : Camera.allCameras.FirstOrDefault();
            if (camera == null) return;
            Vector3 eye = camera.transform.position;
            Plane[] planes = GeometryUtility.CalculateFrustumPlanes(camera);
            // Particle renderers are left out by type name. A renderer counts when its bounds
            // touch the frustum and the near side of its bounding sphere lies within the far clip
            // plane.
            bool inRange(Renderer r)
            {
                if (r.GetType().Name == "ParticleSystemRenderer") return false;
                if (!GeometryUtility.TestPlanesAABB(planes, r.bounds)) return false;
                return (r.bounds.center - eye).magnitude - r.bounds.extents.magnitude < camera.farClipPlane;
            }
            Renderer[] shown = active.Where(inRange).ToArray();
            float[] cull = camera.layerCullDistances;
            // The visible height at distance d is d * tan2. For a 60-degree field of view, tan2 is
            // about 1.155, so at 50 m the view is about 58 m tall.
            float tan2 = 2f * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            // Climbs to the child of the scene root. A renderer under City/Block3/House/Wall is
            // grouped as "City/Block3", and a renderer on a root object is grouped under the
            // root's own name.
            string Part(Renderer r)
            {
                Transform t = r.transform;
                while (t.parent != null && t.parent.parent != null) t = t.parent;
                return t.parent == null ? t.name : t.parent.name + "/" + t.name;
            }
            string Ring(Renderer r)
            {
                float d = Vector3.Distance(eye, r.bounds.center);
                if (d < 30) return "0-30";
                if (d < 80) return "30-80";
                if (d < 150) return "80-150";
                if (d < 250) return "150-250";
                return "250+";
            }
            // A layer cull distance of zero means the far clip plane applies, so only positive
            // entries cull. Example: layer 9 set to 80 m hides a renderer whose centre is 100 m
            // away.
            bool culled(Renderer r)
            {
                int layer = r.gameObject.layer;
                return cull != null && layer < cull.Length && cull[layer] > 0
                    && Vector3.Distance(eye, r.bounds.center) > cull[layer];
            }
            // A renderer in a LOD group that is not in the level shown now.
            bool behindLod(Renderer r)
            {
                LODGroup lod = r.GetComponentInParent<LODGroup>();
                if (lod == null) return false;
                LOD[] levels = lod.GetLODs();
                Vector3 scale = lod.transform.lossyScale;
                float size = lod.size * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
                float distance = Mathf.Max(0.01f, Vector3.Distance(eye, lod.transform.TransformPoint(lod.localReferencePoint)));
                // This is the share of screen height the group takes. Example: size 10, lodBias 1,
                // distance 50 and tan2 1.155 give 0.173. With transitions 0.6, 0.3 and 0.1, level
                // 2 is the first one at or below it. If no level matches, level stays -1 and the
                // group's renderers all count as hidden.
                float usedHeight = size * QualitySettings.lodBias / (distance * tan2);
                int level = -1;
                for (int i = 0; i < levels.Length; i++)
                {
                    if (usedHeight >= levels[i].screenRelativeTransitionHeight) { level = i; break; }
                }
                for (int i = 0; i < levels.Length; i++)
                {
                    // A renderer that is under the group but not listed in any level is not hidden
                    // by it.
                    if (levels[i].renderers != null && levels[i].renderers.Contains(r))
                        return i != level;
                }
                return false;
            }
            // Counted before the LOD filter, so the difference below is the number hidden by LOD
            // alone.
            int notCulled = shown.Count(r => !culled(r));
            shown = shown.Where(r => !culled(r) && !behindLod(r)).ToArray();
            _perf.AppendLine("- hidden by LOD groups now: " + (notCulled - shown.Length) + " renderers (lodBias "
                + QualitySettings.lodBias.ToString("0.00") + ", graphics " + GraphicsQuality.Level + ")");
            _perf.AppendLine("## In view now (frustum and layer distances, " + shown.Length + " renderers, about "
                + shown.Sum(Weight) + " draws before batching)");
            _perf.AppendLine();
            _perf.AppendLine("| part | renderers | draws | static-batched | casting shadows | skinned |");
            _perf.AppendLine("|---|---|---|---|---|---|");
            // Parts are ordered by estimated draws, and only the 30 heaviest are listed.
            foreach (var part in shown.GroupBy(Part).OrderByDescending(g => g.Sum(Weight)).Take(30))
            {
                _perf.AppendLine("| " + part.Key + " | " + part.Count() + " | " + part.Sum(Weight)
                    + " | " + part.Count(r => r.isPartOfStaticBatch)
                    + " | " + part.Count(r => r.shadowCastingMode != UnityEngine.Rendering.ShadowCastingMode.Off)
                    + " | " + part.Count(r => r is SkinnedMeshRenderer) + " |");
            }
            _perf.AppendLine();
            _perf.AppendLine("- by distance: " + string.Join(", ", shown.GroupBy(Ring).OrderBy(g => g.Key)
                .Select(g => g.Key + " m " + g.Sum(Weight))));
            _perf.AppendLine("- by layer: " + string.Join(", ", shown.GroupBy(r => LayerMask.LayerToName(r.gameObject.layer) + "(" + r.gameObject.layer + ")")
                .OrderByDescending(g => g.Count()).Select(g => g.Key + " " + g.Sum(Weight))));
            _perf.AppendLine("- by shader: " + string.Join(", ", shown.SelectMany(r => r.sharedMaterials)
                .Where(m => m != null).GroupBy(m => m.shader.name).OrderByDescending(g => g.Count()).Take(8)
                .Select(g => g.Key + " " + g.Count())));
            _perf.AppendLine("- distinct materials in view " + shown.SelectMany(r => r.sharedMaterials).Where(m => m != null).Distinct().Count());
            _perf.AppendLine();
        }

        // About one draw per material on a renderer.
        internal static int Weight(Renderer r) => Mathf.Max(1, r.sharedMaterials.Length);

        /// <summary>
        /// Instance members, both public and non-public, so private Update or OnGUI methods and
        /// private fields are found. The method shares its name with the enum type, which is why
        /// the enum values are written with the full namespace.
        /// </summary>
        static BindingFlags BindingFlags() =>
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
            | System.Reflection.BindingFlags.NonPublic;

        // Whether a class below MonoBehaviour declares a hook the engine calls.
        static bool HasHook(Type type, string name, BindingFlags flags)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                if (t.GetMethod(name, flags | System.Reflection.BindingFlags.DeclaredOnly,
                    null, System.Type.EmptyTypes, null) != null) return true;
            }
            return false;
        }

        // The render settings the speed test switches, taken at the start so
        // they can be put back.
        sealed class PerfState
        {
            /// <summary>
            /// Each renderer feature found in the pipeline's renderer data, with whether it was
            /// active.
            /// </summary>
            readonly List<(UnityEngine.Rendering.Universal.ScriptableRendererFeature feature, bool was)> _features
                = new List<(UnityEngine.Rendering.Universal.ScriptableRendererFeature, bool)>();
            /// <summary>
            /// Each camera's post-processing flag from its URP camera data.
            /// </summary>
            readonly List<(UnityEngine.Rendering.Universal.UniversalAdditionalCameraData camera, bool was)> _post
                = new List<(UnityEngine.Rendering.Universal.UniversalAdditionalCameraData, bool)>();
            readonly List<(Light light, LightShadows was)> _lights = new List<(Light, LightShadows)>();
            readonly List<(Camera camera, bool was)> _cameras = new List<(Camera, bool)>();
            readonly List<(MonoBehaviour behaviour, bool was)> _guis = new List<(MonoBehaviour, bool)>();
            /// <summary>
            /// Null when the current pipeline is not a URP asset; the asset fields are then neither
            /// read nor restored.
            /// </summary>
            UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset _urp;
            bool _hdr;
            int _shadowRes;
            float _scale;

            /// <summary>
            /// Records only the objects that exist at this moment, so Restore touches exactly
            /// these. Lights and cameras created later keep whatever was set on them.
            /// </summary>
            public static PerfState Take()
            {
                var s = new PerfState();
                s._urp = UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline
                    as UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset;
                if (s._urp != null)
                {
                    s._hdr = s._urp.supportsHDR;
                    s._shadowRes = s._urp.mainLightShadowmapResolution;
                    s._scale = s._urp.renderScale;
                    foreach (var data in s._urp.rendererDataList)
                    {
                        if (data == null) continue;
                        foreach (var feature in data.rendererFeatures)
                            if (feature != null) s._features.Add((feature, feature.isActive));
                    }
                }
                foreach (Camera cam in Camera.allCameras)
                {
                    if (cam.TryGetComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>(out var data))
                        s._post.Add((data, data.renderPostProcessing));
                }
                foreach (Light l in UnityEngine.Object.FindObjectsByType<Light>(FindObjectsSortMode.None))
                    s._lights.Add((l, l.shadows));
                foreach (Camera c in Camera.allCameras) s._cameras.Add((c, c.enabled));
                foreach (MonoBehaviour b in UnityEngine.Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
                {
                    // The tour's own component is left out, so the OnGUI switch never disables
                    // AutoTour itself.
                    if (b == null || b is AutoTour) continue;
                    if (HasHook(b.GetType(), "OnGUI", BindingFlags())) s._guis.Add((b, b.enabled));
                }
                return s;
            }

            /// <summary>
            /// Every entry is checked for null because a recorded object may have been destroyed
            /// since Take. Unity's null check is true for destroyed objects.
            /// </summary>
            public void Restore()
            {
                if (_urp != null)
                {
                    _urp.supportsHDR = _hdr;
                    _urp.mainLightShadowmapResolution = _shadowRes;
                    _urp.renderScale = _scale;
                }
                foreach ((var f, bool was) in _features) if (f != null) f.SetActive(was);
                foreach ((var p, bool was) in _post) if (p != null) p.renderPostProcessing = was;
                foreach ((var l, var was) in _lights) if (l != null) l.shadows = was;
                foreach ((var c, bool was) in _cameras) if (c != null) c.enabled = was;
                foreach ((var b, bool was) in _guis) if (b != null) b.enabled = was;
            }

            /// <summary>
            /// Switches only the renderer features that are Screen Space Ambient Occlusion; every
            /// other feature keeps its state.
            /// </summary>
            public static void Ssao(bool on)
            {
                var urp = UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline
                    as UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset;
                if (urp == null) return;
                foreach (var data in urp.rendererDataList)
                {
                    if (data == null) continue;
                    foreach (var feature in data.rendererFeatures)
                        if (feature is UnityEngine.Rendering.Universal.ScreenSpaceAmbientOcclusion) feature.SetActive(on);
                }
            }

            public static void Post(bool on)
            {
                foreach (Camera cam in Camera.allCameras)
                {
                    if (cam.TryGetComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>(out var data))
                        data.renderPostProcessing = on;
                }
            }

            /// <summary>
            /// Only turns shadows off. Passing true changes nothing, and shadows come back through
            /// Restore from the recorded modes.
            /// </summary>
            public static void Shadows(bool on)
            {
                foreach (Light l in UnityEngine.Object.FindObjectsByType<Light>(FindObjectsSortMode.None))
                    if (!on) l.shadows = LightShadows.None;
            }

            // Hard shadows, one cascade, close.
            public static void CheapShadows()
            {
                // Only soft shadows become hard. A light with shadows off keeps them off.
                foreach (Light l in UnityEngine.Object.FindObjectsByType<Light>(FindObjectsSortMode.None))
                    if (l.shadows == LightShadows.Soft) l.shadows = LightShadows.Hard;
                var urp = UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline
                    as UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset;
                if (urp == null) return;
                urp.mainLightShadowmapResolution = 1024;
                urp.shadowCascadeCount = 1;
                urp.shadowDistance = 40f;
            }

            public static void Hdr(bool on)
            {
                var urp = UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline
                    as UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset;
                if (urp != null) urp.supportsHDR = on;
            }

            public static void Scale(float scale)
            {
                var urp = UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline
                    as UnityEngine.Rendering.Universal.UniversalRenderPipelineAsset;
                if (urp != null) urp.renderScale = scale;
            }

            // The on-screen interface is drawn in OnGUI.
            public static void Gui(bool on)
            {
                foreach (MonoBehaviour b in UnityEngine.Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
                    if (b != null && !(b is AutoTour) && HasHook(b.GetType(), "OnGUI", BindingFlags())) b.enabled = on;
            }

            // No camera draws the world: this is what the scripts and the physics
            // alone cost.
            public static void Cameras(bool on)
            {
                foreach (Camera c in Camera.allCameras) c.enabled = on;
            }
        }

        // ---------------------------------------------------------------- the run

        IEnumerator Run()
        {
            // Devices are added before anything else, because every mode queues input on them or
            // releases it in Finish.
            AddDevices();
            _bootstrap = FindAnyObjectByType<GameBootstrap>();
            // The speed test and the solid test replace the walk and finish right after their own
            // step.
            if (_settings.input == "perf")
            {
                yield return Safe(Perf(), "perf");
                Finish();
                yield break;
            }
            if (_settings.input == "solid")
            {
                yield return Safe(Solid(), "solid");
                Finish();
                yield break;
            }
            // The chosen device drives the intro; later steps switch devices themselves, as Basics
            // and Visit do.
            bool pad = _settings.input == "pad";
            yield return Safe(Intro(pad), "intro");
            PlayerRig rig = FirstRig();
            if (rig == null)
            {
                Problem("intro", "no player appeared after the intro; the tour stops here");
                yield return Photograph("intro", "no_player", null, 0f, StopSeconds);
                Finish();
                yield break;
            }
            // The landing picture uses the player's own height as ground, so falling more than
            // FallDepth through the floor right after arriving is reported.
            yield return Photograph("world", "landed", rig.Root.transform, rig.Root.transform.position.y, 6f);
            yield return Safe(Marketing(rig), "marketing");
            yield return Safe(Basics(rig), "controls");
            yield return Safe(Wayfinding(rig), "map");
            // Motion is watched twice: once before anything has been touched, and once after the
            // world tour has used every target.
            yield return Safe(Watch(), "motion");
            yield return Safe(Hands(rig), "physics");
            yield return Safe(HallTasks(rig), "tasks");
            yield return Safe(Everything(rig), "world");
            yield return Safe(Watch(), "motion");
            yield return Safe(SecondPlayer(rig), "two players");
            Finish();
        }

        /// <summary>
        /// Horizontal distance only. Example: a delta of (3, 5, 4) gives 5, so jumping or falling
        /// does not count as walking.
        /// </summary>
        static float Ground(Vector3 delta)
        {
            delta.y = 0f;
            return delta.magnitude;
        }

        // Runs a step and everything it yields, and turns an exception into a
        // problem of that area instead of ending the tour.
        IEnumerator Safe(IEnumerator step, string area)
        {
            // C# does not allow a yield return inside a try that has a catch, so the enumerators
            // are stepped by hand here. A yielded IEnumerator is pushed and run to its end before
            // the outer one resumes, the same way Unity runs a nested coroutine. Any other value,
            // such as a wait or null, is passed up to Unity.
            var stack = new Stack<IEnumerator>();
            stack.Push(step);
            while (stack.Count > 0)
            {
                object current;
                try
                {
                    if (!stack.Peek().MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                    current = stack.Peek().Current;
                }
                catch (Exception e)
                {
                    // One exception ends the whole step, with the outer enumerators on the stack
                    // included. Run then goes on with its next step.
                    Problem(area, "the tour itself failed here: " + e.GetType().Name + ": " + e.Message);
                    yield break;
                }
                // Nested Safe calls also land here as enumerators, so the innermost area that
                // caught an exception is the one that reports it.
                if (current is IEnumerator nested) stack.Push(nested);
                else yield return current;
            }
        }

        PlayerRig FirstRig()
        {
            // Null when there is no bootstrap, no LocalCoop on it, or no first player yet; the
            // waiting loops poll this.
            LocalCoop coop = _bootstrap != null ? _bootstrap.GetComponent<LocalCoop>() : null;
            return coop != null ? coop.FirstPlayer : null;
        }

        // -------------------------------------------------------------- the intro

        IEnumerator Intro(bool pad)
        {
            // Polls every half second for up to 180 s until either an intro or a player exists. If
            // a player shows up with no intro at all, the intro step simply ends.
            yield return new WaitForSecondsRealtime(TitleSeconds);
            IntroDirector intro = FindAnyObjectByType<IntroDirector>();
            float loading = 0f;
            while (intro == null && FirstRig() == null && loading < 180f)
            {
                yield return new WaitForSecondsRealtime(0.5f);
                loading += 0.5f;
                intro = FindAnyObjectByType<IntroDirector>();
            }
            if (intro != null) yield return new WaitForSecondsRealtime(3f);
            else if (FirstRig() != null) yield break;
            if (intro == null)
            {
                Problem("intro", "no intro on screen at start");
                yield break;
            }
            yield return DriveIntro(intro, pad, "intro");
            float waited = 0f;
            // Time.unscaledDeltaTime keeps counting while the world is paused, so the 30 s limit
            // holds even at a time scale of zero.
            while (waited < 30f && FirstRig() == null)
            {
                waited += Time.unscaledDeltaTime;
                yield return null;
            }
            yield return new WaitForSecondsRealtime(LandingSeconds);
        }

        /// <summary>
        /// Answers each intro step until the intro reports the tour is over, or 300 s pass. Each
        /// new step is photographed once, and a step gets at most 8 tries before it is skipped.
        /// </summary>
        IEnumerator DriveIntro(IntroDirector intro, bool pad, string area)
        {
            float started = Time.realtimeSinceStartup;
            // An enum value outside the steps, so the very first step differs from it and gets its
            // picture.
            IntroFlow.Step shown = unchecked((IntroFlow.Step)(-1));
            int tries = 0;
            bool typedOnce = false;
            while (intro != null && !intro.TourOver && Time.realtimeSinceStartup - started < IntroLimitSeconds)
            {
                IntroFlow.Step step = intro.TourStep;
                // On a new step the try count and the typed flag start over, so each step gets its
                // own 8 tries.
                if (step != shown)
                {
                    shown = step;
                    tries = 0;
                    typedOnce = false;
                    yield return Photograph(area, area + "." + step + " (" + Name(pad) + ")", null, 0f, 1.2f);
                    if (intro == null || intro.TourOver) break;
                }
                // For Birth, Forgetting and Descent, each try waits 4 s, so these give up after
                // about 32 s of waiting plus presses.
                if (tries >= 8)
                {
                    Problem(area, "stuck on " + step + ": 8 tries with the " + Name(pad) + " did not move on; skipped with F8");
                    intro.SkipForTour();
                    break;
                }
                tries++;
                switch (step)
                {
                    // Scenes meant to be watched: the first four tries only wait, the fourth also
                    // takes a picture, and from the fifth try on Escape or B is pressed to move
                    // on.
                    case IntroFlow.Step.Birth:
                    case IntroFlow.Step.Forgetting:
                    case IntroFlow.Step.Descent:
                        yield return new WaitForSecondsRealtime(4f);
                        if (tries == 4)
                            yield return Photograph(area, area + "." + step + " later", null, 0f, 0.5f);
                        if (tries >= 5)
                            yield return pad ? Button(_padOne.buttonEast) : Press(Key.Escape);
                        break;
                    case IntroFlow.Step.RealName:
                    case IntroFlow.Step.CharacterName:
                        // The first try types the name; a later try on the same step is a retry,
                        // which WriteName handles with a different key.
                        yield return WriteName(intro, step, pad, typedOnce);
                        typedOnce = true;
                        break;
                    case IntroFlow.Step.Modeling:
                        yield return ModelCharacter(intro, pad);
                        break;
                    case IntroFlow.Step.Gender:
                    {
                        // The selection index is compared before and after one down press, to
                        // check that the device moves the selection.
                        int before = intro.TourSelected;
                        yield return Down(pad);
                        yield return new WaitForSecondsRealtime(0.3f);
                        if (intro.TourSelected == before)
                            Problem(area, "Gender: down on the " + Name(pad) + " did not move the selection");
                        yield return Photograph(area, area + ".Gender second option", null, 0f, 0.4f);
                        yield return Confirm(pad);
                        yield return new WaitForSecondsRealtime(1f);
                        break;
                    }
                    case IntroFlow.Step.Title:
                        yield return Confirm(pad);
                        yield return new WaitForSecondsRealtime(1.5f);
                        break;
                    default:
                        yield return Confirm(pad);
                        yield return new WaitForSecondsRealtime(1f);
                        break;
                }
            }
            if (intro != null && !intro.TourOver)
            {
                Problem(area, "the intro was not over after " + IntroLimitSeconds + " s; skipped with F8");
                intro.SkipForTour();
            }
        }

        /// <summary>
        /// On the keyboard, the first try types a short name with one extra letter, then Backspace,
        /// and checks that the field ends with the name without that letter. A retry presses Tab
        /// instead.
        /// </summary>
        IEnumerator WriteName(IntroDirector intro, IntroFlow.Step step, bool pad, bool retry)
        {
            if (!pad)
            {
                if (retry)
                {
                    yield return Press(Key.Tab);
                }
                else
                {
                    bool first = step == IntroFlow.Step.RealName;
                    yield return Type(first ? "Marcx" : "Lunax");
                    yield return Press(Key.Backspace);
                    string typed = intro.TourTyped ?? "";
                    if (!typed.EndsWith(first ? "Marc" : "Luna", StringComparison.Ordinal))
                        Problem("intro", step + ": typing and Backspace on the keyboard gave \"" + typed + "\"");
                }
                yield return Photograph("intro", "intro." + step + " typed", null, 0f, 0.5f);
                yield return Press(Key.Enter);
            }
            else
            {
                // On the gamepad, the first try picks letters on the on-screen keyboard with A and
                // the d-pad and expects at least 3 characters. It then presses B, and Y confirms.
                // A retry presses the west button instead.
                if (retry)
                {
                    yield return Button(_padOne.buttonWest);
                }
                else
                {
                    yield return Button(_padOne.buttonSouth);
                    yield return Button(_padOne.dpad.right);
                    yield return Button(_padOne.buttonSouth);
                    yield return Button(_padOne.dpad.down);
                    yield return Button(_padOne.buttonSouth);
                    yield return Button(_padOne.buttonSouth);
                    string typed = intro.TourTyped ?? "";
                    if (typed.Length < 3)
                        Problem("intro", step + ": pressing A on the screen keyboard typed \"" + typed + "\"");
                    yield return Button(_padOne.buttonEast);
                }
                yield return Photograph("intro", "intro." + step + " typed", null, 0f, 0.5f);
                yield return Button(_padOne.buttonNorth);
            }
            yield return new WaitForSecondsRealtime(1f);
        }

        IEnumerator ModelCharacter(IntroDirector intro, bool pad)
        {
            // Moves one row down and one step right to change an option, photographs the change,
            // then presses Back.
            yield return Down(pad);
            yield return pad ? Button(_padOne.dpad.right) : Press(Key.RightArrow);
            yield return Photograph("intro", "intro.Modeling changed", null, 0f, 0.6f);
            yield return Back(pad);
            yield return new WaitForSecondsRealtime(1f);
        }

        // ----------------------------------------------------------- the controls

        IEnumerator Basics(PlayerRig rig)
        {
            // The motor's transform is used for positions, because walking and jumping move the
            // body and not necessarily the rig root.
            Transform body = rig.Motor.transform;
            // The name form may be waiting when the player first arrives, so it is answered before
            // the movement checks, and again at the end.
            yield return ChooseName(rig);
            foreach (bool pad in new[] { false, true })
            {
                Vector3 from = body.position;
                if (pad) yield return HoldStick(_padOne.leftStick, Vector2.up, 1.5f);
                else yield return HoldKey(Key.W, 1.5f);
                yield return new WaitForSecondsRealtime(0.5f);
                // Walking 1.5 s must cover at least 1.5 m on the ground. Vertical movement is left
                // out by Ground.
                float walked = Ground(body.position - from);
                if (walked < 1.5f)
                    Problem("controls", "walking 1.5 s with the " + Name(pad) + " moved only " + walked.ToString("0.0") + " m");
                yield return Photograph("controls", "walked (" + Name(pad) + ")", body, from.y - 1f, 0.6f);
                float ground = body.position.y;
                float top = ground;
                if (pad) yield return Button(_padOne.buttonSouth);
                else yield return Press(Key.Space);
                // The highest body position over 0.8 s after the jump press must be at least 0.3 m
                // above where it started.
                float start = Time.realtimeSinceStartup;
                while (Time.realtimeSinceStartup - start < 0.8f)
                {
                    top = Mathf.Max(top, body.position.y);
                    yield return null;
                }
                if (top - ground < 0.3f)
                    Problem("controls", "jump with the " + Name(pad) + " rose only " + (top - ground).ToString("0.00") + " m");
                yield return new WaitForSecondsRealtime(1f);
            }
            // F1 is pressed twice, so whatever it toggles ends where it began, with a picture
            // taken in between.
            yield return Press(Key.F1);
            yield return Photograph("controls", "after F1", body, body.position.y - 1f, 0.6f);
            yield return Press(Key.F1);
            if (rig.Root.GetComponent<TutorialGuide>() != null)
            {
                // The guide asks on the first press and lets go on the second.
                yield return Press(Key.H);
                yield return Press(Key.H);
                yield return new WaitForSecondsRealtime(1f);
                yield return Photograph("controls", "after H (skip tutorial)", body, body.position.y - 1f, 0.6f);
                if (rig.Root.GetComponent<TutorialGuide>() != null)
                {
                    Problem("controls", "H did not skip the tutorial; removed so the rest of the pictures are clear");
                    // The guide is destroyed so later pictures are not covered, and the problem
                    // above is still reported.
                    Destroy(rig.Root.GetComponent<TutorialGuide>());
                }
            }
            yield return ChooseName(rig);
        }

        IEnumerator ChooseName(PlayerRig rig)
        {
            LocalPlayer local = rig.Local;
            Transform body = rig.Motor.transform;
            // Nothing to do when the form is neither open nor waiting to open.
            if (!NamingPrompt.Waiting && !local.Naming.IsOpen) yield break;
            float waited = 0f;
            while (!local.Naming.IsOpen && waited < 8f)
            {
                waited += 0.25f;
                yield return new WaitForSecondsRealtime(0.25f);
            }
            if (!local.Naming.IsOpen)
            {
                Problem("intro", "the name form did not come up after the first steps");
                yield break;
            }
            yield return Photograph("intro", "name on Earth", body, body.position.y - 1f, 0.6f);
            // Enter accepts the name. If the form is still open, 2 answers the following question,
            // and Keep forces the form closed when neither worked.
            yield return Press(Key.Enter);
            yield return new WaitForSecondsRealtime(0.5f);
            if (local.Naming.IsOpen)
            {
                yield return Photograph("intro", "man or woman on Earth", body, body.position.y - 1f, 0.6f);
                yield return Press(Key.Digit2);
                yield return new WaitForSecondsRealtime(0.5f);
            }
            if (local.Naming.IsOpen)
            {
                Problem("intro", "Enter and then 2 did not finish the name form (still at " + local.Naming.Current + ")");
                local.Naming.Keep();
            }
        }

        // ------------------------------------------------------- menus and the map

        IEnumerator Wayfinding(PlayerRig rig)
        {
            LocalPlayer local = rig.Local;
            Transform body = rig.Motor.transform;
            // The minimap setting is saved here and put back at the end, because the options check
            // below toggles it.
            bool minimapWas = MinimapSetting.IsOn(local.Index);
            yield return Photograph("map", "compass", body, body.position.y - 1f, 0.6f);
            yield return Press(Key.Tab);
            if (!local.Menu.IsOpen) Problem("map", "Tab did not open the menu");
            yield return Photograph("map", "menu (keyboard)", body, body.position.y - 1f, 0.6f);
            // Two S presses move down two rows in the menu before E opens the collections, as the
            // problem text expects.
            yield return Press(Key.S);
            yield return Press(Key.S);
            yield return Press(Key.E);
            if (!local.Menu.ShowingCollections)
                Problem("map", "E on the menu's Mis colecciones row did not show the collections");
            yield return Photograph("map", "my collections", body, body.position.y - 1f, 0.6f);
            // Four more S presses and a D press turn the collections to their second clothes page
            // for the picture.
            for (int i = 0; i < 4; i++) yield return Press(Key.S);
            yield return Press(Key.D);
            yield return Photograph("map", "my collections clothes page 2", body, body.position.y - 1f, 0.6f);
            yield return Press(Key.Q);
            if (!local.Menu.IsOpen || local.Menu.ShowingCollections)
                Problem("map", "Q did not go back from the collections to the menu");
            yield return Press(Key.Digit7);
            if (local.Menu.Showing != GameMenu.MenuPage.Options)
                Problem("map", "7 on the menu did not open Opciones");
            yield return Photograph("map", "menu options", body, body.position.y - 1f, 0.6f);
            // The options row is toggled with 3; the check only asks that the setting changed from
            // the saved value.
            yield return Press(Key.Digit3);
            if (MinimapSetting.IsOn(local.Index) == minimapWas)
                Problem("map", "the options' Minimapa row did not switch the minimap");
            if (!MinimapSetting.IsOn(local.Index)) yield return Press(Key.E);
            yield return Press(Key.Q);
            if (!local.Menu.IsOpen || local.Menu.Showing != GameMenu.MenuPage.Main)
                Problem("map", "Q did not go back from Opciones to the menu");
            // The quit question is only tried when the menu offers quitting; E there is expected
            // to answer No and return to the main page.
            if (GameMenu.CanQuit)
            {
                yield return Press(Key.Digit9);
                if (local.Menu.Showing != GameMenu.MenuPage.Confirm)
                    Problem("map", "9 on the menu did not ask before quitting");
                yield return Photograph("map", "menu quit question", body, body.position.y - 1f, 0.6f);
                yield return Press(Key.E);
                if (!local.Menu.IsOpen || local.Menu.Showing != GameMenu.MenuPage.Main)
                    Problem("map", "No on the quit question did not go back to the menu");
            }
            yield return Press(Key.Tab);
            if (local.Menu.IsOpen) Problem("map", "Tab did not close the menu");
            yield return Press(Key.Escape);
            if (!local.Menu.IsOpen) Problem("map", "Esc did not open the menu");
            // With one player, an open menu is expected to pause the world, so a time scale still
            // at 1 is reported.
            if (Mathf.Approximately(Time.timeScale, 1f) && rig.Interactor.Context.Players.All.Count == 1)
                Problem("map", "the menu did not stop the world for a player alone");
            yield return Press(Key.Escape);
            if (local.Menu.IsOpen) Problem("map", "Esc did not close the menu");
            yield return new WaitForSecondsRealtime(0.3f);
            yield return Photograph("map", "minimap on", body, body.position.y - 1f, 0.6f);
            if (_bootstrap != null && rig.Interactor.Context.Maps?.Main == null)
                Problem("map", "the picture of the world for the maps was never taken");
            yield return Press(Key.M);
            if (!local.Map.IsOpen) Problem("map", "M did not open the big map");
            else if (local.Map.Sheet == null) Problem("map", "the big map opened with no picture in the city");
            yield return Photograph("map", "big map", body, body.position.y - 1f, 0.6f);
            // Holding D for 0.8 s scrolls the big map east, and the Equals key zooms in, before
            // the picture is taken.
            yield return HoldKey(Key.D, 0.8f);
            yield return Press(Key.Equals);
            yield return new WaitForSecondsRealtime(0.5f);
            yield return Photograph("map", "big map scrolled east and zoomed in (sharp pieces)", body, body.position.y - 1f, 0.6f);
            yield return Press(Key.Space);
            if (!local.Map.Waypoint.HasValue) Problem("map", "Space on the big map did not mark the point");
            yield return Photograph("map", "big map with a mark", body, body.position.y - 1f, 0.6f);
            yield return Press(Key.M);
            if (local.Map.IsOpen) Problem("map", "M did not close the big map");
            yield return new WaitForSecondsRealtime(0.4f);
            yield return Photograph("map", "minimap pointing to the mark", body, body.position.y - 1f, 0.6f);
            // The waypoint is cleared so the mark does not appear in later pictures.
            local.Map.ClearWaypoint();
            // The same menu path on the gamepad: Start, down one row, then A is expected to open
            // the big map, and B must close both map and menu.
            yield return Button(_padOne.startButton);
            if (!local.Menu.IsOpen) Problem("map", "Start did not open the menu on the gamepad");
            yield return Button(_padOne.dpad.down);
            yield return Button(_padOne.buttonSouth);
            if (!local.Map.IsOpen) Problem("map", "A on the menu's Mapa row did not open the big map");
            yield return Photograph("map", "big map (gamepad)", body, body.position.y - 1f, 0.6f);
            yield return Button(_padOne.buttonEast);
            if (local.Map.IsOpen || local.Menu.IsOpen) Problem("map", "B did not close the big map on the gamepad");
            MinimapSetting.Set(local.Index, minimapWas);
        }

        // ---------------------------------------------------------------- motion

        // Watches the physics bodies and the walkers for a while.
        IEnumerator Watch()
        {
            // Snapshots the non-kinematic bodies and the walkers, found by type name, together
            // with the walkers' start positions; the bodies are judged only after 8 s.
            List<Rigidbody> bodies = FindObjectsByType<Rigidbody>(FindObjectsSortMode.None)
                .Where(b => b != null && !b.isKinematic).ToList();
            List<MonoBehaviour> walkers = FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None)
                .Where(b => b != null && b.isActiveAndEnabled
                    && (b.GetType().Name == "Wanderer" || b.GetType().Name == "AreaWanderer"))
                .ToList();
            Dictionary<MonoBehaviour, Vector3> walkStart = walkers.ToDictionary(w => w, w => w.transform.position);
            yield return new WaitForSecondsRealtime(8f);
            var fallen = new List<string>();
            var wild = new List<string>();
            // Each body lands in at most one list. A NaN position counts as wild, y below -30
            // counts as fallen, and a speed above 60 m/s counts as wild.
            foreach (Rigidbody body in bodies)
            {
                if (body == null) continue;
                Vector3 p = body.position;
                if (float.IsNaN(p.x) || float.IsNaN(p.y) || float.IsNaN(p.z))
                    wild.Add(Where(body.transform) + " (NaN)");
                else if (p.y < -30f)
                    fallen.Add(Where(body.transform) + " y=" + p.y.ToString("0"));
                else if (body.linearVelocity.magnitude > 60f)
                    wild.Add(Where(body.transform) + " at " + body.linearVelocity.magnitude.ToString("0") + " m/s");
            }
            // A walker that moved less than 0.2 m in 8 s counts as stuck.
            List<string> stuck = walkers
                .Where(w => w != null && Vector3.Distance(walkStart[w], w.transform.position) < 0.2f)
                .Select(w => Where(w.transform))
                .ToList();
            Problem("motion", "info: " + bodies.Count + " physics bodies and " + walkers.Count + " walkers watched for 8 s");
            if (fallen.Count > 0)
                Problem("motion", fallen.Count + " bodies fell out of the world: " + string.Join(", ", fallen.Take(15)));
            if (wild.Count > 0)
                Problem("motion", wild.Count + " bodies going wild: " + string.Join(", ", wild.Take(15)));
            // Reported only when more than a third are stuck, with integer division. Example: with
            // 10 walkers the limit is 3, so 4 stuck are reported and 3 are not.
            if (stuck.Count > walkers.Count / 3 && stuck.Count > 0)
                Problem("motion", stuck.Count + " walkers did not move in 8 s: " + string.Join(", ", stuck.Take(15)));
        }

        /// <summary>
        /// The parent's name and the object's name, enough to find the object in the hierarchy.
        /// </summary>
        static string Where(Transform t) => (t.parent != null ? t.parent.name + "/" : "") + t.name;

        // Grabs and throws a few of the loose things around the world.
        IEnumerator Hands(PlayerRig rig)
        {
            // Only free, non-kinematic things that are not part of a player and pass
            // IsHeavyFor(30). They are sorted by id, so the same things are tried on every run.
            List<Grabbable> loose = FindObjectsByType<Grabbable>(FindObjectsSortMode.None)
                .Where(g => g != null && g.Body != null && !g.Body.isKinematic
                    && g.GetComponentInParent<LocalPlayer>() == null && !g.IsHeavyFor(30f))
                .OrderBy(g => g.InteractableId ?? g.name, StringComparer.Ordinal)
                .ToList();
            var picked = new List<Grabbable>();
            foreach (Grabbable g in loose)
            {
                // Greedy pick in id order: a thing is taken only if it is at least 20 m from every
                // thing already taken, and at most 8 are taken.
                if (picked.Count < 8 && !picked.Any(p => Vector3.Distance(p.transform.position, g.transform.position) < 20f))
                    picked.Add(g);
            }
            Problem("physics", "info: " + loose.Count + " loose things can be grabbed; trying " + picked.Count);
            foreach (Grabbable thing in picked)
            {
                if (thing == null) continue;
                string name = "grab " + (thing.InteractableId ?? thing.name);
                Vector3 point = thing.transform.position;
                // The player is put 0.9 m from the thing on the side facing the player's current
                // spot, 0.1 m above the thing's height, looking at it.
                Vector3 away = Flat(rig.Root.transform.position - point);
                Vector3 at = point + away * 0.9f;
                at.y = point.y + 0.1f;
                rig.Motor.Teleport(at, Quaternion.LookRotation(Flat(point - at), Vector3.up));
                yield return new WaitForSecondsRealtime(0.6f);
                Triggers(_padOne, 1f);
                yield return new WaitForSecondsRealtime(1.2f);
                // Both triggers held for 1.2 s next to the thing should grab it; if not, the
                // triggers are released so the next thing starts clean.
                bool held = thing.IsHeld;
                yield return Photograph("physics", name + (held ? " · held" : " · not held"), rig.Root.transform, point.y - 2f, 0.4f);
                if (!held)
                {
                    Problem("physics", name + ": holding both triggers right next to it did not grab it");
                    Triggers(_padOne, 0f);
                    yield return new WaitForSecondsRealtime(0.3f);
                    continue;
                }
                Vector3 before = thing.transform.position;
                // South is pressed while the triggers are still held, and they are let go 0.15 s
                // later. The thing must then move at least 0.5 m and no longer be held.
                yield return Button(_padOne.buttonSouth);
                yield return new WaitForSecondsRealtime(0.15f);
                Triggers(_padOne, 0f);
                yield return new WaitForSecondsRealtime(1.2f);
                float thrown = Vector3.Distance(before, thing.transform.position);
                if (thing.IsHeld)
                    Problem("physics", name + ": still held after letting go of the triggers");
                else if (thrown < 0.5f)
                    Problem("physics", name + ": jumping and letting go threw it only " + thrown.ToString("0.0") + " m");
                yield return Photograph("physics", name + " · thrown " + thrown.ToString("0.0") + " m", rig.Root.transform, point.y - 2f, 0.4f);
            }
        }

        // ---------------------------------------------------------- the hall tasks

        IEnumerator HallTasks(PlayerRig rig)
        {
            MissionTracker tracker = rig.Interactor.Context.Story.Progress.Missions;
            // Copies of every mission state, because each hall task loads its own states. The
            // tracker gets a fresh copy of these back at the end.
            List<MissionState> saved = tracker.States.Select(Copy).ToList();
            // Inactive halls are included, and the order is by name plus parent name, so runs
            // visit halls in the same order.
            List<WorldTaskHall> halls = FindObjectsByType<WorldTaskHall>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .OrderBy(h => h.name + h.transform.parent?.name, StringComparer.Ordinal)
                .ToList();
            Problem("tasks", "info: " + halls.Count + " halls with hands-on tasks");
            bool pad = false;
            foreach (WorldTaskHall hall in halls)
            {
                // Only a hall's first mission is tried, and a hall without missions is skipped.
                BuildingMission mission = HallMissions(hall).FirstOrDefault();
                if (mission == null) continue;
                yield return Safe(HallTask(rig, tracker, saved, hall, mission, pad), "tasks");
                // Halls alternate between the keyboard and the gamepad, starting with the
                // keyboard.
                pad = !pad;
            }
            tracker.Load(saved.Select(Copy));
        }

        /// <summary>
        /// Gives an empty list when the field was not found or does not hold a List of
        /// BuildingMission.
        /// </summary>
        static IEnumerable<BuildingMission> HallMissions(WorldTaskHall hall) =>
            HallMissionsField?.GetValue(hall) as List<BuildingMission> ?? new List<BuildingMission>();

        /// <summary>
        /// New dictionaries are made, so changing a loaded copy never changes the saved states; a
        /// null dictionary becomes an empty one.
        /// </summary>
        static MissionState Copy(MissionState state) => new MissionState
        {
            MissionId = state.MissionId,
            Status = state.Status,
            ObjectiveProgress = new Dictionary<string, int>(state.ObjectiveProgress ?? new Dictionary<string, int>()),
            StoredItems = new Dictionary<string, int>(state.StoredItems ?? new Dictionary<string, int>()),
        };

        // Puts the mission on its task step, walks up to the task, checks how it
        // is set out and does it the way its sign asks.
        IEnumerator HallTask(PlayerRig rig, MissionTracker tracker, List<MissionState> saved,
            WorldTaskHall hall, BuildingMission mission, bool pad)
        {
            string name = "task " + mission.Building + " · " + mission.Task.Kind;
            if (!tracker.TryGetDefinition(mission.Id, out MissionDefinition definition))
            {
                Problem("tasks", name + ": mission " + mission.Id + " is not among the missions");
                yield break;
            }
            // Every objective listed before the one with id "task" is set to its required count,
            // and the loop stops there, so order in the definition matters. Example: objectives
            // reach, talk, task, report leave reach and talk complete and task and report
            // untouched.
            var state = new MissionState { MissionId = mission.Id, Status = MissionStatus.Active };
            foreach (ObjectiveDefinition objective in definition.Objectives)
            {
                if (objective.Id == "task") break;
                state.ObjectiveProgress[objective.Id] = objective.RequiredCount;
            }
            List<MissionState> states = saved.Where(s => s.MissionId != mission.Id).Select(Copy).ToList();
            foreach (MissionState other in states)
            {
                // Other active missions are paused in this loaded set only, so the hall sees
                // one mission under way.
                if (other.Status == MissionStatus.Active) other.Status = MissionStatus.Paused;
            }
            states.Add(state);
            // The tracker now holds the saved states with this mission active at its task step and
            // every other active mission paused.
            tracker.Load(states);
            if (!tracker.IsObjectiveActive(mission.Id, "task"))
            {
                Problem("tasks", name + ": with every step before it done, the task step of " + mission.Id + " is still not the one under way");
                yield break;
            }

            Transform slot = hall.transform;
            // The look-from spot is TaskLookFrom metres behind the hall's origin along its local
            // -z, 0.1 m up, facing the hall's forward.
            Vector3 at = slot.TransformPoint(new Vector3(0f, 0.1f, -TaskLookFrom));
            rig.Motor.Teleport(at, Quaternion.LookRotation(Flat(slot.forward), Vector3.up));
            WorldTaskDevice device = null;
            float wait = 0f;
            // The hall's device field is polled every 0.25 s for up to 3 s, since the hall sets
            // the task out on its own after the step becomes active.
            while (wait < 3f && device == null)
            {
                yield return new WaitForSecondsRealtime(0.25f);
                device = HallDeviceField?.GetValue(hall) as WorldTaskDevice;
                wait += 0.25f;
            }
            if (device == null)
            {
                Problem("tasks", name + ": the hall did not set out the task within 3 s of it being the step under way");
                yield return Photograph("tasks", name + " · nothing set out", rig.Root.transform, slot.position.y - 1f, 0.6f);
                yield break;
            }
            // A ray from 1 m above the spot down 3 m must hit something, or there is no floor
            // where the player stands.
            if (!Physics.Raycast(at + Vector3.up, Vector3.down, 3f, ~0, QueryTriggerInteraction.Ignore))
                Problem("tasks", name + ": no floor where a player stands to look at it, " + TaskLookFrom.ToString("0.0") + " m in front");
            yield return Photograph("tasks", name + " · from the way in", rig.Root.transform, slot.position.y - 1f, 1.2f);
            Overlaps(name, device, hall, rig);
            // The eye is taken 1.5 m above the look-from spot for the line-of-sight check.
            Hidden(name, device, rig, at + Vector3.up * 1.5f);

            // A child named Sign or Board is looked for. The player stands StandOff metres in
            // front of it at the hall floor, with the camera aimed 1.7 m above it.
            Transform sign = device.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == "Sign" || t.name == "Board");
            if (sign != null)
            {
                Vector3 before = sign.position - Flat(slot.forward) * StandOff;
                before.y = slot.position.y + 0.1f;
                rig.Motor.Teleport(before, Quaternion.LookRotation(Flat(slot.forward), Vector3.up));
                yield return new WaitForSecondsRealtime(0.3f);
                Aim(rig, sign.position + Vector3.up * 1.7f);
                yield return Photograph("tasks", name + " · its sign", rig.Root.transform, slot.position.y - 1f, 0.8f);
            }

            GameObject reset = HallResetField?.GetValue(hall) as GameObject;
            if (reset == null || !reset.activeInHierarchy)
            {
                Problem("tasks", name + ": no reset button beside it");
            }
            else
            {
                // The player stands 1.6 m in front of the reset button. The camera is aimed at it
                // only when the prompt is not already on it.
                IInteractable button = reset.GetComponent<WorldTaskReset>();
                Vector3 point = button.InteractionPoint;
                Vector3 by = reset.transform.position - Flat(slot.forward) * 1.6f + Vector3.up * 0.1f;
                rig.Motor.Teleport(by, Quaternion.LookRotation(Flat(point - by), Vector3.up));
                yield return new WaitForSecondsRealtime(0.5f);
                if (rig.Interactor.Current != button)
                {
                    Aim(rig, point);
                    yield return new WaitForSecondsRealtime(0.4f);
                }
                if (rig.Interactor.Current != button)
                {
                    IInteractable prompt = rig.Interactor.Current;
                    string got = prompt is MonoBehaviour m ? m.GetType().Name + " " + prompt.InteractableId : "nothing";
                    Problem("tasks", name + ": standing in front of the red button, the prompt points at " + got);
                }
                else
                {
                    yield return Use(pad);
                    yield return new WaitForSecondsRealtime(0.6f);
                    WorldTaskDevice fresh = HallDeviceField?.GetValue(hall) as WorldTaskDevice;
                    // A working reset replaces the device with a new one within 0.6 s. The rest of
                    // the task then uses the new device.
                    if (fresh == null || fresh == device)
                        Problem("tasks", name + ": Use on the red button (" + Name(pad) + ") did not set the task out again");
                    else
                        device = fresh;
                }
                yield return Photograph("tasks", name + " · red button", rig.Root.transform, slot.position.y - 1f, 0.6f);
            }

            // The four known task kinds are done through the world the way a player would. Any
            // other kind is completed by calling its private Complete method, if that was found.
            if (device is PianoTask piano)
                yield return PlayPiano(rig, piano, mission.Task, name);
            else if (device is BalanceTask balance)
                yield return LevelBalance(rig, balance, mission.Task, name);
            else if (device is PizzaTask pizza)
                yield return ServePizza(rig, pizza, mission.Task, name);
            else if (device is CompassTask compass)
                yield return WalkRoute(rig, compass, mission.Task, name);
            else
                DeviceComplete?.Invoke(device, null);

            wait = 0f;
            // The device gets up to 4 s, polled every 0.25 s, to count as done.
            while (wait < 4f && !device.Done)
            {
                yield return new WaitForSecondsRealtime(0.25f);
                wait += 0.25f;
            }
            if (!device.Done)
                Problem("tasks", name + ": done as the sign asks, but the task did not count as done");
            else if (tracker.IsObjectiveActive(mission.Id, "task"))
                Problem("tasks", name + ": the task was done but the mission is still on its task step");
            rig.Motor.Teleport(at, Quaternion.LookRotation(Flat(slot.forward), Vector3.up));
            yield return Photograph("tasks", name + (device.Done ? " · done" : " · not done"), rig.Root.transform, slot.position.y - 1f, 1f);
            // After 3.5 s the hall's device field should hold something other than the finished
            // device.
            yield return new WaitForSecondsRealtime(3.5f);
            if (device != null && HallDeviceField?.GetValue(hall) as WorldTaskDevice == device)
                Problem("tasks", name + ": still standing 3.5 s after it was done");
        }

        // Hall things that stand inside the task's colliders.
        void Overlaps(string name, WorldTaskDevice device, WorldTaskHall hall, PlayerRig rig)
        {
            // Colliders that end below 0.15 m above the hall's origin are floor, and are ignored.
            float floor = hall.transform.position.y + 0.15f;
            var found = new HashSet<string>();
            foreach (Collider part in device.GetComponentsInChildren<Collider>())
            {
                if (part.isTrigger) continue;
                Bounds bounds = part.bounds;
                // The box is the part's world-aligned bounds shrunk to 95%, so surfaces that only
                // touch do not count. The hall's own children, the player and free-moving bodies
                // are skipped.
                foreach (Collider other in Physics.OverlapBox(bounds.center, bounds.extents * 0.95f, Quaternion.identity, ~0, QueryTriggerInteraction.Ignore))
                {
                    if (other.transform.IsChildOf(hall.transform) || other.transform.IsChildOf(rig.Root.transform)) continue;
                    if (other.bounds.max.y < floor) continue;
                    if (other.attachedRigidbody != null && !other.attachedRigidbody.isKinematic) continue;
                    found.Add(Where(other.transform) + " into " + part.name);
                }
            }
            if (found.Count > 0)
                Problem("tasks", name + ": hall things overlap it: " + string.Join(", ", found.Take(10)));
        }

        // Whether anything stands between the way in and the task.
        void Hidden(string name, WorldTaskDevice device, PlayerRig rig, Vector3 eye)
        {
            // The ray aims 1 m above the device's origin and stops 0.8 m short of it. Only the
            // first blocker found is reported.
            Vector3 to = device.transform.position + Vector3.up * 1f - eye;
            foreach (RaycastHit hit in Physics.RaycastAll(eye, to.normalized, to.magnitude - 0.8f, ~0, QueryTriggerInteraction.Ignore))
            {
                if (hit.collider.transform.IsChildOf(device.transform) || hit.collider.transform.IsChildOf(rig.Root.transform)) continue;
                Problem("tasks", name + ": from the way in, " + Where(hit.collider.transform) + " stands between the player and the task");
                return;
            }
        }

        IEnumerator PlayPiano(PlayerRig rig, PianoTask piano, TaskStep task, string name)
        {
            // A null result means the tune could not be read; otherwise each entry is a key index.
            int[] keys = PianoRules.Parse(task.Notes);
            if (keys == null)
            {
                Problem("tasks", name + ": its tune '" + task.Notes + "' cannot be read");
                yield break;
            }
            Quaternion facing = Quaternion.LookRotation(Flat(piano.transform.forward), Vector3.up);
            foreach (int key in keys)
            {
                // The key's x is (key - 3.5) * 0.55 m, so keys 0 to 7 run from -1.925 m to 1.925 m
                // about the centre. The player lands 0.2 m behind the origin above the key, then
                // steps 1.9 m back, so each note is a fresh arrival.
                rig.Motor.Teleport(piano.transform.TransformPoint(new Vector3((key - 3.5f) * 0.55f, 0.25f, -0.2f)), facing);
                yield return new WaitForSecondsRealtime(0.45f);
                rig.Motor.Teleport(piano.transform.TransformPoint(new Vector3((key - 3.5f) * 0.55f, 0.1f, -1.9f)), facing);
                yield return new WaitForSecondsRealtime(0.35f);
            }
        }

        IEnumerator LevelBalance(PlayerRig rig, BalanceTask balance, TaskStep task, string name)
        {
            // Weights are ordered by local x, so weights[i] lines up with task.Weights[i]; the
            // counts must match.
            List<Grabbable> weights = balance.GetComponentsInChildren<Grabbable>()
                .Where(g => g.Body != null)
                .OrderBy(g => g.transform.localPosition.x)
                .ToList();
            if (weights.Count != task.Weights.Count)
            {
                Problem("tasks", name + ": " + weights.Count + " weights on the table, the task has " + task.Weights.Count);
                yield break;
            }
            // First checks that the triggers pick up a weight. The weights are then placed
            // directly by setting their bodies.
            Grabbable first = weights[0];
            Vector3 at = first.transform.position - Flat(balance.transform.forward) * 0.9f;
            rig.Motor.Teleport(at, Quaternion.LookRotation(Flat(first.transform.position - at), Vector3.up));
            yield return new WaitForSecondsRealtime(0.6f);
            Triggers(_padOne, 1f);
            yield return new WaitForSecondsRealtime(1.2f);
            if (!first.IsHeld)
                Problem("tasks", name + ": both triggers right next to a weight did not pick it up");
            Triggers(_padOne, 0f);
            yield return new WaitForSecondsRealtime(0.8f);

            // Each weight stays off (0), goes on the left pan (1) or the right (2).
            int count = task.Weights.Count;
            int combos = 1;
            for (int i = 0; i < count; i++) combos *= 3;
            int found = -1;
            // Each combo is a base-3 number with one digit per weight. Example: with weights 2, 3
            // and 5, combo 7 has digits 1, 2, 0, which puts 2 on the left, 3 on the right and
            // leaves 5 off. The first combo that BalanceRules.Level accepts is used.
            for (int combo = 0; combo < combos && found < 0; combo++)
            {
                int left = 0;
                int right = 0;
                int code = combo;
                for (int i = 0; i < count; i++, code /= 3)
                {
                    if (code % 3 == 1) left += task.Weights[i];
                    else if (code % 3 == 2) right += task.Weights[i];
                }
                if (BalanceRules.Level(task.Target, left, right)) found = combo;
            }
            if (found < 0)
            {
                Problem("tasks", name + ": no way to level " + task.Target + " kg with " + string.Join(", ", task.Weights));
                yield break;
            }
            // Counts per side, where index 0 is unused. Weights alternate between x -0.22 and
            // +0.22 on a pan, and each pair sits 0.5 m higher than the last.
            int[] onPan = new int[3];
            for (int i = 0, code = found; i < count; i++, code /= 3)
            {
                int side = code % 3;
                if (side == 0) continue;
                Rigidbody body = weights[i].Body;
                Transform pan = balance.transform.Find(side == 1 ? "PanLeft" : "PanRight");
                // A pan missing by name leaves that weight where it is.
                if (pan == null) continue;
                Vector3 spot = pan.TransformPoint(new Vector3(onPan[side] % 2 == 0 ? -0.22f : 0.22f,
                    0.45f + 0.5f * (onPan[side] / 2), side == 1 ? -0.25f : 0f));
                onPan[side]++;
                body.position = spot;
                body.rotation = balance.transform.rotation;
                body.linearVelocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
                yield return new WaitForSecondsRealtime(0.8f);
            }
            yield return Photograph("tasks", name + " · weights on " + task.Target + " kg", rig.Root.transform, balance.transform.position.y - 1f, 0.6f);
        }

        IEnumerator ServePizza(PlayerRig rig, PizzaTask pizza, TaskStep task, string name)
        {
            List<Grabbable> slices = pizza.GetComponentsInChildren<Grabbable>().Where(g => g.Body != null).ToList();
            // The slice count must match the task, and at least one slice must be needed, before
            // anything is moved.
            if (slices.Count != task.Slices || pizza.Needed < 1)
            {
                Problem("tasks", name + ": " + slices.Count + " slices on the board for " + task.Slices + ", " + pizza.Needed + " to serve for " + task.Share);
                yield break;
            }
            Grabbable first = slices[0];
            Vector3 at = first.transform.position - Flat(pizza.transform.forward) * 0.9f;
            rig.Motor.Teleport(at, Quaternion.LookRotation(Flat(first.transform.position - at), Vector3.up));
            yield return new WaitForSecondsRealtime(0.6f);
            Triggers(_padOne, 1f);
            yield return new WaitForSecondsRealtime(1.2f);
            if (!first.IsHeld)
                Problem("tasks", name + ": both triggers right next to a pizza slice did not pick it up");
            Triggers(_padOne, 0f);
            yield return new WaitForSecondsRealtime(0.8f);
            // The first Needed slices go to the plate spots given by the task itself, turned into
            // world space, with their motion cleared.
            for (int i = 0; i < pizza.Needed; i++)
            {
                Rigidbody body = slices[i].Body;
                (Vector3 spot, Quaternion turn) = pizza.PlateSpot(i);
                body.position = pizza.transform.TransformPoint(spot);
                body.rotation = pizza.transform.rotation * turn;
                body.linearVelocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
                yield return new WaitForSecondsRealtime(0.5f);
            }
            yield return Photograph("tasks", name + " · " + pizza.Needed + " of " + task.Slices + " slices for " + task.Share,
                rig.Root.transform, pizza.transform.position.y - 1f, 0.6f);
        }

        IEnumerator WalkRoute(PlayerRig rig, CompassTask compass, TaskStep task, string name)
        {
            // A route without an end is reported before the player is moved at all.
            if (!CompassRules.End(task.Route).HasValue)
            {
                Problem("tasks", name + ": the route " + task.Route + " has no end on the floor");
                yield break;
            }
            Quaternion facing = Quaternion.LookRotation(Flat(compass.transform.forward), Vector3.up);
            // The player stands 0.7 m behind the compass origin, then is put on the route's end
            // spot, and is left there 2 s for the task to notice.
            rig.Motor.Teleport(compass.transform.TransformPoint(new Vector3(0f, 0.3f, -0.7f)), facing);
            yield return new WaitForSecondsRealtime(1f);
            rig.Motor.Teleport(compass.transform.TransformPoint(compass.EndSpot + Vector3.up * 0.3f), facing);
            yield return new WaitForSecondsRealtime(2f);
            yield return Photograph("tasks", name + " · at the end of " + task.Route, rig.Root.transform, compass.transform.position.y - 1f, 0.6f);
        }

        /// <summary>
        /// Used right after Use was pressed on a seat. Holding forward 2 s measures how far the
        /// seat moved, and the fall check is effectively off with a ground of -1000.
        /// </summary>
        IEnumerator Ride(PlayerRig rig, Seat seat, string name, bool pad)
        {
            if (!rig.Motor.IsSeated)
            {
                Problem("world", name + ": Use on the " + Name(pad) + " did not sit down");
                yield break;
            }
            Vector3 from = seat.transform.position;
            if (pad) yield return HoldStick(_padOne.leftStick, Vector2.up, 2f);
            else yield return HoldKey(Key.W, 2f);
            float drove = Vector3.Distance(from, seat.transform.position);
            yield return Photograph("world", name + " · seated, drove " + drove.ToString("0.0") + " m", rig.Root.transform, -1000f, 0.5f);
            // Up to three Use presses to get off. Train and ferry seats that stay seated are not
            // reported, but the player is stood up either way.
            for (int i = 0; i < 3 && rig.Motor.IsSeated; i++)
            {
                yield return Use(pad);
                yield return new WaitForSecondsRealtime(0.6f);
            }
            if (rig.Motor.IsSeated)
            {
                if (!name.Contains("seat.train") && !name.Contains("seat.ferry"))
                    Problem("world", name + ": Use on the " + Name(pad) + " did not get off");
                rig.Motor.Stand(false);
            }
        }

        // ---------------------------------------------------------- every stop

        IEnumerator Everything(PlayerRig rig)
        {
            List<MonoBehaviour> targets = Targets();
            // maxStops above zero caps the count, and the cap is never more than the number of
            // targets.
            int limit = _settings.maxStops > 0 ? Mathf.Min(_settings.maxStops, targets.Count) : targets.Count;
            for (int i = 0; i < limit; i++)
            {
                MonoBehaviour target = targets[i];
                if (target == null) continue;
                // Odd stops use the gamepad and even stops the keyboard. Whatever a stop left open
                // is closed directly afterwards.
                yield return Safe(Visit(rig, target, i % 2 == 1), "world");
                CloseMenus(rig, "world", Describe(target));
            }
        }

        // Everything the player can use, one stop per thing.
        static List<MonoBehaviour> Targets()
        {
            // Inactive objects are included, and a thing under a switched-off parent qualifies
            // when InFarWorld says so. The order is by kind, then id.
            var candidates = FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Where(b => b is IInteractable && b.enabled && b.gameObject.activeSelf
                    && (b.gameObject.activeInHierarchy || InFarWorld(b))
                    && Wanted(b))
                .OrderBy(Rank)
                .ThenBy(b => ((IInteractable)b).InteractableId ?? b.name, StringComparer.Ordinal)
                .ToList();
            // Two of the same kind at almost the same place are the same thing twice.
            var distinct = new List<MonoBehaviour>();
            // Pairwise against the kept list, so the first of two same-type things within
            // SamePlace wins.
            foreach (MonoBehaviour candidate in candidates)
            {
                Vector3 point = ((IInteractable)candidate).InteractionPoint;
                if (distinct.Any(k => k.GetType() == candidate.GetType()
                    && Vector3.Distance(((IInteractable)k).InteractionPoint, point) < SamePlace)) continue;
                distinct.Add(candidate);
            }
            return distinct;
        }

        /// <summary>
        /// Two kinds are left out by type name.
        /// </summary>
        static bool Wanted(MonoBehaviour b)
        {
            string type = b.GetType().Name;
            return type != "IslandAnimal" && type != "PetCompanion";
        }

        /// <summary>
        /// Doors come first, then people, activity spots, time machines and everything else.
        /// </summary>
        static int Rank(MonoBehaviour b) => b switch
        {
            Doorway _ => 0,
            NpcCharacter _ => 1,
            ActivitySpot _ => 2,
            TimeMachine _ => 3,
            _ => 4,
        };

        static string Describe(MonoBehaviour b) =>
            b.GetType().Name + " " + ((IInteractable)b).InteractionPoint.ToString("0");

        // pad: which device is used this time; the stops alternate between the
        // keyboard and the gamepad.
        IEnumerator Visit(PlayerRig rig, MonoBehaviour target, bool pad)
        {
            // The id falls back to the object's name for the stop name.
            var thing = (IInteractable)target;
            string id = thing.InteractableId ?? target.name;
            string name = target.GetType().Name + " " + id;

            // A thing hidden on purpose is skipped silently, with no stop and no problem.
            if (HiddenOnPurpose(target))
            {
                yield break;
            }
            if (!target.gameObject.activeInHierarchy)
            {
                // A world switched off at a distance: the player is moved into it
                // so that it switches on.
                rig.Motor.Teleport(target.transform.position + Vector3.up, Quaternion.identity);
                yield return null;
                yield return new WaitForSecondsRealtime(0.4f);
                if (target == null || HiddenOnPurpose(target)) yield break;
                if (!target.gameObject.activeInHierarchy)
                {
                    Problem("world", name + ": its world stayed switched off after the player was moved into it");
                    yield break;
                }
            }

            Vector3 point = thing.InteractionPoint;
            // Needs a floor on some side of the thing; otherwise the stop is reported and skipped.
            if (!Stand(rig, target.transform, point, out Vector3 at, out Quaternion facing))
            {
                Problem("world", name + ": no floor anywhere around it to stand on (at " + point.ToString("0") + ")");
                yield break;
            }
            rig.Motor.Teleport(at, facing);
            yield return Photograph("world", name, rig.Root.transform, point.y - 1f, 1f);

            IInteractable prompt = rig.Interactor.Current;
            // The prompt must point at this very thing. If it does not, the camera is aimed at it
            // once and the check repeats.
            if (prompt != thing)
            {
                Aim(rig, point);
                yield return new WaitForSecondsRealtime(0.4f);
                prompt = rig.Interactor.Current;
            }
            if (prompt != thing)
            {
                string got = prompt is MonoBehaviour m ? m.GetType().Name + " " + prompt.InteractableId : "nothing";
                Problem("world", name + ": standing in front of it, the prompt points at " + got);
                yield break;
            }

            var local = rig.Local;
            // Compared after Use to tell a door or a ride that carried the player more than 5 m
            // from a thing used in place.
            Vector3 wasAt = rig.Root.transform.position;
            yield return Use(pad);
            yield return new WaitForSecondsRealtime(0.8f);

            // After Use, the outcome decides what happens next: a talk, a ride, a game, a window
            // to close, or a picture of the result.
            if (target is NpcCharacter)
            {
                yield return Talk(rig, name, pad);
                yield break;
            }
            if (target is Seat)
            {
                yield return Ride(rig, (Seat)target, name, pad);
                yield break;
            }
            if (local.Activity.IsOpen)
            {
                yield return PlayGame(rig, name, pad);
                yield break;
            }
            if (local.TimeDial.IsOpen || local.WardrobeMenu.IsOpen || local.Account.IsOpen || local.Feedback.IsOpen)
            {
                yield return Photograph("world", name + " · opened", rig.Root.transform, point.y - 1f, 0.5f);
                yield return Leave(rig, name, pad);
                yield break;
            }
            // A thing that moved the player somewhere else is photographed where
            // it took them.
            bool moved = Vector3.Distance(wasAt, rig.Root.transform.position) > 5f;
            yield return Photograph("world", name + (moved ? " · after going through" : " · after using"),
                rig.Root.transform, rig.Root.transform.position.y - 3f, moved || target is DockBell ? StopSeconds : 0.6f);
        }

        // --------------------------------------------------------- the pictures

        // Pictures for the web page, rendered straight from the main camera with
        // the camera put back where it was.
        IEnumerator Marketing(PlayerRig rig)
        {
            // Pictures go to a marketing folder inside the run output. The plaza centre is the
            // object named Plaza, or the origin when there is none.
            string folder = Path.Combine(_output, "marketing");
            Directory.CreateDirectory(folder);
            GameObject plaza = GameObject.Find("Plaza");
            Vector3 centre = plaza != null ? plaza.transform.position : Vector3.zero;
            Vector3 look = centre + Vector3.up * 1.8f;
            int shots = 0;
            // The plaza from every side.
            for (int i = 0; i < 8; i++)
            {
                // Eight views 45 degrees apart, starting at 20 degrees, each 19 m out and 5.5 m
                // up, looking 1.8 m above the centre.
                float angle = i * 45f + 20f;
                Vector3 from = centre
                    + Quaternion.Euler(0, angle, 0) * new Vector3(0, 0, -19f)
                    + Vector3.up * 5.5f;
                if (WebShot(folder, "plaza_" + i.ToString("00"), from, look)) shots++;
                yield return null;
            }
            // The fountain from three sides.
            for (int i = 0; i < 3; i++)
            {
                // Three views 120 degrees apart, starting at 35 degrees, 9.5 m out and 2.4 m up,
                // with a 50-degree field of view.
                Vector3 from = centre + Quaternion.Euler(0, i * 120f + 35f, 0) * new Vector3(0, 0, -9.5f)
                    + Vector3.up * 2.4f;
                if (WebShot(folder, "fountain_" + i.ToString("00"), from,
                    centre + Vector3.up * 2f, 50f)) shots++;
                yield return null;
            }
            // The plaza from a height.
            if (WebShot(folder, "plaza_high_south",
                centre + new Vector3(0, 26f, -38f), centre, 50f)) shots++;
            if (WebShot(folder, "plaza_high_east",
                centre + new Vector3(36f, 30f, 10f), centre, 50f)) shots++;
            // The plaza from where the player starts.
            if (WebShot(folder, "plaza_spawn_view",
                rig.Root.transform.position + Vector3.up * 1.7f - Flat(rig.Root.transform.forward) * 4f,
                look)) shots++;
            yield return null;
            // One picture in front of each of the first shopfronts.
            var doors = FindObjectsByType<Doorway>(FindObjectsSortMode.None)
                .Where(d => d != null && d.isActiveAndEnabled && !InFarWorld(d) && d.transform.position.y < 3f
                    && new Vector2(d.transform.position.x, d.transform.position.z).magnitude < 400f)
                .OrderBy(d => ((IInteractable)d).InteractableId ?? d.name, StringComparer.Ordinal)
                .ToList();
            int fronts = 0;
            foreach (Doorway d in doors)
            {
                if (fronts >= 12) break;
                Vector3 point = ((IInteractable)d).InteractionPoint;
                // The door's open side, so the camera is not behind the wall.
                foreach (Vector3 side in new[] { Flat(d.transform.forward), -Flat(d.transform.forward) })
                {
                    Vector3 from = point + side * 13f + Vector3.up * 4.5f;
                    Vector3 to = point + Vector3.up * 3.5f;
                    // A side is skipped when a line from the camera spot to 1.5 m in front of the
                    // door hits something. A failed picture ends the side loop, so the other side
                    // is not tried for that door.
                    if (Physics.Linecast(from, point + side * 1.5f + Vector3.up, ~0, QueryTriggerInteraction.Ignore))
                        continue;
                    // This Safe is the string overload that makes file names, not the step runner.
                    if (!WebShot(folder, "building_" + Safe(((IInteractable)d).InteractableId ?? d.name), from, to, 55f)) break;
                    shots++;
                    fronts++;
                    break;
                }
                yield return null;
            }
            // The people nearest the plaza, where nothing stands between the
            // camera and them.
            var people = FindObjectsByType<NpcCharacter>(FindObjectsSortMode.None)
                .Where(n => n != null && n.isActiveAndEnabled && !InFarWorld(n))
                .OrderBy(n => Vector3.Distance(n.transform.position, centre)).Take(8).ToList();
            foreach (NpcCharacter person in people)
            {
                // The camera stands 3.4 m in front of a person, 0.8 m to the side and 0.3 m above
                // head height. A person is skipped when anything other than themselves or the
                // player lies on the line.
                Vector3 head = person.transform.position + Vector3.up * 1.3f;
                Vector3 outside = head + Flat(person.transform.forward) * 3.4f + Vector3.up * 0.3f
                    + Flat(person.transform.right) * 0.8f;
                if (Physics.RaycastAll(outside, head - outside, Vector3.Distance(outside, head),
                    ~0, QueryTriggerInteraction.Ignore)
                    .Any(h => !h.collider.transform.IsChildOf(person.transform)
                        && !h.collider.transform.IsChildOf(rig.Root.transform)))
                    continue;
                if (WebShot(folder, "people_" + Safe(((IInteractable)person).InteractableId ?? person.name), outside,
                    head - Vector3.up * 0.3f, 40f)) shots++;
                yield return null;
            }
            Problem("marketing", "info: " + shots + " clean " + WebWidth + "x" + WebHeight + " pictures in " + folder);
        }

        // One web picture: the main camera renders WebWidth x WebHeight into a
        // temporary texture and is put back exactly as it was. A picture that
        // is near-black, one flat colour or missing-shader pink is not kept.
        bool WebShot(string folder, string name, Vector3 from, Vector3 at, float fieldOfView = 0f)
        {
            // The main camera is used, with its position, rotation, field of view, viewport and
            // target saved so the finally block can put them all back.
            Camera cam = Camera.main;
            if (cam == null) { Problem("marketing", name + ": no main camera to render with"); return false; }
            Transform t = cam.transform;
            Vector3 startPos = t.position;
            Quaternion startRot = t.rotation;
            float startFov = cam.fieldOfView;
            Rect startRect = cam.rect;
            RenderTexture startTexture = cam.targetTexture;
            RenderTexture temporary = RenderTexture.GetTemporary(WebWidth, WebHeight, 24);
            RenderTexture wasActive = RenderTexture.active;
            bool ok = false;
            try
            {
                t.SetPositionAndRotation(from, Quaternion.LookRotation(at - from, Vector3.up));
                // A field of view of zero keeps the camera's own.
                if (fieldOfView > 0) cam.fieldOfView = fieldOfView;
                cam.rect = new Rect(0, 0, 1, 1);
                cam.targetTexture = temporary;
                // Render draws one frame into the temporary texture at once, without waiting for
                // the normal frame.
                cam.Render();
                RenderTexture.active = temporary;
                var shot = new Texture2D(WebWidth, WebHeight, TextureFormat.RGB24, false);
                shot.ReadPixels(new Rect(0, 0, WebWidth, WebHeight), 0, 0, false);
                shot.Apply(false);
                // A throwaway stop reuses Measure's checks. A dark, flat or pink picture is
                // reported under marketing and not saved.
                var stop = new Stop { name = name };
                Measure(shot, stop);
                ok = stop.problems.Count == 0;
                if (ok) File.WriteAllBytes(Path.Combine(folder, name + ".jpg"), shot.EncodeToJPG(92));
                else Problem("marketing", name + ": " + string.Join(", ", stop.problems));
                Destroy(shot);
            }
            finally
            {
                // Runs even when rendering or reading throws, so the game's camera is always left
                // as found.
                cam.targetTexture = startTexture;
                cam.rect = startRect;
                cam.fieldOfView = startFov;
                t.SetPositionAndRotation(startPos, startRot);
                RenderTexture.active = wasActive;
                RenderTexture.ReleaseTemporary(temporary);
            }
            return ok;
        }

        // Tilts the player's camera so it looks at a point.
        static void Aim(PlayerRig rig, Vector3 point)
        {
            if (CameraTarget == null || CameraPitch == null) return;
            // Only cameras whose private target is this rig's root are tilted, and only their
            // pitch changes, since the player already faces the point.
            foreach (ThirdPersonCamera c in FindObjectsByType<ThirdPersonCamera>(FindObjectsSortMode.None))
            {
                if (CameraTarget.GetValue(c) != (object)rig.Root.transform) continue;
                Vector3 eye = c.transform.position;
                Vector3 to = point - eye;
                // Positive pitch looks down. Example: a point 2 m below the eye and 2 m away gives
                // -atan2(-2, 2), which is 45 degrees.
                float pitch = -Mathf.Atan2(to.y, new Vector2(to.x, to.z).magnitude) * Mathf.Rad2Deg;
                CameraPitch.SetValue(c, pitch);
            }
        }

        // Far from the centre, under a parent that is switched off.
        static bool InFarWorld(MonoBehaviour b)
        {
            Vector3 p = b.transform.position;
            // Within 900 m of the origin horizontally is never far. Example: (1000, 0, 0) under a
            // switched-off parent is.
            if (new Vector2(p.x, p.z).magnitude < 900f) return false;
            for (Transform t = b.transform.parent; t != null; t = t.parent)
                if (!t.gameObject.activeSelf) return true;
            return false;
        }

        // A point to stand at and a way to face, tried from the four sides,
        // with a floor under it.
        static bool Stand(PlayerRig rig, Transform thing, Vector3 point, out Vector3 at, out Quaternion facing)
        {
            Vector3 facingDir = Flat(thing.forward);
            // The sides are tried in order: in front, behind, then 90 degrees either way. The
            // first one with a floor is used.
            foreach (Vector3 side in new[]
            {
                facingDir, -facingDir,
                Quaternion.Euler(0, 90, 0) * facingDir, Quaternion.Euler(0, -90, 0) * facingDir,
            })
            {
                Vector3 origin = point + side * StandOff + Vector3.up * 2f;
                // The ray starts StandOff out and 2 m up and reaches 8 m down, so a floor up to 6
                // m below the point is accepted.
                if (!Physics.Raycast(origin, Vector3.down, out RaycastHit hit, 8f, ~0, QueryTriggerInteraction.Ignore))
                    continue;
                // Landing on the player's own colliders does not count as floor.
                if (hit.collider.transform.IsChildOf(rig.Root.transform)) continue;
                at = hit.point + Vector3.up * 0.1f;
                facing = Quaternion.LookRotation(Flat(point - at), Vector3.up);
                return true;
            }
            at = Vector3.zero;
            facing = Quaternion.identity;
            return false;
        }

        // ------------------------------------------------- talking, games, menus

        IEnumerator Talk(PlayerRig rig, string name, bool pad)
        {
            DialogueController dialogue = rig.Local.Dialogue;
            if (!dialogue.IsOpen)
            {
                Problem("world", name + ": Use on the " + Name(pad) + " did not start a conversation");
                yield break;
            }
            // At most 12 lines. Each is photographed, and a choice is marked in the stop name.
            for (int line = 0; line < 12 && dialogue.IsOpen; line++)
            {
                yield return Photograph("world", name + " · line " + (line + 1) + (dialogue.HasChoices ? " (choices)" : ""),
                    rig.Root.transform, rig.Root.transform.position.y - 3f, 0.5f);
                string key = dialogue.CurrentLineKey;
                yield return Use(pad);
                yield return new WaitForSecondsRealtime(0.4f);
                // A line with no choices that did not change gets one more Use; if it still has
                // not changed, the talk is reported stuck and left.
                if (dialogue.IsOpen && dialogue.CurrentLineKey == key && !dialogue.HasChoices)
                {
                    yield return Use(pad);
                    yield return new WaitForSecondsRealtime(0.4f);
                    if (dialogue.IsOpen && dialogue.CurrentLineKey == key)
                    {
                        Problem("world", name + ": Use on the " + Name(pad) + " did not move the conversation on from " + key);
                        break;
                    }
                }
            }
            if (dialogue.IsOpen)
            {
                yield return Back(pad);
                yield return new WaitForSecondsRealtime(0.4f);
                if (dialogue.IsOpen)
                    Problem("world", name + ": the conversation was still open after 12 presses and Back on the " + Name(pad));
            }
        }

        IEnumerator PlayGame(PlayerRig rig, string name, bool pad)
        {
            ActivityController game = rig.Local.Activity;
            Transform body = rig.Root.transform;
            yield return Photograph("world", name + " · game intro", body, body.position.y - 3f, 0.6f);
            // The screen before Use is kept, so a start that left the same screen showing is
            // reported.
            ActivityController.Screen screen = game.Current;
            yield return Use(pad);
            yield return new WaitForSecondsRealtime(0.8f);
            if (game.IsOpen && game.Current == screen)
                Problem("world", name + ": Use on the " + Name(pad) + " did not start the game");
            yield return Photograph("world", name + " · playing", body, body.position.y - 3f, 0.5f);
            // Up to two answers: the keyboard picks 1, and the gamepad moves down and presses Y.
            // An answer waiting for OK gets one Use.
            for (int answer = 0; answer < 2 && game.IsOpen; answer++)
            {
                if (pad)
                {
                    yield return Button(_padOne.dpad.down);
                    yield return Button(_padOne.buttonNorth);
                }
                else
                {
                    yield return Press(Key.Digit1);
                }
                yield return new WaitForSecondsRealtime(0.9f);
                yield return Photograph("world", name + " · answer " + (answer + 1), body, body.position.y - 3f, 0.4f);
                if (game.WaitsForOk)
                {
                    yield return Use(pad);
                    yield return new WaitForSecondsRealtime(0.5f);
                    if (game.WaitsForOk)
                        Problem("world", name + ": Use on the " + Name(pad) + " did not move on from the answer");
                }
            }
            yield return Leave(rig, name, pad);
        }

        /// <summary>
        /// The keyboard tries Escape, then Q, and the gamepad tries B, then Start. Needing the
        /// second key is a problem, and needing neither-working is a bigger one with a picture.
        /// </summary>
        IEnumerator Leave(PlayerRig rig, string name, bool pad)
        {
            LocalPlayer local = rig.Local;
            if (!pad)
            {
                yield return Press(Key.Escape);
                yield return new WaitForSecondsRealtime(0.4f);
                if (!local.IsInMenu && !local.Activity.IsOpen) yield break;
                yield return Press(Key.Q);
                yield return new WaitForSecondsRealtime(0.4f);
                if (!local.IsInMenu && !local.Activity.IsOpen)
                {
                    Problem("world", name + ": Esc did not close it on the keyboard (Q did)");
                    yield break;
                }
            }
            else
            {
                yield return Button(_padOne.buttonEast);
                yield return new WaitForSecondsRealtime(0.4f);
                if (!local.IsInMenu && !local.Activity.IsOpen) yield break;
                yield return Button(_padOne.startButton);
                yield return new WaitForSecondsRealtime(0.4f);
                if (!local.IsInMenu && !local.Activity.IsOpen)
                {
                    Problem("world", name + ": B did not close it on the gamepad (Start did)");
                    yield break;
                }
            }
            yield return Photograph("world", name + " · would not close", rig.Root.transform, rig.Root.transform.position.y - 3f, 0.3f);
            Problem("world", name + ": could not leave it with the " + Name(pad));
        }

        /// <summary>
        /// Closes every window directly, without input, so one stuck stop cannot spill into the
        /// next. The name form is finished with Keep rather than closed.
        /// </summary>
        static void CloseMenus(PlayerRig rig, string area, string what)
        {
            LocalPlayer local = rig.Local;
            if (local.Activity.IsOpen) local.Activity.Close();
            if (local.Dialogue.IsOpen) local.Dialogue.Close();
            if (local.TimeDial.IsOpen) local.TimeDial.Close();
            if (local.WardrobeMenu.IsOpen) local.WardrobeMenu.Close();
            if (local.Feedback.IsOpen) local.Feedback.Close();
            if (local.TestBench.IsOpen) local.TestBench.Close();
            if (local.Account.IsOpen) local.Account.Close();
            if (local.Naming.IsOpen) local.Naming.Keep();
            if (local.Menu.IsOpen) local.Menu.Close();
            if (local.Map.IsOpen) local.Map.Close();
        }

        // ------------------------------------------------------- the second player

        // Writes where player two is, four times a second, while going() holds.
        IEnumerator TraceSecondPlayer(LocalPlayer second, PlayerMotor motor, Func<bool> going)
        {
            // Tab-separated columns, written once the trace stops.
            var lines = new List<string> { "t\troot\tmotor\tstick\tIsInMenu\tIsGrounded\tIsHeldByOther\ttimeScale" };
            float start = Time.realtimeSinceStartup;
            // Runs as its own coroutine from StartCoroutine, outside Safe, and ends when going()
            // turns false or player two is gone.
            while (going() && second != null)
            {
                lines.Add((Time.realtimeSinceStartup - start).ToString("0.00")
                    + "\t" + second.transform.position.ToString("F2")
                    + "\t" + (motor != null ? motor.transform.position.ToString("F2") : "-")
                    + "\t" + _padTwo.leftStick.ReadValue().ToString("F2")
                    + "\t" + second.IsInMenu
                    + "\t" + (motor != null && motor.IsGrounded)
                    + "\t" + (motor != null && motor.IsHeldByOther)
                    + "\t" + Time.timeScale);
                yield return new WaitForSecondsRealtime(0.25f);
            }
            File.WriteAllLines(Path.Combine(_output, "p2_trace.txt"), lines);
        }

        IEnumerator SecondPlayer(PlayerRig first)
        {
            LocalCoop coop = _bootstrap.GetComponent<LocalCoop>();
            // Player one is put at a fixed spot first, so its position can be checked while player
            // two moves.
            first.Motor.Teleport(new Vector3(0f, 0.1f, -9f), Quaternion.identity);
            yield return new WaitForSecondsRealtime(1.5f);
            // A on the second pad should make player two join; if that starts a new intro, it is
            // driven below.
            yield return Button(_padTwo.buttonSouth);
            yield return new WaitForSecondsRealtime(2f);
            IntroDirector intro = FindObjectsByType<IntroDirector>(FindObjectsSortMode.None).FirstOrDefault(d => !d.TourOver);
            if (intro != null)
            {
                // The helpers press on _padOne, so player two's pad is swapped in for the intro.
                // The finally block puts player one's pad back even when the intro throws.
                Gamepad padOne = _padOne;
                _padOne = _padTwo;
                try
                {
                    yield return DriveIntro(intro, true, "player 2 intro");
                }
                finally
                {
                    _padOne = padOne;
                }
                yield return new WaitForSecondsRealtime(LandingSeconds);
            }
            if (coop.PlayerCount < 2)
            {
                Problem("two players", "pressing A on a second gamepad did not add player 2");
                // A ground of -100 effectively turns the fall check off for these split-screen
                // pictures.
                yield return Photograph("two players", "no player 2", first.Root.transform, -100f, 0.5f);
                yield break;
            }
            yield return Photograph("two players", "player 2 joined (split screen)", first.Root.transform, -100f, 1.5f);
            // Player two is the LocalPlayer with index 1.
            LocalPlayer second = FindObjectsByType<LocalPlayer>(FindObjectsSortMode.None).FirstOrDefault(p => p.Index == 1);
            if (second == null)
            {
                Problem("two players", "player 2 has no LocalPlayer");
                yield break;
            }
            PlayerMotor motor = second.GetComponent<PlayerMotor>();
            Transform body = motor != null ? motor.transform : second.transform;
            Vector3 from = body.position;
            Vector3 firstAt = first.Root.transform.position;
            bool tracing = true;
            StartCoroutine(TraceSecondPlayer(second, motor, () => tracing));
            yield return new WaitForSecondsRealtime(0.5f);
            yield return HoldStick(_padTwo.leftStick, Vector2.up, 1.5f);
            // Distance is taken right after the stick is released. The trace keeps running 1.5 s
            // longer to show any drift.
            float distance = Ground(body.position - from);
            yield return new WaitForSecondsRealtime(1.5f);
            tracing = false;
            if (distance < 1.5f)
                Problem("two players", "player 2 moved only " + distance.ToString("0.0") + " m with its stick");
            // Player one must stay within 0.5 m while player two walks.
            if (Vector3.Distance(firstAt, first.Root.transform.position) > 0.5f)
                Problem("two players", "player 1 moved when player 2 used its stick");
            yield return Photograph("two players", "player 2 walked", body, from.y - 1f, 0.6f);
            // Player two is put StandOff in front of the nearest person and presses Y. Only player
            // two's dialogue should open.
            NpcCharacter npc = FindObjectsByType<NpcCharacter>(FindObjectsSortMode.None)
                .OrderBy(n => Vector3.Distance(n.transform.position, body.position))
                .FirstOrDefault();
            if (npc != null && motor != null)
            {
                Vector3 point = ((IInteractable)npc).InteractionPoint;
                Vector3 at = point + Flat(npc.transform.forward) * StandOff;
                motor.Teleport(at, Quaternion.LookRotation(Flat(point - at), Vector3.up));
                yield return new WaitForSecondsRealtime(1f);
                yield return Button(_padTwo.buttonNorth);
                yield return new WaitForSecondsRealtime(0.8f);
                if (!second.Dialogue.IsOpen)
                    Problem("two players", "Y on player 2's pad did not start a conversation with " + ((IInteractable)npc).InteractableId);
                if (first.Local.Dialogue.IsOpen)
                    Problem("two players", "player 2 talking opened the conversation for player 1 too");
                yield return Photograph("two players", "player 2 talking", body, -100f, 0.8f);
                if (second.Dialogue.IsOpen) second.Dialogue.Close();
            }
            yield return Photograph("two players", "end", body, -100f, 0.5f);
        }

        // -------------------------------------------------------- the solid props

        // Walks into every floor prop of every hall interior, to find the ones
        // the player passes through.
        IEnumerator Solid()
        {
            float started = Time.realtimeSinceStartup;
            yield return new WaitForSecondsRealtime(3f);
            // Same wait as the speed test: up to 120 s for a player, skipping any intro, then 9 s
            // to settle.
            while (FirstRig() == null && Time.realtimeSinceStartup - started < 120f)
            {
                var skippable = FindAnyObjectByType<IntroDirector>();
                if (skippable != null && !skippable.TourOver) skippable.SkipForTour();
                yield return new WaitForSecondsRealtime(0.5f);
            }
            PlayerRig rig = FirstRig();
            if (rig == null)
            {
                Problem("solid", "no player appeared; nothing tested");
                yield break;
            }
            yield return new WaitForSecondsRealtime(9f);
            // Halls are found by objects named starting with Interior_ that have a Props child,
            // inactive ones included, sorted by name.
            List<Transform> halls = FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Where(t => t.name.StartsWith("Interior_", StringComparison.Ordinal) && t.Find("Props") != null)
                .OrderBy(t => t.name, StringComparer.Ordinal)
                .ToList();
            int tested = 0;
            int through = 0;
            foreach (Transform hall in halls)
            {
                foreach (Transform prop in hall.Find("Props"))
                {
                    // Only direct children of Props whose local height is at most 0.5 m count as
                    // standing on the floor.
                    if (prop.localPosition.y > 0.5f) continue;
                    var result = new SolidResult();
                    yield return Safe(WalkInto(rig, hall, prop, result), "solid");
                    if (result.Tested) tested++;
                    if (result.Through) through++;
                }
            }
            Problem("solid", "info: " + halls.Count + " halls, " + tested + " floor props walked into, " + through + " walked through");
        }

        IEnumerator WalkInto(PlayerRig rig, Transform hall, Transform prop, SolidResult result)
        {
            // The stop name drops the Interior_ prefix.
            string name = hall.name.Substring("Interior_".Length) + " · " + prop.name;
            // A switched-off hall is woken by putting the player 7 m toward world -z from it, then
            // waiting a frame and 0.4 s.
            if (!hall.gameObject.activeInHierarchy)
            {
                rig.Motor.Teleport(hall.position + new Vector3(0f, 0.2f, -7f), Quaternion.identity);
                yield return null;
                yield return new WaitForSecondsRealtime(0.4f);
            }
            List<Collider> colliders = prop.GetComponentsInChildren<Collider>(true).Where(c => !c.isTrigger).ToList();
            if (colliders.Count == 0)
            {
                // Without solid colliders, a renderer at least 0.12 m tall is reported; a flat
                // prop is just left.
                if (prop.GetComponentsInChildren<Renderer>(true).Any(r => r.bounds.size.y >= 0.12f))
                    Problem("solid", name + ": stands on the floor but has no collider");
                yield break;
            }
            Bounds bounds = colliders[0].bounds;
            foreach (Collider c in colliders) bounds.Encapsulate(c.bounds);
            Vector3 centre = bounds.center;
            centre.y = hall.position.y;
            Vector3 toHall = hall.position - centre;
            toHall.y = 0f;
            // The player starts on the side toward the hall's centre. When the prop is within 1.5
            // m of the centre, world -z is used instead.
            Vector3 away = toHall.magnitude > 1.5f ? toHall.normalized : Vector3.back;
            // The start is 1.4 m beyond the prop's larger horizontal half-size.
            float reach = Mathf.Max(bounds.extents.x, bounds.extents.z) + 1.4f;
            Vector3? start = null;
            Vector3 dir = away;
            // Angles are tried in order. A spot is free when a 0.35 m capsule from 0.55 to 1.5 m
            // above it hits nothing, and a floor lies within 0.5 m below it.
            foreach (float angle in new[] { 0f, 40f, -40f, 80f, -80f, 120f, -120f, 180f })
            {
                Vector3 side = Quaternion.Euler(0f, angle, 0f) * away;
                Vector3 spot = centre + side * reach + Vector3.up * 0.1f;
                if (!Physics.CheckCapsule(spot + Vector3.up * 0.45f, spot + Vector3.up * 1.4f, 0.35f, ~0, QueryTriggerInteraction.Ignore)
                    && Physics.Raycast(spot + Vector3.up * 0.5f, Vector3.down, 1f, ~0, QueryTriggerInteraction.Ignore))
                {
                    start = spot;
                    dir = side;
                    break;
                }
            }
            if (!start.HasValue)
            {
                Problem("solid", name + ": no free floor round it to walk from (info)");
                yield break;
            }
            result.Tested = true;
            // Up to three Escape presses close any menu, so W walks instead of moving a selection.
            for (int tries = 0; tries < 3 && rig.Local != null && rig.Local.IsInMenu; tries++)
            {
                yield return Press(Key.Escape);
                yield return new WaitForSecondsRealtime(0.4f);
            }
            rig.Motor.Teleport(start.Value, Quaternion.LookRotation(-dir, Vector3.up));
            yield return new WaitForSecondsRealtime(0.6f);

            bool inside = false;
            float closest = float.MaxValue;
            bool climbed = false;
            _keyboard.MakeCurrent();
            // W is queued directly rather than through HoldKey, so the loop below can sample every
            // physics step while it is held.
            InputSystem.QueueStateEvent(_keyboard, new KeyboardState(Key.W));
            float walkStart = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup - walkStart < SolidWalkSeconds)
            {
                yield return new WaitForFixedUpdate();
                Vector3 p = rig.Root.transform.position;
                foreach (float height in new[] { 0.4f, 0.9f })
                {
                    foreach (Collider c in colliders)
                    {
                        Vector3 probe = p + Vector3.up * height;
                        // ClosestPoint returns the probe itself when the probe is inside the
                        // collider, so a gap near zero means the body went into the prop.
                        float gap = (c.ClosestPoint(probe) - probe).magnitude;
                        closest = Mathf.Min(closest, gap);
                        if (gap < 0.0001f) inside = true;
                    }
                }
                if (p.y > start.Value.y + 0.4f) climbed = true;
            }
            InputSystem.QueueStateEvent(_keyboard, new KeyboardState());
            yield return new WaitForSecondsRealtime(0.2f);
            Vector3 end = rig.Root.transform.position;
            float moved = new Vector2(end.x - start.Value.x, end.z - start.Value.z).magnitude;
            yield return Photograph("solid", name, rig.Root.transform, start.Value.y, 0.3f);
            // Verdicts in order: passing through is the only failure counted in result. Barely
            // moving, climbing on and never coming within 0.8 m are notes.
            if (inside)
            {
                result.Through = true;
                Problem("solid", name + ": the player walked through it");
            }
            else if (moved < 0.3f)
                Problem("solid", name + ": the player hardly moved (" + moved.ToString("0.0") + " m; info)");
            else if (climbed)
                Problem("solid", name + ": the player climbed onto it (info)");
            else if (closest > 0.8f)
                Problem("solid", name + ": the player never reached it (closest " + closest.ToString("0.0") + " m; info)");
        }

        // ------------------------------------------------------- start and finish

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void StartIfAsked()
        {
            // Runs after the first scene loads. In the editor an existing run file wins; otherwise
            // the command-line flag starts a run with defaults, and with neither nothing happens.
            string folder = Path.GetFullPath(Path.Combine(Application.dataPath, "..", FolderName));
            RunSettings settings = null;
            string runFile = Path.Combine(folder, RunFile);
            if (Application.isEditor && File.Exists(runFile))
                settings = JsonUtility.FromJson<RunSettings>(File.ReadAllText(runFile));
            else if (Environment.GetCommandLineArgs().Contains(CommandLineFlag))
                settings = new RunSettings();
            if (settings == null) return;
            if (string.IsNullOrEmpty(settings.output))
                settings.output = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd-HHmmss"));
            var host = new GameObject("AutoTour");
            // The host survives scene loads, so the coroutine and devices live for the whole run.
            DontDestroyOnLoad(host);
            host.AddComponent<AutoTour>().Begin(settings);
        }

        void Begin(RunSettings settings)
        {
            _settings = settings;
            _output = settings.output;
            Directory.CreateDirectory(_output);
            // Keeps the game updating while its window is in the background.
            Application.runInBackground = true;
            // Subscribed before the run starts, so log lines from the first step are caught.
            Application.logMessageReceivedThreaded += OnLog;
            _report.started = DateTime.Now.ToString("s");
            _report.unityVersion = Application.unityVersion;
            StartCoroutine(Run());
        }

        void OnDestroy()
        {
            // Devices are removed here only when Finish has not already done so.
            if (_keyboard != null) RemoveDevices();
            Application.logMessageReceivedThreaded -= OnLog;
        }

        void OnLog(string message, string stackTrace, LogType type)
        {
            // Plain log messages are ignored. Warnings are kept but not counted, and errors,
            // asserts and exceptions also get their first relevant stack frame.
            if (type == LogType.Log) return;
            string line = type + ": " + message;
            if (type == LogType.Exception || type == LogType.Error || type == LogType.Assert)
            {
                string frame = FirstFrame(stackTrace);
                if (frame != null) line += "  @ " + frame;
            }
            lock (_logLock)
            {
                _pendingLog.Add(line);
                if (type != LogType.Warning) _errors++;
            }
        }

        // The first line of the stack trace in the game's own code.
        static string FirstFrame(string stackTrace)
        {
            // Returns the first line mentioning the game's namespace, or else the first line,
            // trimmed so a trailing carriage return goes too.
            if (string.IsNullOrEmpty(stackTrace)) return null;
            string[] lines = stackTrace.Split('\n');
            foreach (string line in lines)
            {
                if (line.Contains("DralaRia")) return line.Trim();
            }
            return lines[0].Trim();
        }

        /// <summary>
        /// Drops the vertical part and normalises. A near-zero vector becomes world forward, so
        /// LookRotation never gets a zero direction.
        /// </summary>
        static Vector3 Flat(Vector3 v)
        {
            v.y = 0f;
            return v.sqrMagnitude > 0.0001f ? v.normalized : Vector3.forward;
        }

        // One stop: waits, times the frames, checks where the player is, and
        // takes the picture with whatever the log said meanwhile.
        IEnumerator Photograph(string area, string name, Transform player, float groundY, float seconds = StopSeconds)
        {
            var stop = new Stop { index = _report.list.Count, area = area, name = name };
            _current = stop;
            // progress.txt is overwritten at each stop, so an outside watcher sees the current
            // step.
            File.WriteAllText(Path.Combine(_output, "progress.txt"),
                DateTime.Now.ToString("HH:mm:ss") + " " + stop.index + " " + area + " · " + name);
            int frames = 0;
            float total = 0f;
            float worst = 0f;
            float start = Time.realtimeSinceStartup;
            float last = start;
            while (Time.realtimeSinceStartup - start < seconds)
            {
                yield return null;
                float now = Time.realtimeSinceStartup;
                float ms = (now - last) * 1000f;
                last = now;
                // Frames in the first min(0.4 s, 30% of the wait) are skipped. Example: a 1 s wait
                // skips 0.3 s, and a 1.6 s wait skips 0.4 s.
                if (now - start > Mathf.Min(0.4f, seconds * 0.3f))
                {
                    frames++;
                    total += ms;
                    worst = Mathf.Max(worst, ms);
                }
            }
            stop.averageMs = frames > 0 ? total / frames : 0f;
            stop.worstMs = worst;
            if (stop.averageMs > SlowFrameMs)
                stop.problems.Add("slow: " + stop.averageMs.ToString("0", CultureInfo.InvariantCulture) + " ms per frame");
            if (player != null)
            {
                Vector3 p = player.position;
                stop.x = p.x;
                stop.y = p.y;
                stop.z = p.z;
                if (float.IsNaN(p.x) || float.IsNaN(p.y) || float.IsNaN(p.z))
                {
                    stop.problems.Add("player position is NaN");
                }
                else if (p.y < groundY - FallDepth)
                {
                    stop.fell = true;
                    stop.problems.Add("player fell " + (groundY - p.y).ToString("0.0") + " m below the door (missing floor or collider?)");
                }
            }
            // Waiting for the end of the frame lets ReadPixels read the frame as drawn.
            yield return new WaitForEndOfFrame();
            stop.picture = stop.index.ToString("000") + "_" + Safe(name) + ".jpg";
            Capture(stop);
            lock (_logLock)
            {
                stop.log.AddRange(_pendingLog);
                _pendingLog.Clear();
            }
            // Log lines carry their type as a prefix, so any line not starting with Warning counts
            // as an error here.
            if (stop.log.Any(l => !l.StartsWith("Warning", StringComparison.Ordinal)))
                stop.problems.Add("errors in the log (" + stop.log.Count + " lines)");
            _report.list.Add(stop);
        }

        // A problem goes on the current stop of its area, or on a new stop
        // without a picture.
        void Problem(string area, string text)
        {
            // A problem from another area starts a new stop without a picture. That stop becomes
            // current, so later problems of the same area gather on it until the next Photograph.
            Stop stop = _current != null && _current.area == area ? _current : null;
            if (stop == null)
            {
                stop = new Stop { index = _report.list.Count, area = area, name = "(no picture)" };
                _report.list.Add(stop);
                _current = stop;
            }
            stop.problems.Add(text);
        }

        void Capture(Stop stop)
        {
            int width = Screen.width;
            int height = Screen.height;
            // A game view under 16 pixels on a side is treated as not shown.
            if (width < 16 || height < 16)
            {
                stop.problems.Add("no game view to photograph (is the Game tab hidden?)");
                return;
            }
            var shot = new Texture2D(width, height, TextureFormat.RGB24, false);
            shot.ReadPixels(new Rect(0, 0, width, height), 0, 0, false);
            shot.Apply(false);
            // Measured at full size, before the saved copy is shrunk.
            Measure(shot, stop);
            Texture2D saved = shot;
            if (width > MaxPictureWidth)
                saved = Shrink(shot, MaxPictureWidth, Mathf.RoundToInt(height * ((float)MaxPictureWidth / width)));
            File.WriteAllBytes(Path.Combine(_output, stop.picture), saved.EncodeToJPG(80));
            if (saved != shot) Destroy(saved);
            Destroy(shot);
        }

        // Brightness, variation and missing-shader pink of a picture.
        static void Measure(Texture2D shot, Stop stop)
        {
            Color32[] pixels = shot.GetPixels32();
            // Reads about 4000 evenly spaced pixels. Example: 1920x1080 is 2,073,600 pixels, so
            // the step is 518, which gives about 4003 samples.
            int step = Mathf.Max(1, pixels.Length / 4000);
            double sum = 0;
            double squares = 0;
            int pink = 0;
            int samples = 0;
            for (int i = 0; i < pixels.Length; i += step)
            {
                Color32 c = pixels[i];
                float light = (c.r + c.g + c.b) / 765f;
                sum += light;
                squares += light * light;
                if (c.r > 220 && c.g < 40 && c.b > 220) pink++;
                samples++;
            }
            double mean = sum / samples;
            stop.brightness = (float)mean;
            // The standard deviation of brightness is taken from the sum of squares, with Math.Max
            // keeping rounding from going below zero.
            stop.variation = (float)Math.Sqrt(Math.Max(0, squares / samples - mean * mean));
            stop.pinkShare = (float)pink / samples;
            // Black is checked first, and a flat picture is reported only when not black. Pink is
            // checked on its own, above 1% of the samples.
            if (stop.brightness < 0.04f)
                stop.problems.Add("picture almost black");
            else if (stop.variation < 0.015f)
                stop.problems.Add("picture is one flat colour (camera inside a wall?)");
            if (stop.pinkShare > 0.01f)
                stop.problems.Add("missing-shader pink on " + (stop.pinkShare * 100f).ToString("0") + "% of the picture");
        }

        static Texture2D Shrink(Texture2D source, int width, int height)
        {
            RenderTexture temporary = RenderTexture.GetTemporary(width, height, 0);
            // The picture is scaled on the graphics card by copying into a smaller texture, then
            // read back into a new Texture2D.
            Graphics.Blit(source, temporary);
            RenderTexture wasActive = RenderTexture.active;
            RenderTexture.active = temporary;
            var small = new Texture2D(width, height, TextureFormat.RGB24, false);
            small.ReadPixels(new Rect(0, 0, width, height), 0, 0, false);
            small.Apply(false);
            RenderTexture.active = wasActive;
            RenderTexture.ReleaseTemporary(temporary);
            return small;
        }

        // A name that can be part of a file name, at most 60 characters.
        static string Safe(string name)
        {
            // Keeps letters, digits, dots and hyphens and turns everything else into underscores.
            // A null name becomes "stop", and the result is cut at 60 characters.
            var safe = new StringBuilder();
            foreach (char c in name ?? "stop")
                safe.Append(char.IsLetterOrDigit(c) || c == '.' || c == '-' ? c : '_');
            return safe.Length <= 60 ? safe.ToString() : safe.ToString(0, 60);
        }

        void Finish()
        {
            // Devices go first, so the game gets no more queued input while the report is written.
            RemoveDevices();
            lock (_logLock)
            {
                // Log lines after the last picture are put on the last stop; with no stop at all
                // they are dropped.
                if (_pendingLog.Count > 0 && _report.list.Count > 0)
                    _report.list[_report.list.Count - 1].log.AddRange(_pendingLog);
                _pendingLog.Clear();
                _report.errors = _errors;
            }
            _report.finished = DateTime.Now.ToString("s");
            _report.stops = _report.list.Count;
            _report.stopsWithProblems = _report.list.Count(s => s.problems.Any(p => !p.StartsWith("info:", StringComparison.Ordinal)));
            File.WriteAllText(Path.Combine(_output, "report.json"), JsonUtility.ToJson(_report, true));
            File.WriteAllText(Path.Combine(_output, "report.md"), Markdown());
            string parent = Path.GetDirectoryName(_output);
            // The done file is written last, after both reports, so whoever waits on it finds them
            // complete.
            if (parent != null) File.WriteAllText(Path.Combine(parent, DoneFile), _output);
            Debug.Log("[DralaRia] AutoTour done: " + _report.stops + " stops, " + _report.stopsWithProblems
                + " with problems, in " + _output);
            // A standalone build quits when done; in the editor, play mode keeps running.
            if (!Application.isEditor) Application.Quit();
        }

        string Markdown()
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            var md = new StringBuilder();
            md.AppendLine("# AutoTour " + _report.started);
            md.AppendLine();
            md.AppendLine("Unity " + _report.unityVersion + " · " + _report.stops + " stops · " + _report.stopsWithProblems
                + " with problems · " + _report.errors + " errors/exceptions");
            md.AppendLine();
            foreach (Stop stop in _report.list)
            {
                // A warning mark is added to stops with any entry that is not an "info:" note.
                md.AppendLine("## " + stop.index.ToString("000") + " [" + stop.area + "] " + stop.name
                    + (stop.problems.Any(p => !p.StartsWith("info:", StringComparison.Ordinal)) ? "  ⚠" : ""));
                md.AppendLine("picture " + stop.picture + " · at (" + stop.x.ToString("0.0", inv) + ", " + stop.y.ToString("0.0", inv)
                    + ", " + stop.z.ToString("0.0", inv) + ") · " + stop.averageMs.ToString("0", inv) + " ms avg, "
                    + stop.worstMs.ToString("0", inv) + " worst");
                foreach (string problem in stop.problems) md.AppendLine("- " + problem);
                // At most 20 distinct log lines per stop, each with newlines flattened so it stays
                // on one indented line.
                foreach (string line in stop.log.Distinct().Take(20)) md.AppendLine("    " + line.Replace("\n", " "));
                md.AppendLine();
            }
            return md.ToString();
        }
    }
}

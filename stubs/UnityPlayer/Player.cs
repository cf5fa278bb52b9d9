// Stand-in for the Unity player: the program that starts the game. It does the player's part and
// no more: sets the data paths, builds the one scene (a GameObject with GameBootstrap), runs the
// [RuntimeInitializeOnLoadMethod] entries after it loads, and runs frames as its input asks, until
// Application.Quit, `quit` or the end of the input. Every other argument is left to the game
// (Environment.GetCommandLineArgs), so `-autotour` reaches it; the walk-through then runs by itself.
//   --data DIR       persistentDataPath (default PlayerData/)
//   --input FILE     read the commands from FILE instead of standard input
//   --scene NAME     text-scripts opens 009's TextScriptsTest scene instead of the game's
//   --url URL        Application.absoluteURL
//   --development    a development build (Debug.isDebugBuild)
// Commands, one a line: frames N · press KEY · hold KEY[+KEY] N · type TEXT · click X Y · pad BUTTON [N] ·
// stick X Y N · screen · quit. In hold a KEY may be a mouse button: LeftButton, RightButton, MiddleButton.
using System;
using System.Globalization;
using System.IO;
using DralaRia.Experiments;
using DralaRia.Game.Bootstrap;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UIElements;

namespace UnityStandIn
{
    public static class Player
    {
        public static void Main(string[] args)
        {
            TextReader input = Start(args);
            // The game's own walk-through drives itself: without an --input file the frames run
            // on until it quits.
            if (Array.IndexOf(args, "-autotour") >= 0 && Array.IndexOf(args, "--input") < 0) Frames(int.MaxValue);
            else Run(input);
            Engine.Shutdown();
            Console.Out.Flush();
        }

        /// <summary>Sets the paths and flags from the arguments and opens the scene; returns where the commands come from.</summary>
        public static TextReader Start(string[] args)
        {
            string inputFile = null, scene = null;
            for (int i = 0; i < args.Length; i++)
                switch (args[i])
                {
                    case "--data": Settings.PersistentDataPath = Path.GetFullPath(args[++i]); break;
                    case "--input": inputFile = args[++i]; break;
                    case "--scene": scene = args[++i]; break;
                    case "--url": Settings.AbsoluteUrl = args[++i]; break;
                    case "--development": Settings.IsDebugBuild = true; break;
                }
            // The data folder holds Resources/, as a project's Assets folder does; the game's
            // "../Logs" is then the checkout's Logs/, which git ignores.
            Settings.DataPath = Path.GetDirectoryName(Settings.ResourcesRoot);
            if (scene == "text-scripts")
                Engine.StartScene(() =>
                {
                    var go = new GameObject("TextScriptsTest");
                    go.AddComponent<UIDocument>();
                    go.AddComponent<TextScriptsTest>();
                });
            else
                Engine.StartScene(() => new GameObject("GameBootstrap").AddComponent<GameBootstrap>(), typeof(GameBootstrap).Assembly);
            return inputFile != null ? File.OpenText(inputFile) : Console.In;
        }

        /// <summary>Runs the commands until their end, `quit` or Application.Quit.</summary>
        public static void Run(TextReader commands)
        {
            string line;
            while ((line = commands.ReadLine()) != null)
            {
                string[] parts = line.Trim().Split(' ', 2);
                string rest = parts.Length > 1 ? parts[1] : "";
                string[] arguments = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    switch (parts[0])
                    {
                        case "": break;
                        case "frames": Frames(Int(arguments[0])); break;
                        case "press": Press(down => InputFeed.SetKey(Enum.Parse<Key>(arguments[0], true), down), 1); break;
                        case "hold":
                            // Keys held together are joined with '+', e.g. hold LeftShift+W 60; the mouse
                            // buttons are LeftButton, RightButton and MiddleButton, e.g. hold LeftButton+Space 4.
                            Action<bool>[] held = Array.ConvertAll(arguments[0].Split('+'), Holder);
                            Press(down => { foreach (Action<bool> h in held) h(down); }, Int(arguments[1]));
                            break;
                        // down KEY / up KEY: holds a key or mouse button across the commands between them.
                        case "down": Holder(arguments[0])(true); Frames(1); break;
                        case "up": Holder(arguments[0])(false); Frames(1); break;
                        case "type": InputFeed.Type(rest); Frames(1); break;
                        case "click":
                            InputFeed.MoveMouse(Float(arguments[0]), Float(arguments[1]));
                            Press(down => InputFeed.SetMouseButton(0, down), 1);
                            break;
                        // pad BUTTON [N]: the Nth pad (0, the first, when not given); a second pad is how another player joins.
                        case "pad": Press(down => InputFeed.SetPadButton(arguments.Length > 1 ? Int(arguments[1]) : 0, Enum.Parse<GamepadButton>(arguments[0], true), down), 1); break;
                        case "stick": Press(down => InputFeed.SetStick(0, true, down ? new Vector2(Float(arguments[0]), Float(arguments[1])) : Vector2.zero), Int(arguments[2])); break;
                        // look X Y N: the first pad's right stick, which turns the camera.
                        case "look": Press(down => InputFeed.SetStick(0, false, down ? new Vector2(Float(arguments[0]), Float(arguments[1])) : Vector2.zero), Int(arguments[2])); break;
                        case "screen":
                            Console.WriteLine("--- screen, frame " + Time.frameCount);
                            foreach (GuiDraw draw in Gui.LastFrame) Console.WriteLine(draw);
                            Console.WriteLine("---");
                            break;
                        case "quit": return;
                        default: Console.Error.WriteLine("Unknown command: " + line); break;
                    }
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
                {
                    Console.Error.WriteLine("Bad command: " + line);
                }
                if (Engine.QuitRequested) return;
            }
        }

        static readonly string[] MouseButtons = { "LeftButton", "RightButton", "MiddleButton" };

        /// <summary>What holds down (true) or lets go of (false) the key or mouse button of this name.</summary>
        static Action<bool> Holder(string name)
        {
            int button = Array.FindIndex(MouseButtons, b => b.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (button >= 0) return down => InputFeed.SetMouseButton(button, down);
            Key key = Enum.Parse<Key>(name, true);
            return down => InputFeed.SetKey(key, down);
        }

        /// <summary>Sets an input down, runs the frames, lets it go and runs one more frame so the release is seen.</summary>
        static void Press(Action<bool> set, int frames)
        {
            set(true);
            Frames(frames);
            set(false);
            Frames(1);
        }

        static void Frames(int count)
        {
            for (int i = 0; i < count && Engine.RunFrame(); i++) { }
        }

        static int Int(string s) => int.Parse(s, CultureInfo.InvariantCulture);
        static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Rendering;
using DralaRia.Game.World;
using Object = UnityEngine.Object;

namespace DralaRia.Game.Bootstrap
{
    /// <summary>
    /// Keeps a log of how the game is running: mirrors the log to a file (desktop builds) headed by the
    /// computer's details, notes slow frames and a periodic frames-per-second line, and adjusts the drawing
    /// detail, resolution and graphics level when the pace stays too low or high.
    /// </summary>
    public sealed class FrameWatch : MonoBehaviour
    {
        /// <summary>
        /// Frames longer than half a second in real time are logged one by one.
        /// </summary>
        private const float SlowFrame = 0.5f;
        /// <summary>
        /// Seconds between the frames-per-second lines.
        /// </summary>
        private const float ReportEvery = 60f;
        // Readings from the loading and dark early moments are not meaningful.
        private const float CheckAfter = 15f;
        // Length of one measuring window of the automatic adjustment.
        private const float AdaptWindow = 3f;
        // How much the resolution and the drawing distance change per step.
        private const float AdaptStep = 0.1f;
        /// <summary>
        /// The drawing distance moves by 0.15 per step, apart from the resolution's 0.1.
        /// </summary>
        private const float DetailStep = 0.15f;
        // How long to keep the pace still after a drop before being willing to raise it again. It starts low
        // and doubles whenever a drop follows soon after a raise, so a computer that keeps falling short is
        // left alone instead of being kept in a cycle.
        private const float RaiseAfterDropFirst = 20f;
        /// <summary>
        /// Cap for the doubling wait, reached from 20 after four doublings (20, 40, 80, 160, 300).
        /// </summary>
        private const float RaiseAfterDropMost = 300f;

        /// <summary>
        /// Static so that one log file serves the whole run, whichever instance exists.
        /// </summary>
        private static StreamWriter _file;
        private float _adaptStart = -1f;
        private int _adaptFrames;
        /// <summary>
        /// Starting far in the past lets the first raise happen without waiting.
        /// </summary>
        private float _lastDrop = -1000f;
        private float _lastRaise = -1000f;
        private float _raiseAfterDrop = RaiseAfterDropFirst;
        private int _fastWindows;
        private float _reportStart;
        private int _reportFrames;
        private float _startedAt;
        private int _lines;
        private bool _memoryShown;

        // Call once at startup, before the game creates its log.
        public static void MirrorLog()
        {
            // The editor keeps its own log, and a second call would open the file again.
            if (_file != null || Application.isEditor) return;
            var platform = Application.platform;
            if (platform != RuntimePlatform.OSXPlayer && platform != RuntimePlatform.WindowsPlayer && platform != RuntimePlatform.LinuxPlayer) return;
            try
            {
                string folder = Path.GetDirectoryName(Application.dataPath) ?? ".";
                // Overwrites the previous run's file; AutoFlush keeps the last lines even if the
                // game crashes.
                _file = new StreamWriter(Path.Combine(folder, "DralaRia-log.txt"), false) { AutoFlush = true };
                _file.WriteLine(DateTime.Now.ToString("s") + " DralaRia " + Application.version + " · " + SystemInfo.graphicsDeviceName
                    + " · " + SystemInfo.processorType + " · " + SystemInfo.systemMemorySize + " MB · " + Screen.width + "x" + Screen.height);
                Application.logMessageReceivedThreaded += Write;
            }
            catch (Exception) { _file = null; }
        }

        /// <summary>
        /// Runs on whichever thread logs, so writes are serialised by locking the writer.
        /// </summary>
        private static void Write(string message, string stack, LogType type)
        {
            try
            {
                lock (_file)
                {
                    _file.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + message);
                    if (type == LogType.Error || type == LogType.Exception) _file.WriteLine(stack);
                }
            }
            catch (Exception) { }
        }

        // Where the memory of this world goes, grouped by the part each piece belongs to, found from the
        // name of the object it was placed under.
        private static void MemoryBreakdown()
        {
            try
            {
                var meshes = new Dictionary<string, long>();
                var counts = new Dictionary<string, int>();
                // One mesh shared by many filters is counted once, under the part of the first
                // filter found.
                var shared = new HashSet<int>();
                long total = 0, readable = 0;
                var filters = Object.FindObjectsByType<MeshFilter>(FindObjectsInactive.Include, FindObjectsSortMode.None);
                foreach (var filter in filters)
                {
                    string area = Area(filter.transform);
                    counts[area] = counts.TryGetValue(area, out int c) ? c + 1 : 1;
                    Mesh mesh = filter.sharedMesh;
                    // Pieces still count towards their part even when their mesh was already
                    // counted.
                    if (mesh == null || !shared.Add(mesh.GetInstanceID())) continue;
                    long bytes = MeshBytes(mesh);
                    total += bytes;
                    // Readable meshes keep a copy in memory besides the GPU one, so this share is
                    // reported separately.
                    if (mesh.isReadable) readable += bytes;
                    meshes[area] = meshes.TryGetValue(area, out long b) ? b + bytes : bytes;
                }
                // Sign letters are counted per part by how many characters each writes.
                var letters = new Dictionary<string, int>();
                int lettersAll = 0;
                foreach (var text in Object.FindObjectsByType<TextMesh>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                {
                    string area = Area(text.transform);
                    int chars = text.text != null ? text.text.Length : 0;
                    lettersAll += chars;
                    letters[area] = letters.TryGetValue(area, out int n) ? n + chars : chars;
                }
                int objects = Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).Length;
                Debug.Log("[DralaRia] Memory by part: " + objects + " objects, " + filters.Length + " mesh pieces, " + shared.Count + " meshes "
                    + (total >> 20) + " MB (" + (readable >> 20) + " MB also kept readable), " + lettersAll + " letters on signs.");
                var areas = new List<string>(meshes.Keys);
                // Parts with letters but no meshes still get a line.
                foreach (string name in letters.Keys) if (!meshes.ContainsKey(name)) areas.Add(name);
                // Largest mesh memory first; only the top 20 parts are logged.
                areas.Sort((a, c) => (meshes.TryGetValue(c, out long x) ? x : 0).CompareTo(meshes.TryGetValue(a, out long y) ? y : 0));
                for (int i = 0; i < areas.Count && i < 20; i++)
                {
                    string name = areas[i];
                    Debug.Log("[DralaRia] Memory · " + name + ": meshes " + ((meshes.TryGetValue(name, out long m) ? m : 0) >> 10) + " KB, " + (counts.TryGetValue(name, out int n) ? n : 0)
                        + " pieces, " + (letters.TryGetValue(name, out int l) ? l : 0) + " letters.");
                }
                // The textures, estimated from their size and mipmaps.
                long textures = 0;
                var sizes = new List<(long bytes, string name)>();
                foreach (var found in Resources.FindObjectsOfTypeAll<Texture>())
                {
                    // Assumes 4 bytes per pixel whatever the format; a full mip chain adds about a
                    // third, so 1024x1024 is 4 MB, or about 5.3 MB with mipmaps.
                    long bytes = (long)found.width * found.height * 4;
                    if (found.mipmapCount > 1) bytes = bytes * 4 / 3;
                    textures += bytes;
                    sizes.Add((bytes, found.name + " " + found.width + "x" + found.height));
                }
                sizes.Sort((a, c) => c.bytes.CompareTo(a.bytes));
                var top = new StringBuilder();
                for (int i = 0; i < sizes.Count && i < 12; i++)
                    top.Append(i == 0 ? "" : ", ").Append(sizes[i].name).Append(" ").Append(sizes[i].bytes >> 10).Append(" KB");
                Debug.Log("[DralaRia] Memory · textures: " + sizes.Count + ", about " + (textures >> 20) + " MB. Biggest: " + top);
            }
            catch (Exception fault) { Debug.Log("[DralaRia] Memory by part failed: " + fault.Message); }
        }

        // The named part a piece of work belongs to: its name up to the first underscore near the top.
        private static string Area(Transform t)
        {
            while (t.parent != null && t.parent.parent != null) t = t.parent;
            // The climb stops one below the root, so a piece directly under a root object names
            // itself.
            string name = t.name;
            int cut = name.IndexOf('_');
            // A name starting with an underscore, or without one, is used whole.
            return cut > 0 ? name.Substring(0, cut) : name;
        }

        private static long MeshBytes(Mesh mesh)
        {
            long bytes = 0;
            for (int i = 0; i < mesh.vertexBufferCount; i++) bytes += (long)mesh.vertexCount * mesh.GetVertexBufferStride(i);
            long indices = 0;
            for (int i = 0; i < mesh.subMeshCount; i++) indices += mesh.GetIndexCount(i);
            // 16-bit indices take 2 bytes each, 32-bit take 4.
            return bytes + indices * (mesh.indexFormat == IndexFormat.UInt16 ? 2 : 4);
        }

        private void Start()
        {
            _reportStart = Time.realtimeSinceStartup;
            _startedAt = _reportStart;
            // Remembers the current height so that only later changes reapply the graphics.
            _lines = Screen.height;
        }

        private void Update()
        {
            float now = Time.realtimeSinceStartup;
            // Unscaled time, so slowing or pausing game time does not hide slow frames.
            float frame = Time.unscaledDeltaTime;
            if (frame > SlowFrame) Debug.Log("[DralaRia] Slow frame: " + frame.ToString("0.00") + " s at " + now.ToString("0") + " s.");
            _reportFrames++;
            if (now - _reportStart >= ReportEvery)
            {
                Debug.Log("[DralaRia] " + (_reportFrames / (now - _reportStart)).ToString("0.0") + " frames per second, graphics "
                    + GraphicsQuality.Level + ", memory " + (Profiler.GetTotalAllocatedMemoryLong() >> 20) + " MB (C# " + (GC.GetTotalMemory(false) >> 20) + " MB, graphics " + (Profiler.GetAllocatedMemoryForGraphicsDriver() >> 20) + " MB).");
                _reportStart = now;
                _reportFrames = 0;
                // Only in WebGL builds, and only after the first report, so at least a minute has
                // passed.
                if (!_memoryShown && Application.platform == RuntimePlatform.WebGLPlayer)
                {
                    // Once, after the opening: where the place's memory goes, so weak computers can be
                    // helped (what is held readable, which huge pieces there are).
                    _memoryShown = true;
                    MemoryBreakdown();
                }
            }
            Adapt(now);
            // A new window height makes the graphics settings apply again.
            if (Screen.height != _lines)
            {
                _lines = Screen.height;
                GraphicsQuality.Apply();
            }
        }

        // Automatic adjustment, outside the editor and while the window has focus: count frames over a few
        // seconds of real time. When the pace is below 40 % of the screen's rate, step the drawing down once
        // (less distance, then a lower resolution, then a weaker graphics level); when it is above 83 % for
        // two windows in a row and the wait after the last drop has passed, step it back up once. A level
        // chosen by the player is left alone.
        private void Adapt(float now)
        {
            if (Application.isEditor || now - _startedAt < CheckAfter) return;
            if (!Application.isFocused)
            {
                // Time without focus must not count; the window restarts when focus returns.
                _adaptStart = -1f;
                return;
            }
            // The first focused frame only opens the window and is not counted.
            if (_adaptStart < 0f) { _adaptStart = now; _adaptFrames = 0; return; }
            _adaptFrames++;
            if (now - _adaptStart < AdaptWindow) return;
            float fps = _adaptFrames / (now - _adaptStart);
            // Each window is measured once; the next frame opens a new one.
            _adaptStart = -1f;
            float screen = ScreenRate();
            if (fps < screen * 0.4f)
            {
                _fastWindows = 0;
                // Nothing changes when there is no step left, so the timers stay as they are.
                if (!StepDown()) return;
                // A drop soon after climbing back means the pace settled lower than the last try; keep the
                // check quieter while that keeps happening.
                if (now - _lastRaise < 30f) _raiseAfterDrop = Mathf.Min(RaiseAfterDropMost, _raiseAfterDrop * 2f);
                _lastDrop = now;
                Report(fps, "down");
            }
            else if (fps > screen * 0.83f && now - _lastDrop > _raiseAfterDrop)
            {
                // A single fast window is not enough; two in a row are needed.
                if (++_fastWindows < 2) return;
                _fastWindows = 0;
                if (!StepUp()) return;
                _lastRaise = now;
                Report(fps, "up");
            }
            else _fastWindows = 0;
        }

        // What this screen aims for (a set frame rate cap, at most 60, or 30 frames per second on phones).
        private static float ScreenRate()
        {
            // The cap never goes above 60, so a 144 frame cap still aims for 60.
            if (Application.targetFrameRate > 0) return Mathf.Min(60f, Application.targetFrameRate);
            return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer ? 30f : 60f;
        }

        // One step down: less drawing distance, then a lower resolution, then down a graphics level until
        // there is none left.
        private static bool StepDown()
        {
            // The distance drops only while above 0.56, so from 1.0 it falls 0.85, 0.70, 0.55.
            if (GraphicsQuality.DynamicDetail > 0.56f) { GraphicsQuality.SetDynamicDetail(GraphicsQuality.DynamicDetail - DetailStep); return true; }
            // The 0.01 margin absorbs float error from repeated 0.1 steps.
            if (GraphicsQuality.DynamicScale > GraphicsQuality.LowestDynamicScale + 0.01f) { GraphicsQuality.SetDynamicScale(GraphicsQuality.DynamicScale - AdaptStep); return true; }
            if (GraphicsQuality.Chosen || GraphicsQuality.Level == GraphicsLevel.Low) return false;
            // After a level drop, distance and resolution go back to full, so the next drops
            // shrink them again first.
            GraphicsQuality.ChooseAuto(GraphicsQuality.Level - 1);
            GraphicsQuality.SetDynamicDetail(1f);
            GraphicsQuality.SetDynamicScale(1f);
            return true;
        }

        // One step up, a little at a time: the resolution comes back first (never past full size), then
        // the drawing distance, then on to the higher level (starting at 55 % of the distance) until the
        // default level.
        private static bool StepUp()
        {
            if (GraphicsQuality.DynamicScale < 0.99f) { GraphicsQuality.SetDynamicScale(GraphicsQuality.DynamicScale + AdaptStep); return true; }
            if (GraphicsQuality.DynamicDetail < 0.99f) { GraphicsQuality.SetDynamicDetail(GraphicsQuality.DynamicDetail + DetailStep); return true; }
            // The automatic raise never goes past the default level, even when the player could
            // pick a higher one.
            if (GraphicsQuality.Chosen || GraphicsQuality.Level >= GraphicsQuality.Default) return false;
            GraphicsQuality.ChooseAuto(GraphicsQuality.Level + 1);
            // A raised level starts at 55% distance, the same as where stepping down stops, and
            // only the distance is lowered.
            GraphicsQuality.SetDynamicDetail(0.55f);
            return true;
        }

        private static void Report(float fps, string way)
        {
            Debug.Log("[DralaRia] " + fps.ToString("0.0") + " frames per second (" + way + "): graphics " + GraphicsQuality.Level
                + ", " + Mathf.RoundToInt(GraphicsQuality.DynamicScale * 100f) + " % of the lines, " + Mathf.RoundToInt(GraphicsQuality.DynamicDetail * 100f) + " % of the distance.");
        }

        private void OnApplicationQuit()
        {
            Debug.Log("[DralaRia] Closed after " + Time.realtimeSinceStartup.ToString("0") + " s.");
        }
    }
}

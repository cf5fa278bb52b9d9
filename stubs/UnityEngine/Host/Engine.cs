// Stand-in for the Unity engine: the host side, which Unity itself keeps out of sight.
// The player program (stubs/UnityPlayer) builds the scene and calls RunFrame once a frame;
// this class keeps the objects, runs the scripts' messages in Unity's order, and destroys
// objects at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    public static class Engine
    {
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static int s_DeadGameObjects;
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static int s_DeadBehaviours;
        static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<(Object obj, double at)> s_TimedDestroys = new List<(Object, double)>();
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static readonly MainThreadContext s_MainContext = new MainThreadContext();

        static double s_Time, s_FixedTime, s_Unscaled, s_FrameStartReal;
        static float s_DeltaTime, s_UnscaledDelta;
        static int s_FrameCount;
        static bool s_InFixed;
        static float s_TimeScale = 1f;
        static bool s_SceneLoadPending;
        static Action s_SceneBuilder;

        /// <summary>The fixed physics step; 0.02 s as in a new Unity project.</summary>
        public static float FixedDeltaTime = 0.02f;

        /// <summary>The largest scaled step one frame may take, as Unity's maximumDeltaTime.</summary>
        public static float MaximumDeltaTime = 1f / 3f;

        /// <summary>Set once Application.Quit was called; the player stops running frames.</summary>
        public static bool QuitRequested { get; internal set; }

        // ------------------------------------------------------------ time

        internal static float Time => s_InFixed ? (float)s_FixedTime : (float)s_Time;
        internal static float DeltaTime => s_InFixed ? FixedDeltaTime : s_DeltaTime;
        internal static float FixedTime => (float)s_FixedTime;
        internal static float UnscaledTime => (float)s_Unscaled;
        internal static float UnscaledDeltaTime => s_UnscaledDelta;
        internal static int FrameCount => s_FrameCount;
        internal static double ScaledTimeExact => s_Time;

        /// <summary>
        /// Simulated real time: the frame's start plus the wall time spent inside it. It never goes
        /// back, so a frame that took long in wall time is not undone by the next simulated step.
        /// </summary>
        internal static float RealtimeSinceStartup
        {
            get
            {
                s_RealtimeShown = Math.Max(s_RealtimeShown, s_Unscaled + (s_Clock.Elapsed.TotalSeconds - s_FrameStartReal));
                return (float)s_RealtimeShown;
            }
        }
        static double s_RealtimeShown;

        internal static float TimeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = Math.Max(0f, value);
        }

        /// <summary>Seeds UnityEngine.Random, for repeatable runs.</summary>
        public static void Seed(int seed) => UnityEngine.Random.Seed(seed);

        // ------------------------------------------------------------ the scene

        /// <summary>
        /// Builds the one scene with the given action (as the scene file would), remembers it for
        /// SceneManager.LoadScene, and then calls every [RuntimeInitializeOnLoadMethod] of the given
        /// assemblies, as Unity does after the first scene has loaded. A run ended by Shutdown
        /// may be followed by a new one, as a player started again.
        /// </summary>
        public static void StartScene(Action buildScene, params Assembly[] scripts)
        {
            QuitRequested = false;
            s_SceneBuilder = buildScene;
            buildScene?.Invoke();
            // Every parameterless method with the attribute runs after the scene has been built,
            // whatever load type the attribute names, while Unity runs the BeforeSceneLoad and
            // earlier ones before the scene's objects wake.
            foreach (var assembly in scripts)
                foreach (var type in SafeTypes(assembly))
                    foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null && method.GetParameters().Length == 0)
                        {
                            try { method.Invoke(null, null); }
                            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                        }
        }

        static Type[] SafeTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return Array.FindAll(e.Types, t => t != null); }
        }

        internal static void RequestSceneLoad() => s_SceneLoadPending = true;

        static void LoadSceneNow()
        {
            s_SceneLoadPending = false;
            foreach (var go in s_GameObjects.ToArray())
                if (!go.m_Destroyed && go.transform.m_Parent == null && !go.m_DontDestroyOnLoad)
                    DestroyNow(go);
            s_DestroyQueue.Clear();
            s_SceneBuilder?.Invoke();
        }

        // ------------------------------------------------------------ the frame

        /// <summary>
        /// Runs one frame of deltaSeconds (unscaled): input, Start, FixedUpdate and physics steps,
        /// Update, coroutines, LateUpdate, OnGUI (the frame's input events, then Repaint), end of
        /// frame, destroys and a pending scene load. Returns false once the application quit.
        /// </summary>
        public static bool RunFrame(float deltaSeconds = 1f / 60f)
        {
            if (QuitRequested) return false;
            s_FrameStartReal = s_Clock.Elapsed.TotalSeconds;
            s_FrameCount++;
            s_UnscaledDelta = deltaSeconds;
            s_Unscaled += deltaSeconds;
            // Real time goes on from where the last frame left it, so a long frame is not made up
            // for by frames in which it stands still.
            s_RealtimeShown += deltaSeconds;
            s_DeltaTime = Math.Min(deltaSeconds, MaximumDeltaTime) * s_TimeScale;
            s_Time += s_DeltaTime;

            if (SynchronizationContext.Current != s_MainContext) SynchronizationContext.SetSynchronizationContext(s_MainContext);
            UnityEngine.InputSystem.InputSystem.BeginFrame();
            RunPendingStarts();

            while (s_FixedTime + FixedDeltaTime <= s_Time + 1e-7)
            {
                s_FixedTime += FixedDeltaTime;
                s_InFixed = true;
                try
                {
                    Broadcast(m => m.FixedUpdate);
                    try { PhysicsWorld.Step(FixedDeltaTime); }
                    catch (Exception e) { Debug.LogException(e); }
                    Coroutines.Resume(Coroutines.Phase.FixedUpdate);
                }
                finally { s_InFixed = false; }
            }

            RunPendingStarts();
            Broadcast(m => m.Update);
            s_MainContext.RunPosted();
            Coroutines.Resume(Coroutines.Phase.Update);
            RunPendingStarts();
            Broadcast(m => m.LateUpdate);
            ProcessDestroys();

            Gui.RunFrame(s_Behaviours);
            Coroutines.Resume(Coroutines.Phase.EndOfFrame);
            ProcessDestroys();

            if (s_SceneLoadPending) LoadSceneNow();
            UnityEngine.InputSystem.InputSystem.EndFrame();
            Compact();
            return !QuitRequested;
        }

        /// <summary>
        /// Ends the run as Unity does on quitting: OnApplicationQuit on every script,
        /// Application.quitting, then every object destroyed.
        /// </summary>
        public static void Shutdown()
        {
            QuitRequested = true;
            Broadcast(m => m.OnApplicationQuit, includeInactive: true);
            Application.RaiseQuitting();
            foreach (var go in s_GameObjects.ToArray())
                if (!go.m_Destroyed && go.transform.m_Parent == null) DestroyNow(go);
            PlayerPrefs.Save();
        }

        static void Broadcast(Func<MessageTable, Action<MonoBehaviour>> message, bool includeInactive = false)
        {
            MonoBehaviour[] all = s_Behaviours.ToArray();
            foreach (var mb in all)
            {
                if (mb.m_Destroyed) continue;
                Action<MonoBehaviour> call = message(mb.m_Messages);
                if (call == null) continue;
                if (!includeInactive && (!mb.m_Started || !mb.isActiveAndEnabled)) continue;
                Invoke(mb, call);
            }
        }

        internal static void Invoke(MonoBehaviour mb, Action<MonoBehaviour> call)
        {
            try { call(mb); }
            catch (Exception e) { Debug.LogException(e, mb); }
        }

        static void RunPendingStarts()
        {
            while (s_PendingStart.Count > 0)
            {
                MonoBehaviour[] batch = s_PendingStart.ToArray();
                s_PendingStart.Clear();
                foreach (var mb in batch)
                {
                    if (mb.m_Destroyed || mb.m_Started || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    MessageTable m = mb.m_Messages;
                    if (m.Start != null) Invoke(mb, m.Start);
                    else if (m.StartRoutine != null)
                    {
                        IEnumerator routine = null;
                        try { routine = m.StartRoutine(mb); }
                        catch (Exception e) { Debug.LogException(e, mb); }
                        if (routine != null) Coroutines.Start(mb, routine);
                    }
                }
            }
        }

        // ------------------------------------------------------------ objects

        internal static void Register(GameObject go) => s_GameObjects.Add(go);

        internal static void Unregister(GameObject go) => s_DeadGameObjects++;

        /// <summary>Takes an asset (a prefab) out of the scene.</summary>
        internal static void Forget(GameObject go) => s_GameObjects.Remove(go);

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            for (int i = 0; i < s_GameObjects.Count; i++)
                if (!s_GameObjects[i].m_Destroyed) yield return s_GameObjects[i];
        }

        internal static List<T> FindObjects<T>(bool includeInactive) where T : Object
        {
            var found = new List<T>();
            foreach (var go in s_GameObjects.ToArray())
            {
                if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (go is T asGo) { found.Add(asGo); continue; }
                foreach (var c in go.m_Components)
                    if (c is T t && !c.m_Destroyed) found.Add(t);
            }
            return found;
        }

        static void Compact()
        {
            if (s_DeadGameObjects > 256 && s_DeadGameObjects > s_GameObjects.Count / 4)
            {
                s_GameObjects.RemoveAll(g => g.m_Destroyed);
                s_DeadGameObjects = 0;
            }
            if (s_DeadBehaviours > 64)
            {
                s_Behaviours.RemoveAll(b => b.m_Destroyed);
                s_DeadBehaviours = 0;
            }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go == null) throw new NullReferenceException("The game object is null or destroyed.");
            if (type == typeof(Transform)) return go.transform;
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("Cannot add component of type '" + type.Name + "': it is abstract or not a component.");
                return null;
            }
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                    if (needed != null && !needed.IsAbstract && go.GetComponent(needed) == null)
                        AddComponent(go, needed);

            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = go;
            go.m_Components.Add(c);
            c.OnAttached();
            if (c is MonoBehaviour mb)
            {
                mb.m_Messages = MessageTable.For(type);
                InsertBehaviour(mb);
                if (go.activeInHierarchy) Awaken(mb);
            }
            return c;
        }

        /// <summary>Takes in a script copied by Instantiate; Wake then runs its Awake and OnEnable.</summary>
        internal static void Adopt(MonoBehaviour mb) => InsertBehaviour(mb);
        internal static void Wake(MonoBehaviour mb) => Awaken(mb);

        static void InsertBehaviour(MonoBehaviour mb)
        {
            int order = mb.m_Messages.ExecutionOrder;
            int i = s_Behaviours.Count;
            while (i > 0 && s_Behaviours[i - 1].m_Messages.ExecutionOrder > order) i--;
            s_Behaviours.Insert(i, mb);
        }

        static void Awaken(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                if (mb.m_Messages.Awake != null) Invoke(mb, mb.m_Messages.Awake);
            }
            if (mb.isActiveAndEnabled && !mb.m_OnEnableCalled) Enable(mb);
        }

        static void Enable(MonoBehaviour mb)
        {
            mb.m_OnEnableCalled = true;
            if (mb.m_Messages.OnEnable != null) Invoke(mb, mb.m_Messages.OnEnable);
            if (!mb.m_Started && !mb.m_Destroyed) s_PendingStart.Add(mb);
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_OnEnableCalled) return;
            mb.m_OnEnableCalled = false;
            if (mb.m_Messages.OnDisable != null) Invoke(mb, mb.m_Messages.OnDisable);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b is MonoBehaviour mb && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
            {
                if (mb.m_Enabled) Awaken(mb);
                else Disable(mb);
            }
        }

        /// <summary>The game object became active or inactive in the hierarchy: wake, enable or disable its scripts and those below.</summary>
        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                if (nowActive)
                {
                    if (go.activeInHierarchy) Awaken(mb);
                }
                else
                {
                    Disable(mb);
                    Coroutines.StopAll(mb);
                }
            }
            foreach (var child in go.transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf) ActivationChanged(child.m_GameObject, nowActive);
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (delay > 0f) s_TimedDestroys.Add((obj, s_Time + delay));
            else if (!s_DestroyQueue.Contains(obj)) s_DestroyQueue.Add(obj);
        }

        static void ProcessDestroys()
        {
            for (int i = s_TimedDestroys.Count - 1; i >= 0; i--)
                if (s_TimedDestroys[i].at <= s_Time)
                {
                    if (!s_DestroyQueue.Contains(s_TimedDestroys[i].obj)) s_DestroyQueue.Add(s_TimedDestroys[i].obj);
                    s_TimedDestroys.RemoveAt(i);
                }
            while (s_DestroyQueue.Count > 0)
            {
                Object[] batch = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (var obj in batch) DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go, true);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted; destroy the game object instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    obj.m_Destroyed = true;
                    obj.OnDestroyed();
                    break;
            }
        }

        static void DestroyGameObject(GameObject go, bool detach)
        {
            if (go.m_Destroyed) return;
            if (go.activeInHierarchy) ActivationChanged(go, false);
            foreach (var child in go.transform.m_Children.ToArray())
                DestroyGameObject(child.m_GameObject, false);
            foreach (var c in go.m_Components.ToArray())
                if (!(c is Transform)) DestroyComponent(c);
            if (detach && go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
            go.transform.m_Destroyed = true;
            go.m_Destroyed = true;
            go.OnDestroyed();
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb)
            {
                Disable(mb);
                Coroutines.StopAll(mb);
                if (mb.m_Awoken && mb.m_Messages.OnDestroy != null) Invoke(mb, mb.m_Messages.OnDestroy);
                s_DeadBehaviours++;
            }
            c.m_Destroyed = true;
            c.m_GameObject.m_Components.Remove(c);
            c.OnDestroyed();
        }

        // ------------------------------------------------------------ messages from physics

        internal static void SendToScripts(GameObject go, Func<MessageTable, Action<MonoBehaviour, Collider>> pick, Collider other)
        {
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed && go.activeInHierarchy)
                {
                    var call = pick(mb.m_Messages);
                    if (call == null) continue;
                    try { call(mb, other); }
                    catch (Exception e) { Debug.LogException(e, mb); }
                }
        }

        internal static void SendToScripts(GameObject go, Func<MessageTable, Action<MonoBehaviour, Collision>> pick, Collision collision)
        {
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed && go.activeInHierarchy)
                {
                    var call = pick(mb.m_Messages);
                    if (call == null) continue;
                    try { call(mb, collision); }
                    catch (Exception e) { Debug.LogException(e, mb); }
                }
        }
    }

    /// <summary>
    /// Runs continuations posted from other threads (an awaited web request, say) on the main
    /// thread once a frame, after Update, as Unity's own synchronization context does.
    /// </summary>
    internal sealed class MainThreadContext : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object)> m_Posted = new Queue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (m_Posted) m_Posted.Enqueue((d, state));
        }

        /// <summary>
        /// Send always runs the callback at once on the calling thread, while Unity's context does
        /// that only on the main thread and otherwise queues the callback and waits for it to
        /// finish.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => d(state);

        internal void RunPosted()
        {
            while (true)
            {
                (SendOrPostCallback d, object state) item;
                lock (m_Posted)
                {
                    if (m_Posted.Count == 0) return;
                    item = m_Posted.Dequeue();
                }
                try { item.d(item.state); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}

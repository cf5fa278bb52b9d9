// Stand-in for the Unity engine: UnityEngine.Object, the base of every engine object.
// A destroyed object compares equal to null, as in Unity.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityStandIn;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;

        /// <summary>
        /// Ids count up from 1 and are always positive here. Unity gives objects made at run time
        /// negative ids.
        /// </summary>
        int m_InstanceId = Interlocked.Increment(ref s_NextId);
        string m_Name = "";
        internal bool m_Destroyed;

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value ?? "";

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceId;
        public override int GetHashCode() => m_InstanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        /// <summary>Destroys the object at the end of the frame (or after t seconds of game time).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            Engine.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // The object's root is marked, even when the object has a parent. Unity applies
            // DontDestroyOnLoad only to root game objects and their components, and logs a warning
            // for anything else.
            if (go != null) go.transform.Root.gameObject.m_DontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Cloner.Clone(original, parent, worldPositionStays);

        /// <summary>
        /// The sort mode is ignored, so objects come back in the order the engine lists them. Unity
        /// sorts them by instance id when InstanceID is asked for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            Engine.FindObjects<T>(false).ToArray();

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            Engine.FindObjects<T>(findObjectsInactive == FindObjectsInactive.Include).ToArray();

        public static T FindAnyObjectByType<T>() where T : Object
        {
            List<T> found = Engine.FindObjects<T>(false);
            return found.Count > 0 ? found[0] : null;
        }

        /// <summary>Called when the object is destroyed; components and game objects do more.</summary>
        internal virtual void OnDestroyed() { }

        internal new object MemberwiseClone() => base.MemberwiseClone();

        /// <summary>A copy gets its own instance id.</summary>
        internal void NewIdentity() => m_InstanceId = Interlocked.Increment(ref s_NextId);
    }

    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }
    public enum FindObjectsInactive { Exclude = 0, Include = 1 }
}

// Stand-in for the Unity engine: legacy Animation and Animator, as data. Clips come only from
// Resources, which has none here, so an Animation holds the clips and states it is given.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }

    public sealed class AnimationClip : Object
    {
        public bool legacy { get; set; } = true;
        public float length { get; set; }
    }

    public sealed class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name) { this.clip = clip; this.name = name; }

        internal AnimationClip clip;
        public string name { get; }
        public bool enabled { get; set; }
        public float weight { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length => clip != null ? clip.length : 0f;

        public void AddMixingTransform(Transform mix, bool recursive) { }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> m_States = new List<AnimationState>();

        public bool playAutomatically { get; set; } = true;
        public AnimationCullingType cullingType { get; set; }

        public AnimationState this[string name]
        {
            get
            {
                foreach (var s in m_States) if (s.name == name) return s;
                return null;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            m_States.RemoveAll(s => s.name == newName);
            m_States.Add(new AnimationState(clip, newName));
        }

        public int GetClipCount() => m_States.Count;

        /// <summary>Samples the enabled states into the transforms; with no curves kept, nothing moves.</summary>
        public void Sample() { }

        public IEnumerator GetEnumerator() => m_States.ToArray().GetEnumerator();
    }

    public sealed class Animator : Behaviour { }
}

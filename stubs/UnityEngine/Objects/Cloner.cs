// Stand-in for the Unity engine: Object.Instantiate. A game object is copied with all its
// children and components; references inside the copy to objects of the original are pointed at
// their copies, as Unity does; then the copy's scripts wake. Meshes and materials are copied.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            switch (original)
            {
                case GameObject go:
                    return CloneTree(go, parent, worldPositionStays);
                case Component c:
                    {
                        GameObject copy = CloneTree(c.gameObject, parent, worldPositionStays);
                        int index = c.gameObject.m_Components.IndexOf(c);
                        return copy.m_Components[index];
                    }
                case Mesh mesh:
                    {
                        Mesh copy = mesh.Copy();
                        copy.name = mesh.name + "(Clone)";
                        return copy;
                    }
                case Material material:
                    return new Material(material) { name = material.name + "(Clone)" };
                default:
                    {
                        Object copy = (Object)original.MemberwiseClone();
                        copy.NewIdentity();
                        copy.name = original.name + "(Clone)";
                        return copy;
                    }
            }
        }

        static GameObject CloneTree(GameObject original, Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<Object, Object>();
            var scripts = new List<MonoBehaviour>();
            GameObject root = Copy(original, map, scripts);
            root.name = original.name + "(Clone)";
            foreach (var copy in map.Values)
                if (copy is Component c && !(c is Transform)) Remap(c, map);
            // The copy starts where the original stands in the world, unless it is placed by its
            // local values under the parent.
            if (parent == null || worldPositionStays)
            {
                root.transform.SetPositionAndRotation(original.transform.position, original.transform.rotation);
                root.transform.localScale = original.transform.lossyScale;
            }
            if (parent != null) root.transform.SetParent(parent, worldPositionStays);
            foreach (var mb in scripts)
                if (!mb.m_Destroyed && mb.gameObject.activeInHierarchy) Engine.Wake(mb);
            return root;
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> map, List<MonoBehaviour> scripts)
        {
            var go = new GameObject(original.name);
            go.m_ActiveSelf = original.m_ActiveSelf;
            go.layer = original.layer;
            go.tag = original.tag;
            map[original] = go;
            map[original.transform] = go.transform;
            go.transform.localPosition = original.transform.localPosition;
            go.transform.localRotation = original.transform.localRotation;
            go.transform.localScale = original.transform.localScale;
            foreach (var c in original.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                // MemberwiseClone copies every field, serialized or not, and a list or array field
                // ends up shared by the original and the copy. Unity builds a fresh instance
                // instead: unserialized fields keep their initial values, and serialized
                // collections are copied.
                var copy = (Component)c.MemberwiseClone();
                copy.NewIdentity();
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                map[c] = copy;
                if (copy is MonoBehaviour mb)
                {
                    mb.m_Awoken = false;
                    mb.m_Started = false;
                    mb.m_OnEnableCalled = false;
                    Engine.Adopt(mb);
                    scripts.Add(mb);
                }
                else copy.OnCopied();
            }
            foreach (var child in original.transform.m_Children)
            {
                GameObject childCopy = Copy(child.gameObject, map, scripts);
                childCopy.transform.SetParent(go.transform, false);
            }
            return go;
        }

        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only fields whose declared type is an Object are pointed at copies. Object
                    // references held in arrays or lists still lead to the originals, whereas
                    // Unity remaps those as well.
                    if (!typeof(Object).IsAssignableFrom(f.FieldType) || f.IsInitOnly) continue;
                    if (f.GetValue(c) is Object value && map.TryGetValue(value, out Object copy)) f.SetValue(c, copy);
                }
        }
    }
}

// Stand-in for Unity's Instantiate: copies a GameObject hierarchy and its components, pointing references inside the copy at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Copies a GameObject, or the GameObject holding a given component, together with its
    /// descendants, tags, layers, local transforms and components, and records each
    /// original-to-copy pair in a map. It then points the copies' fields, arrays and lists of
    /// Objects, and serializable entries at the copies. The root is kept inactive while it is
    /// parented and is activated afterwards if the source was active.
    /// </summary>
    static class Prefabs
    {
        internal static GameObject RootOf(Object o)
        {
            return o as GameObject ?? (o is Component ? ((Component)o).gameObject : null);
        }

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            GameObject source = RootOf(original);
            if (source == null)
            {
                Object copy = (Object)CloneShallow(original);
                copy.instanceId = Object.NextId();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CopyHierarchy(source, map);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (pair.Key is Component && !(pair.Key is Transform)) Remap(pair.Value, map);
            }
            bool active = source.activeSelfValue;
            root.activeSelfValue = false;
            if (parent != null) root.transform.SetParent(parent, worldPositionStays);
            if (active) root.SetActive(true);
            return map[original];
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.activeSelfValue = source.activeSelfValue;
            map[source] = copy;
            Transform st = source.transform;
            copy.transform.localPosition = st.localPosition;
            copy.transform.localRotation = st.localRotation;
            copy.transform.localScale = st.localScale;
            map[st] = copy.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component componentCopy = (Component)CloneShallow(c);
                componentCopy.instanceId = Object.NextId();
                componentCopy.AttachTo(copy);
                MonoBehaviour mb = componentCopy as MonoBehaviour;
                if (mb != null)
                {
                    mb.awoken = false;
                    mb.started = false;
                    mb.onEnableCalled = false;
                }
                copy.components.Add(componentCopy);
                map[c] = componentCopy;
            }
            foreach (Transform child in st.children.ToList())
            {
                GameObject childCopy = CopyHierarchy(child.gameObject, map);
                childCopy.transform.parentValue = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        /// <summary>
        /// MemberwiseClone copies every field, so non-serialized fields keep their values and other
        /// references stay shared with the original. Unity copies only serialized fields and leaves
        /// the rest at their defaults.
        /// </summary>
        static object CloneShallow(object o)
        {
            return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);
        }

        static void Remap(object target, Dictionary<Object, Object> map)
        {
            for (Type t = target.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(target);
                    Object o = value as Object;
                    Object mapped;
                    if (o != null && map.TryGetValue(o, out mapped))
                    {
                        f.SetValue(target, mapped);
                        continue;
                    }
                    Array array = value as Array;
                    if (array != null && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()))
                    {
                        Array copy = (Array)array.Clone();
                        for (int i = 0; i < copy.Length; i++)
                        {
                            Object item = copy.GetValue(i) as Object;
                            if (item != null && map.TryGetValue(item, out mapped)) copy.SetValue(mapped, i);
                        }
                        f.SetValue(target, copy);
                        continue;
                    }
                    IList list = value as IList;
                    Type element = list != null && f.FieldType.IsGenericType ? f.FieldType.GetGenericArguments()[0] : null;
                    bool objects = element != null && typeof(Object).IsAssignableFrom(element);
                    // Serialized plain classes, such as a button's EventDelegates, are copied with the component.
                    bool serialized = element != null && element.IsClass && element.IsDefined(typeof(SerializableAttribute), false);
                    if (objects || serialized)
                    {
                        IList copy = (IList)Activator.CreateInstance(f.FieldType);
                        foreach (object item in list)
                        {
                            Object uo = item as Object;
                            if (uo != null && map.TryGetValue(uo, out mapped))
                            {
                                copy.Add(mapped);
                            }
                            else if (serialized && item != null)
                            {
                                object entry = CloneShallow(item);
                                Remap(entry, map);
                                copy.Add(entry);
                            }
                            else
                            {
                                copy.Add(item);
                            }
                        }
                        f.SetValue(target, copy);
                    }
                }
            }
        }
    }
}

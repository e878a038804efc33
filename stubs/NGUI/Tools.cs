// Stand-in for NGUI's helpers (NGUITools, NGUIMath, NGUIText, RealTime, BetterList).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

public static class NGUITools
{
    public static Vector2 screenSize { get { return new Vector2(Screen.width, Screen.height); } }

    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab, parent == null ? null : parent.transform, false);
        Transform t = go.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        if (parent != null) go.layer = parent.layer;
        return go;
    }

    public static T AddMissingComponent<T>(this GameObject go) where T : Component
    {
        T comp = go.GetComponent<T>();
        return comp != null ? comp : go.AddComponent<T>();
    }

    public static void AddWidgetCollider(GameObject go)
    {
        BoxCollider box = AddMissingComponent<BoxCollider>(go);
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(go.transform, go.transform, false, false);
        box.center = b.center;
        box.size = new Vector3(b.size.x, b.size.y, 0f);
    }

    public static void AdjustDepth(GameObject go, int adjustment)
    {
        UIPanel[] panels = go.GetComponentsInChildren<UIPanel>(true);
        if (panels.Length > 0)
        {
            foreach (UIPanel p in panels) p.depth += adjustment;
            return;
        }
        foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true)) w.depth += adjustment;
    }

    /// <summary>
    /// Always calls Object.Destroy, even outside play mode, where NGUI's version uses
    /// DestroyImmediate instead.
    /// </summary>
    public static void Destroy(Object obj)
    {
        GameObject go = obj as GameObject;
        if (go != null) go.transform.SetParent(null);
        Object.Destroy(obj);
    }

    public static void DestroyChildren(this Transform t)
    {
        while (t.childCount > 0)
        {
            Transform child = t.GetChild(0);
            child.SetParent(null);
            Object.Destroy(child.gameObject);
        }
    }

    public static Camera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        IEnumerable<Camera> cameras = Object.FindObjectsOfType<UICamera>().Select(c => c.GetComponent<Camera>())
            .Concat(new[] { Camera.main }).Concat(Camera.allCameras);
        return cameras.FirstOrDefault(c => c != null && (c.cullingMask & mask) != 0);
    }

    internal static T FindInParents<T>(GameObject go) where T : Component
    {
        for (Transform t = go == null ? null : go.transform; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    public static bool GetActive(GameObject go) { return go != null && go.activeInHierarchy; }

    public static bool GetActive(Behaviour mb) { return mb != null && mb.enabled && mb.gameObject.activeInHierarchy; }

    public static GameObject GetRoot(GameObject go)
    {
        Transform t = go.transform;
        while (t.parent != null) t = t.parent;
        return t.gameObject;
    }

    /// <summary>
    /// Plays the clip from an AudioSource on the first UICamera found and gives null when there is
    /// none, whereas NGUI plays it at the scene's AudioListener.
    /// </summary>
    public static AudioSource PlaySound(AudioClip clip)
    {
        UICamera ui = Object.FindObjectOfType<UICamera>();
        if (clip == null || ui == null) return null;
        AudioSource source = AddMissingComponent<AudioSource>(ui.gameObject);
        source.PlayOneShot(clip);
        return source;
    }

    public static void SetActive(GameObject go, bool state)
    {
        if (go != null) go.SetActive(state);
    }
}

public static class NGUIMath
{
    /// <summary>
    /// Closed form 1 − e^(−strength·dt) with dt capped at 1 s, so strength 8 and dt 0.1 give about
    /// 0.55; NGUI instead lerps once per elapsed millisecond by strength·0.001, which comes to
    /// nearly the same factor.
    /// </summary>
    static float SpringFactor(float strength, float deltaTime) { return 1f - (float)Math.Exp(-strength * Math.Min(deltaTime, 1f)); }

    public static float SpringLerp(float from, float to, float strength, float deltaTime)
    {
        return Mathf.Lerp(from, to, SpringFactor(strength, deltaTime));
    }

    public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
    {
        return Vector3.Lerp(from, to, SpringFactor(strength, deltaTime));
    }

    public static Quaternion SpringLerp(Quaternion from, Quaternion to, float strength, float deltaTime)
    {
        return Quaternion.Slerp(from, to, SpringFactor(strength, deltaTime));
    }

    public static Vector3 SpringDampen(ref Vector3 velocity, float strength, float deltaTime)
    {
        float decay = (float)Math.Exp(-strength * Math.Min(deltaTime, 1f));
        Vector3 moved = strength > 0f ? velocity * ((1f - decay) * 60f / strength) : velocity * (deltaTime * 60f);
        velocity = velocity * decay;
        return moved;
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive, bool considerChildren)
    {
        UIWidget[] widgets = considerChildren ? content.GetComponentsInChildren<UIWidget>(considerInactive) : content.GetComponents<UIWidget>();
        bool found = false;
        Bounds b = new Bounds(relativeTo.InverseTransformPoint(content.position), Vector3.zero);
        foreach (UIWidget w in widgets)
        {
            if (!considerInactive && !w.enabled) continue;
            float hw = w.width * 0.5f, hh = w.height * 0.5f;
            Vector3 lo = relativeTo.InverseTransformPoint(w.transform.TransformPoint(new Vector3(-hw, -hh, 0f)));
            Vector3 hi = relativeTo.InverseTransformPoint(w.transform.TransformPoint(new Vector3(hw, hh, 0f)));
            Bounds wb = new Bounds((lo + hi) * 0.5f, Vector3.Max(lo, hi) - Vector3.Min(lo, hi));
            if (found) b.Encapsulate(wb);
            else b = wb;
            found = true;
        }
        return b;
    }
}

public static class NGUIText
{
    static readonly Regex Symbols = new Regex(@"\[(?:[0-9a-fA-F]{6}(?:[0-9a-fA-F]{2})?|-|/?[biusc]|/?su[bp]|/?url(?:=[^\]]*)?)\]");

    public static string StripSymbols(string text) { return text == null ? null : Symbols.Replace(text, ""); }
}

public static class RealTime
{
    public static float time { get { return Time.realtimeSinceStartup; } }
}

public class BetterList<T>
{
    readonly List<T> items = new List<T>();

    public int size { get { return items.Count; } }

    public T this[int i]
    {
        get { return items[i]; }
        set { items[i] = value; }
    }

    public void Add(T item) { items.Add(item); }

    public void RemoveAt(int index) { items.RemoveAt(index); }

    public bool Remove(T item) { return items.Remove(item); }

    public void Sort(Comparison<T> comparer)
    {
        for (int i = 1; i < items.Count; i++)
        {
            T item = items[i];
            int j = i - 1;
            for (; j >= 0 && comparer(items[j], item) > 0; j--) items[j + 1] = items[j];
            items[j + 1] = item;
        }
    }
}

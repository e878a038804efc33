// Stand-in for NGUI's containers (UIGrid, UITable, UIScrollView, UIDragScrollView, UICenterOnChild, SpringPanel, SpringPosition): they arrange and move their children's transforms.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Sorting { None, Alphabetic, Horizontal, Vertical, Custom }

    public Sorting sorting = Sorting.None;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public int maxPerLine;
    public bool hideInactive = true;
    public bool animateSmoothly;
    public Comparison<Transform> onCustomSort;

    bool mReposition;

    public bool repositionNow
    {
        set
        {
            if (!value) return;
            mReposition = true;
            enabled = true;
        }
    }

    void Start()
    {
        bool smooth = animateSmoothly;
        animateSmoothly = false;
        Reposition();
        animateSmoothly = smooth;
        enabled = false;
    }

    void Update()
    {
        if (mReposition) Reposition();
        enabled = false;
    }

    public List<Transform> GetChildList()
    {
        List<Transform> list = new List<Transform>();
        foreach (Transform t in transform)
        {
            if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
        }
        switch (sorting)
        {
            case Sorting.Alphabetic: return list.OrderBy(t => t.name, StringComparer.Ordinal).ToList();
            case Sorting.Horizontal: return list.OrderBy(t => t.localPosition.x).ToList();
            case Sorting.Vertical: return list.OrderBy(t => -t.localPosition.y).ToList();
            case Sorting.Custom:
                if (onCustomSort != null) list.Sort(onCustomSort);
                return list;
            default: return list;
        }
    }

    /// <summary>
    /// Lays cells out left to right from the grid's origin and starts a new row below after every
    /// maxPerLine cells; NGUI's grid also offers column-first arrangement and pivot offsets.
    /// </summary>
    public void Reposition()
    {
        mReposition = false;
        List<Transform> list = GetChildList();
        for (int i = 0; i < list.Count; i++)
        {
            int x = maxPerLine > 0 ? i % maxPerLine : i;
            int y = maxPerLine > 0 ? i / maxPerLine : 0;
            Transform t = list[i];
            Vector3 pos = new Vector3(cellWidth * x, -cellHeight * y, t.localPosition.z);
            if (animateSmoothly) SpringPosition.Begin(t.gameObject, pos, 15f);
            else t.localPosition = pos;
        }
    }
}

public class UITable : MonoBehaviour
{
    bool mReposition;

    public bool repositionNow
    {
        set
        {
            if (!value) return;
            mReposition = true;
            enabled = true;
        }
    }

    void Start()
    {
        Reposition();
        enabled = false;
    }

    void LateUpdate()
    {
        if (mReposition) Reposition();
        enabled = false;
    }

    /// <summary>
    /// Stacks active children downward in one column, placing each by the top-left of its widget
    /// bounds, with none of the padding, columns or sorting that NGUI's table offers.
    /// </summary>
    void Reposition()
    {
        mReposition = false;
        float y = 0f;
        foreach (Transform t in transform)
        {
            if (!t.gameObject.activeSelf) continue;
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t, t, false, true);
            Vector3 scale = t.localScale;
            t.localPosition = new Vector3(-b.min.x * scale.x, y - b.max.y * scale.y, t.localPosition.z);
            y -= b.size.y * scale.y;
        }
    }
}

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
    public delegate void OnDragNotification();

    public enum Movement { Horizontal, Vertical, Unrestricted }

    public enum DragEffect { None, Momentum, MomentumAndSpring }

    public Movement movement = Movement.Horizontal;
    public OnDragNotification onDragStarted;
    public OnDragNotification onStoppedMoving;

    bool mDragStarted;

    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    public Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform, false, true); } }

    public bool canMoveHorizontally { get { return movement != Movement.Vertical; } }

    public bool canMoveVertically { get { return movement != Movement.Horizontal; } }

    public void ResetPosition(bool updateScrollbars = true) { SetDragAmount(0f, 0f, updateScrollbars); }

    /// <summary>
    /// Does nothing here, whereas NGUI's version updates any attached scroll bars.
    /// </summary>
    public void UpdateScrollbars(bool recalculateBounds) { }

    public void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        Bounds b = bounds;
        if (b.min.x == b.max.x || b.min.y == b.max.y) return;
        UIPanel p = panel;
        Vector4 r = p.finalClipRegion;
        Vector2 soft = p.clipping == UIDrawCall.Clipping.SoftClip ? p.clipSoftness : Vector2.zero;
        float left = b.min.x + r.z * 0.5f - soft.x;
        float right = b.max.x - r.z * 0.5f + soft.x;
        float bottom = b.min.y + r.w * 0.5f - soft.y;
        float top = b.max.y - r.w * 0.5f + soft.y;
        float ox = Mathf.Lerp(left, right, x);
        float oy = Mathf.Lerp(top, bottom, y);
        MoveRelative(new Vector3(canMoveHorizontally ? r.x - ox : 0f, canMoveVertically ? r.y - oy : 0f, 0f));
    }

    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        UIPanel p = panel;
        p.clipOffset = new Vector2(p.clipOffset.x - relative.x, p.clipOffset.y - relative.y);
    }

    public void MoveAbsolute(Vector3 absolute)
    {
        MoveRelative(transform.InverseTransformPoint(absolute) - transform.InverseTransformPoint(Vector3.zero));
    }

    public bool RestrictWithinBounds(bool instant)
    {
        Bounds b = bounds;
        Vector3 c = panel.CalculateConstrainOffset(b.min, b.max);
        if (!canMoveHorizontally) c.x = 0f;
        if (!canMoveVertically) c.y = 0f;
        if (c.sqrMagnitude <= 0.1f) return false;
        // Springs whenever instant is false, whereas NGUI's view springs only under the
        // MomentumAndSpring drag effect and otherwise moves at once.
        if (instant) MoveRelative(c);
        else SpringPanel.Begin(gameObject, transform.localPosition + c, 13f);
        return true;
    }

    public void Press(bool pressed)
    {
        if (!enabled) return;
        mDragStarted = false;
        // On release the content snaps inside its bounds at once and onStoppedMoving fires,
        // whereas NGUI's view can coast with momentum and spring back before it stops.
        if (pressed) return;
        RestrictWithinBounds(true);
        if (onStoppedMoving != null) onStoppedMoving();
    }

    public void Drag()
    {
        if (!enabled || UICamera.currentTouch == null) return;
        if (!mDragStarted)
        {
            mDragStarted = true;
            if (onDragStarted != null) onDragStarted();
        }
        // Moves by the raw touch delta, whereas NGUI first projects the touch onto the panel's
        // plane to turn it into a local offset.
        Move(UICamera.currentTouch.delta);
    }

    public void OnPan(Vector2 delta) { Move(delta); }

    void Move(Vector2 delta)
    {
        MoveRelative(new Vector3(canMoveHorizontally ? delta.x : 0f, canMoveVertically ? delta.y : 0f, 0f));
    }
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    void OnPress(bool pressed)
    {
        if (scrollView != null && enabled) scrollView.Press(pressed);
    }

    void OnDrag(Vector2 delta)
    {
        if (scrollView != null && enabled) scrollView.Drag();
    }
}

public class UICenterOnChild : MonoBehaviour
{
    public float springStrength = 8f;
    public SpringPanel.OnFinished onFinished;

    public GameObject centeredObject { get; private set; }

    /// <summary>
    /// Centers only when this is called, whereas NGUI's component also recenters on the nearest
    /// child when a drag ends.
    /// </summary>
    public void CenterOn(Transform target)
    {
        UIScrollView scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
        if (scrollView == null || target == null) return;
        Transform panelTrans = scrollView.transform;
        Vector4 r = scrollView.panel.finalClipRegion;
        Vector3 offset = panelTrans.InverseTransformPoint(target.position) - new Vector3(r.x, r.y, 0f);
        if (!scrollView.canMoveHorizontally) offset.x = 0f;
        if (!scrollView.canMoveVertically) offset.y = 0f;
        offset.z = 0f;
        centeredObject = target.gameObject;
        SpringPanel.Begin(scrollView.gameObject, panelTrans.localPosition - offset, springStrength).onFinished = onFinished;
    }
}

public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public OnFinished onFinished;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = NGUITools.AddMissingComponent<SpringPanel>(go);
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }

    void Update()
    {
        Vector3 before = transform.localPosition;
        Vector3 after = NGUIMath.SpringLerp(before, target, strength, Time.unscaledDeltaTime);
        bool done = (after - target).sqrMagnitude < 0.01f;
        if (done) after = target;
        transform.localPosition = after;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null) panel.clipOffset = new Vector2(panel.clipOffset.x - (after.x - before.x), panel.clipOffset.y - (after.y - before.y));
        if (!done) return;
        enabled = false;
        if (onFinished != null) onFinished();
    }
}

public class SpringPosition : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public bool worldSpace;
    public OnFinished onFinished;

    public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPosition sp = NGUITools.AddMissingComponent<SpringPosition>(go);
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }

    void Update()
    {
        Vector3 current = worldSpace ? transform.position : transform.localPosition;
        Vector3 next = NGUIMath.SpringLerp(current, target, strength, Time.unscaledDeltaTime);
        bool done = (next - target).sqrMagnitude < 0.01f;
        if (done) next = target;
        if (worldSpace) transform.position = next;
        else transform.localPosition = next;
        if (!done) return;
        enabled = false;
        if (onFinished != null) onFinished();
    }
}

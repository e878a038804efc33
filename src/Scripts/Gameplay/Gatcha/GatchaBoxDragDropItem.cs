/*
 * A draggable gacha box that reports to GachaController. While dragging, crossing onto or off its
 * endpos_collider calls OnDragOver or OnDragOut once per change, and a drop there opens the box.
 */
using UnityEngine;

public class GatchaBoxDragDropItem : UIDragDropItem
{
    public bool interactable = true;

    bool over;

    protected override void OnDragDropStart()
    {
        if (!interactable)
        {
            // Clearing mDragging also keeps Update idle while the box can't be used.
            mDragging = false;
            return;
        }
        base.OnDragDropStart();
    }

    public override void Update()
    {
        if (!mDragging)
            return;
        bool nowOver = IsOverEnd(UICamera.hoveredObject);
        if (nowOver != over)
        {
            over = nowOver;
            if (over)
                GachaController.Instance.OnDragOver();
            else
                GachaController.Instance.OnDragOut();
        }
    }

    protected override void OnDragDropRelease(GameObject surface)
    {
        base.OnDragDropRelease(surface);
        // Reset so the next drag starts outside the end.
        over = false;
        if (interactable && IsOverEnd(surface))
            GachaController.Instance.OpenBox();
        else
            GachaController.Instance.OnDragOut();
    }

    static bool IsOverEnd(GameObject surface)
    {
        var end = GachaController.Instance.endpos_collider;
        return surface != null && end != null && surface == end.gameObject;
    }
}

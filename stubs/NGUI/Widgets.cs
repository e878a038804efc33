// Stand-in for NGUI's widgets and panel (UIRect, UIWidget, UILabel, UISprite, UI2DSprite, UITexture, UIAtlas, UIPanel, UIDrawCall, UIRoot): nothing is drawn; they keep the state the game reads back.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }

    /// <summary>
    /// Both overloads do nothing here, whereas NGUI's SetAnchor attaches all four sides of the rect
    /// to the target.
    /// </summary>
    public void SetAnchor(Transform t) { }

    public void SetAnchor(GameObject go) { }
}

public class UIWidget : UIRect
{
    int mWidth = 100;
    int mHeight = 100;

    public Color color { get; set; } = Color.white;
    public int depth { get; set; }

    public override float alpha
    {
        get { return color.a; }
        set { Color c = color; c.a = value; color = c; }
    }

    public virtual int minWidth { get { return 2; } }

    public int width
    {
        get { return mWidth; }
        set { mWidth = Math.Max(value, minWidth); }
    }

    public int height
    {
        get { return mHeight; }
        set { mHeight = Math.Max(value, 2); }
    }
}

public class UIBasicSprite : UIWidget
{
    public enum FillDirection { Horizontal, Vertical, Radial90, Radial180, Radial360 }

    float mFillAmount = 1f;

    public FillDirection fillDirection { get; set; }
    public bool invert { get; set; }

    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = Mathf.Clamp01(value); }
    }
}

public class UISprite : UIBasicSprite
{
    public UIAtlas atlas { get; set; }
    public string spriteName { get; set; }
}

public class UI2DSprite : UIBasicSprite
{
    public Sprite sprite2D { get; set; }
}

public class UITexture : UIBasicSprite
{
    public Texture mainTexture { get; set; }
}

public class UILabel : UIWidget
{
    const float CharWidth = 8f;
    const float LineHeight = 16f;

    string mText = "";

    public string text
    {
        get { return mText; }
        set { mText = value ?? ""; }
    }

    /// <summary>
    /// Estimated from character counts, not from a font: 8 units per character of the longest line
    /// after markup is stripped, and 16 per line, so "[b]Hi\nthere" gives 40 by 32.
    /// </summary>
    public Vector2 printedSize
    {
        get
        {
            string[] lines = NGUIText.StripSymbols(mText).Split('\n');
            int longest = 0;
            foreach (string line in lines) longest = Math.Max(longest, line.Length);
            return new Vector2(longest * CharWidth, lines.Length * LineHeight);
        }
    }
}

public class UIAtlas : MonoBehaviour { }

public class UIDrawCall : MonoBehaviour
{
    public enum Clipping { None = 0, SoftClip = 3 }
}

public class UIRoot : MonoBehaviour { }

public class UIPanel : UIRect
{
    float mAlpha = 1f;

    public int depth { get; set; }
    public UIDrawCall.Clipping clipping { get; set; }
    public Vector2 clipOffset { get; set; }
    public Vector2 clipSoftness { get; set; }
    public Vector4 baseClipRegion { get; set; }
    public bool softBorderPadding { get; set; } = true;

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    public Vector4 finalClipRegion
    {
        get
        {
            Vector4 r = baseClipRegion;
            if (clipping == UIDrawCall.Clipping.None) r = new Vector4(0f, 0f, Screen.width, Screen.height);
            return new Vector4(r.x + clipOffset.x, r.y + clipOffset.y, r.z, r.w);
        }
    }

    public bool IsVisible(UIWidget w)
    {
        if (w == null || !w.enabled || !w.gameObject.activeInHierarchy || w.alpha < 0.001f) return false;
        if (clipping == UIDrawCall.Clipping.None) return true;
        Vector3 p = transform.InverseTransformPoint(w.transform.position);
        Vector4 r = finalClipRegion;
        return Math.Abs(p.x - r.x) <= (r.z + w.width) * 0.5f && Math.Abs(p.y - r.y) <= (r.w + w.height) * 0.5f;
    }

    public bool ConstrainTargetToBounds(Transform target, ref Bounds targetBounds, bool immediate)
    {
        Vector3 offset = CalculateConstrainOffset(targetBounds.min, targetBounds.max);
        if (offset.sqrMagnitude <= 0f) return false;
        if (immediate)
        {
            target.localPosition += offset;
            targetBounds.center += offset;
        }
        else
        {
            SpringPosition.Begin(target.gameObject, target.localPosition + offset, 13f);
        }
        return true;
    }

    internal Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
    {
        Vector4 r = finalClipRegion;
        Vector2 soft = clipping == UIDrawCall.Clipping.SoftClip ? clipSoftness : Vector2.zero;
        float hw = r.z * 0.5f - soft.x, hh = r.w * 0.5f - soft.y;
        return new Vector3(ConstrainOffset(min.x, max.x, r.x - hw, r.x + hw), ConstrainOffset(min.y, max.y, r.y - hh, r.y + hh), 0f);
    }

    static float ConstrainOffset(float min, float max, float regionMin, float regionMax)
    {
        bool fits = max - min <= regionMax - regionMin;
        if (fits ? min < regionMin : min > regionMin) return regionMin - min;
        if (fits ? max > regionMax : max < regionMax) return regionMax - max;
        return 0f;
    }
}

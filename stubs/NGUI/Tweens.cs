// Stand-in for NGUI's tweens (UITweener, TweenAlpha, TweenPosition, TweenScale, UIPlayTween): a tween moves its value with Time each Update and then runs its onFinished list.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public float delay;
    public float duration = 1f;
    public int tweenGroup;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    bool mStarted;
    float mStartTime;
    float mFactor;
    float mDirection = 1f;

    public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp01(value); } }

    protected abstract void OnUpdate(float factor);

    void Start() { Update(); }

    /// <summary>
    /// Always runs once on unscaled time: there is no ignoreTimeScale switch and no Loop or
    /// PingPong style as in NGUI.
    /// </summary>
    void Update()
    {
        float delta = Time.unscaledDeltaTime;
        float time = Time.unscaledTime;
        if (!mStarted)
        {
            delta = 0f;
            mStarted = true;
            mStartTime = time + delay;
        }
        if (time < mStartTime) return;
        mFactor += duration > 0f ? mDirection * delta / duration : mDirection;
        bool finished = mDirection > 0f ? mFactor >= 1f : mFactor <= 0f;
        mFactor = Mathf.Clamp01(mFactor);
        Sample(mFactor, finished);
        if (!finished) return;
        enabled = false;
        EventDelegate.Execute(onFinished);
    }

    /// <summary>
    /// Applies the factor linearly and drops isFinished, whereas NGUI's Sample first eases it
    /// through the animation curve and method and passes isFinished on to OnUpdate.
    /// </summary>
    public void Sample(float factor, bool isFinished) { OnUpdate(Mathf.Clamp01(factor)); }

    public void Play(bool forward)
    {
        mDirection = forward ? 1f : -1f;
        if (!enabled)
        {
            enabled = true;
            mStarted = false;
        }
        Update();
    }

    public void PlayForward() { Play(true); }

    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = mDirection < 0f ? 1f : 0f;
        Sample(mFactor, false);
    }

    internal static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = NGUITools.AddMissingComponent<T>(go);
        comp.mStarted = false;
        comp.mFactor = 0f;
        comp.mDirection = 1f;
        comp.duration = duration;
        comp.enabled = true;
        return comp;
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    float mValue = 1f;

    float value
    {
        get
        {
            UIRect rect = Target();
            return rect != null ? rect.alpha : mValue;
        }
        set
        {
            UIRect rect = Target();
            if (rect != null) rect.alpha = value;
            mValue = value;
        }
    }

    UIRect Target() { return GetComponent<UIRect>() ?? GetComponentInChildren<UIRect>(true); }

    protected override void OnUpdate(float factor) { value = Mathf.Lerp(from, to, factor); }

    public void SetStartToCurrentValue() { from = value; }

    public void SetEndToCurrentValue() { to = value; }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha comp = Begin<TweenAlpha>(go, duration);
        comp.from = comp.value;
        comp.to = alpha;
        if (duration <= 0f)
        {
            comp.value = alpha;
            comp.enabled = false;
        }
        return comp;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;
    public bool worldSpace;
    public bool endOffset;

    Vector3 value
    {
        get { return worldSpace ? transform.position : transform.localPosition; }
        set
        {
            if (worldSpace) transform.position = value;
            else transform.localPosition = value;
        }
    }

    protected override void OnUpdate(float factor) { value = Vector3.Lerp(from, endOffset ? from + to : to, factor); }

    public void SetStartToCurrentValue() { from = value; }

    public void SetEndToCurrentValue() { to = endOffset ? value - from : value; }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    Vector3 value
    {
        get { return transform.localScale; }
        set { transform.localScale = value; }
    }

    protected override void OnUpdate(float factor) { value = Vector3.Lerp(from, to, factor); }

    public void SetStartToCurrentValue() { from = value; }

    public void SetEndToCurrentValue() { to = value; }
}

public class UIPlayTween : MonoBehaviour
{
    public GameObject tweenTarget;
    public int tweenGroup;
    public bool includeChildren;

    public void Play(bool forward)
    {
        GameObject go = tweenTarget != null ? tweenTarget : gameObject;
        if (!go.activeInHierarchy) return;
        UITweener[] tweens = includeChildren ? go.GetComponentsInChildren<UITweener>(true) : go.GetComponents<UITweener>();
        foreach (UITweener tw in tweens)
        {
            if (tw.tweenGroup == tweenGroup) tw.Play(forward);
        }
    }
}

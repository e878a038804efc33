// Stand-in for NGUI's input side (UICamera, UIButtonColor, UIButton, UIButtonScale, UIEventListener, UIDragDropItem): events reach handlers as messages sent to the GameObject.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public enum ClickNotification { None, Always, BasedOnDelta }

    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 delta;
        public GameObject current;
        public ClickNotification clickNotification = ClickNotification.Always;
    }

    public static Camera currentCamera;
    public static MouseOrTouch currentTouch;
    public static int currentTouchID = -1;
    public static List<MouseOrTouch> activeTouches = new List<MouseOrTouch>();
    public static GameObject hoveredObject;
    public static GameObject selectedObject;
    public static GameObject fallThrough;
    public static Vector2 lastEventPosition;
    public static int dragCount;

    /// <summary>
    /// NGUI finds the touched object by raycasting real input; here the caller names it, and it
    /// gets OnPress true, OnPress false and OnClick at once, with no drag, hover or click
    /// threshold.
    /// </summary>
    public static void Click(GameObject go, Vector2 screenPosition = default(Vector2))
    {
        GameObject target = go != null ? go : fallThrough;
        if (target == null || !target.activeInHierarchy) return;
        UICamera ui = FindObjectOfType<UICamera>();
        currentCamera = ui != null ? ui.GetComponent<Camera>() : Camera.main;
        lastEventPosition = screenPosition;
        currentTouchID = -1;
        currentTouch = new MouseOrTouch { pos = screenPosition, current = target };
        activeTouches.Add(currentTouch);
        hoveredObject = target;
        target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        activeTouches.Remove(currentTouch);
        currentTouch = null;
    }
}

public class UIButtonColor : MonoBehaviour
{
    public enum State { Normal, Hover, Pressed, Disabled }

    public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
    public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
    public Color disabledColor = Color.grey;

    State mState;
    bool mInit;
    Color mDefaultColor;
    UIWidget mWidget;

    public State state
    {
        get { return mState; }
        set { SetState(value, false); }
    }

    public Color defaultColor
    {
        get { Init(); return mDefaultColor; }
        set { Init(); mDefaultColor = value; }
    }

    void Init()
    {
        if (mInit) return;
        mInit = true;
        mWidget = GetComponent<UIWidget>();
        mDefaultColor = mWidget != null ? mWidget.color : Color.white;
    }

    public void SetState(State state, bool instant)
    {
        Init();
        mState = state;
        UpdateColor(instant);
    }

    /// <summary>
    /// The instant flag is ignored and colors change at once, whereas NGUI tweens them unless
    /// instant is set.
    /// </summary>
    public void UpdateColor(bool instant)
    {
        Init();
        if (mWidget == null) return;
        switch (mState)
        {
            case State.Hover: mWidget.color = hover; break;
            case State.Pressed: mWidget.color = pressed; break;
            case State.Disabled: mWidget.color = disabledColor; break;
            default: mWidget.color = mDefaultColor; break;
        }
    }

    void OnPress(bool isPressed)
    {
        if (enabled && mState != State.Disabled) SetState(isPressed ? State.Pressed : State.Normal, false);
    }
}

public class UIButton : UIButtonColor
{
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    public bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider c = GetComponent<Collider>();
            return c != null && c.enabled;
        }
        set
        {
            if (isEnabled == value) return;
            Collider c = GetComponent<Collider>();
            if (c != null) c.enabled = value;
            SetState(value ? State.Normal : State.Disabled, false);
        }
    }

    void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        EventDelegate.Execute(onClick);
        current = null;
    }
}

public class UIButtonScale : MonoBehaviour
{
    /// <summary>
    /// Uses the same pressed scale as NGUI's default, but applies it at once and has no hover
    /// scale.
    /// </summary>
    static readonly Vector3 Pressed = new Vector3(1.05f, 1.05f, 1.05f);

    Vector3 mScale;
    bool mPressed;

    void OnPress(bool isPressed)
    {
        if (!enabled || mPressed == isPressed) return;
        if (isPressed) mScale = transform.localScale;
        transform.localScale = isPressed ? Vector3.Scale(mScale, Pressed) : mScale;
        mPressed = isPressed;
    }
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    /// <summary>
    /// Only clicks are relayed, whereas NGUI's listener also offers press, hover, drag and other
    /// callbacks.
    /// </summary>
    public VoidDelegate onClick;

    void OnClick()
    {
        if (onClick != null) onClick(gameObject);
    }

    public static UIEventListener Get(GameObject go) { return NGUITools.AddMissingComponent<UIEventListener>(go); }
}

public class UIDragDropItem : MonoBehaviour
{
    protected bool mDragging;

    Vector3 mStartPosition;

    protected virtual void Awake() { }

    public virtual void Update() { }

    void OnDragStart()
    {
        if (!enabled || mDragging) return;
        mDragging = true;
        OnDragDropStart();
    }

    void OnDrag(Vector2 delta)
    {
        if (mDragging) transform.localPosition += (Vector3)delta;
    }

    void OnDragEnd()
    {
        if (mDragging) OnDragDropRelease(UICamera.hoveredObject);
    }

    protected virtual void OnDragDropStart() { mStartPosition = transform.localPosition; }

    /// <summary>
    /// Always returns the item to its start position, whereas NGUI's item can instead move into a
    /// drag-drop container on the released surface.
    /// </summary>
    protected virtual void OnDragDropRelease(GameObject surface)
    {
        mDragging = false;
        transform.localPosition = mStartPosition;
    }
}

/*
 * Sets an NGUI scroll view's drag amount to a fixed edge, corner or centre, or to the drag amount
 * it had on Awake. This happens at whichever of Awake, OnEnable and Start the when mask includes.
 */
using UnityEngine;
using InGame.Utils;
using Lanes;

public class ForceScroll : MonoBehaviour
{
    /// <summary>
    /// Left and Right choose the horizontal end and Top and Bottom the vertical one, with a missing
    /// axis meaning the middle. InitPosition only applies when it is the sole flag, because Scroll
    /// tests it with equality.
    /// </summary>
    [System.Flags] public enum Position {
        Center = 0x0, Left = 0x1, Right = 0x2, Top = 0x4, Bottom = 0x8,
        TopLeft = Top|Left, TopRight = Top|Right, BottomLeft = Bottom|Left, BottomRight = Bottom|Right,
        InitPosition = 0x10
    }
    public UIScrollView scroll;
    [BitMask]
    public UnityEnableEvent when = UnityEnableEvent.Awake | UnityEnableEvent.OnEnable;
    public Position position = Position.Bottom;
    public bool spring = true;
    public bool noSpringOnAwake = true;
    [ReadOnly]
    private Vector2 initDragAmount = Vector2.zero;

    void Reset() { if(!scroll) scroll = GetComponent<UIScrollView>() ?? GetComponentInChildren<UIScrollView>(); }
    public Vector2 InitDragAmount { get { return initDragAmount; } set { initDragAmount = value; } }
    void OnEnable () {
        if((when & UnityEnableEvent.OnEnable) != 0)
            Scroll();
	}
	void Awake () {
        // The starting drag amount is read before any scroll so that InitPosition can restore it.
        // The Awake scroll springs only when spring is on and noSpringOnAwake is off.
        if(scroll) scroll.GetDragAmount(out initDragAmount.x, out initDragAmount.y);
        if ((when & UnityEnableEvent.Awake) != 0)
            Scroll(spring && !noSpringOnAwake);
	}
	void Start () {
        if ((when & UnityEnableEvent.Start) != 0)
            Scroll();
	}
    /// <summary>
    /// Maps a position to a drag amount of 0..1 on one axis: Left or Top gives 0, Right or Bottom
    /// gives 1, and anything else gives 0.5. E.g. BottomRight gives (1, 1) and Center gives (0.5,
    /// 0.5); if both ends of an axis are set, Left or Top wins.
    /// </summary>
    static float Coord(bool isHorizontal, Position position) {
        if(isHorizontal)
            return (position & Position.Left) != 0 ? 0f : (position & Position.Right) != 0 ? 1f : 0.5f;
        return (position & Position.Top) != 0 ? 0f : (position & Position.Bottom) != 0 ? 1f : 0.5f;
    }
    /// <summary>
    /// A null spring falls back to the component's spring field.
    /// </summary>
    public void Scroll(bool? spring = null, bool updateScrollBars = false) {
        if(scroll) scroll.SetDragAmount(
            position == Position.InitPosition ? initDragAmount.x : Coord(true, position),
            position == Position.InitPosition ? initDragAmount.y : Coord(false, position),
            updateScrollBars, spring ?? this.spring);
    }
    [ContextMenu("Execute")]
    public void RunScroll() { Scroll(); }
};

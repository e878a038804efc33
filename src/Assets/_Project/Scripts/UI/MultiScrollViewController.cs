/*
 * Splits the drags and pans that MultiScrollView broadcasts between one horizontal scroll view and
 * a vertical scroll view. The vertical view is taken from whichever grid cell is centred in the
 * horizontal view, and it is chosen again on each press. During a gesture, two flags lock in the
 * first axis that dominates a drag or pan, and only release clears them.
 */
using Common;
using System.Collections.Generic;
using UnityEngine;

public class MultiScrollViewController : MonoBehaviour {
  public UIScrollView HorizontalScrollView;
  UIScrollView VerticalScrollView;

  public UIGrid grid;

  bool startDragHorizontal = false;
  bool startDragVertical = false;

  void OnEnable() {
    Messenger<Vector2>.AddListener(MessengerEventsEnum.MULTISCROLL_DRAG, OnDrag);
    Messenger<bool>.AddListener(MessengerEventsEnum.MULTISCROLL_PRESS, OnPress);
  }

  void OnDisable() {
    Messenger<bool>.RemoveListener(MessengerEventsEnum.MULTISCROLL_PRESS, OnPress);
    Messenger<Vector2>.RemoveListener(MessengerEventsEnum.MULTISCROLL_DRAG, OnDrag);
  }

  void OnPress(bool pressed) {
    getVerticalScrollView();

    if (HorizontalScrollView && enabled && NGUITools.GetActive(gameObject))
      HorizontalScrollView.Press(pressed);

    if (VerticalScrollView && enabled && NGUITools.GetActive(gameObject))
      VerticalScrollView.Press(pressed);

    // Release ends the gesture, so the next drag may lock onto either axis again.
    if (!pressed) {
      startDragHorizontal = false;
      startDragVertical = false;
    }
  }

  /// <summary>
  /// Replaces VerticalScrollView only when the computed index falls inside the grid's children;
  /// otherwise the previous view is kept.
  /// </summary>
  void getVerticalScrollView() {
    List<Transform> contentObjects = grid.GetChildList();

    int centerContainer = getCenteredContainer(contentObjects.Count);

    if (centerContainer < contentObjects.Count)
      VerticalScrollView = contentObjects[centerContainer].GetComponentInChildren<UIScrollView>();
  }

  /// <summary>
  /// The axis with the larger magnitude claims the drag: a delta of (5, 2) sets
  /// startDragHorizontal, and a later (1, 6) is not passed to the vertical view until release.
  /// Equal magnitudes move neither view.
  /// </summary>
  void OnDrag(Vector2 delta) {
    if (HorizontalScrollView && NGUITools.GetActive(this) && Mathf.Abs(delta.x) > Mathf.Abs(delta.y) && !startDragVertical) {

      startDragHorizontal = true;

      HorizontalScrollView.Drag();

    }

    if (VerticalScrollView && NGUITools.GetActive(this) && Mathf.Abs(delta.x) < Mathf.Abs(delta.y) && !startDragHorizontal) {

      startDragVertical = true;

      VerticalScrollView.Drag();
    }
  }

  void OnScroll(float delta) {
  }

  /// <summary>
  /// Applies the same axis locking as OnDrag to pan deltas and passes the delta on to the chosen
  /// view.
  /// </summary>
  public void OnPan(Vector2 delta) {
    if (HorizontalScrollView && NGUITools.GetActive(this) && Mathf.Abs(delta.x) > Mathf.Abs(delta.y) && !startDragVertical) {

      startDragHorizontal = true;

      HorizontalScrollView.OnPan(delta);
    }

    if (VerticalScrollView && NGUITools.GetActive(this) && Mathf.Abs(delta.x) < Mathf.Abs(delta.y) && !startDragHorizontal) {
      startDragVertical = true;
      VerticalScrollView.OnPan(delta);
    }
  }

  /// <summary>
  /// Methods that calculate the visible container
  /// </summary>
  /// <param name="numContainers">Number of containers that are within the grid container</param>
  public int getCenteredContainer(int numContainers) {
    // Treats the grid as a row of equal cells centred on zero, divides the start edge minus the
    // panel clip offset by the cell width, and truncates toward zero. With 3 cells 100 wide the
    // start is -150, so a clip offset of 50 gives (-150 - 50) / 100 = -2, returned as 2.
    float containerWidth = grid.GetComponent<UIGrid>().cellWidth;
    float start_offset = -(numContainers * containerWidth) / 2;
    float containerOffsetX = HorizontalScrollView.GetComponent<UIPanel>().clipOffset.x;

    int result = (int)((start_offset - containerOffsetX) / containerWidth);

    return Mathf.Abs(result);
  }
}

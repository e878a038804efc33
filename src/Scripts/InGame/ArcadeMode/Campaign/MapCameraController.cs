/*
 * Moves the campaign map camera along a waypoint path, using a scroll value from 0 to 1 for the
 * position and a second path for the point it looks at. Drag, wheel and press input arrive through
 * UIScrollView-style methods and build up momentum and wheel scroll. LateUpdate turns these into
 * movement, decays them, and pulls the camera back inside the spring limits near either end,
 * through the MapCameraSpring added in Awake or by snapping. The static Instance lets other
 * scripts center the camera on a mission.
 */
using InGame.Utils;
using SWS;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class MapCameraController : MonoBehaviour {
  [Lanes.Comment("Name of the objects containing the waypoint path")]
  public string positionsWP = "camera_map";
  public string lookAtsWP = "camera_map_lookat";
  [Lanes.Comment("UIScrollView-like interface")]
  public UIScrollView.DragEffect dragEffect = UIScrollView.DragEffect.MomentumAndSpring;
  public float scrollWheelFactor = 0.25f;
  public float momentumAmount = 35f;
  public float dampenStrength = 9f;
  [Lanes.Comment("Percentage of scroll per second")]
  [Range(0f, 1f)]
  public float scrollSpeed = 0.01f; //% / sec, pathlength/sec

  /// <summary>
  /// Stays 1 until GetPoints finds the position path.
  /// </summary>
  private float pathLength = 1f;

  [Range(0f, 0.1f)]
  public float springLimitDown = 0.005f;
  [Range(0f, 0.1f)]
  public float springLimitUp = 0.005f;
  [Range(0f, 1f)]
  public float initialScroll;
  [Range(0f, 1f)]
  public float currentScroll;
  private float momentum;
  /// <summary>
  /// Wheel accumulator: reset when the wheel changes direction and eased back to zero in
  /// LateUpdate.
  /// </summary>
  private float scroll;
  /// <summary>
  /// LateUpdate does nothing until input sets this, and clears it once all motion has stopped.
  /// </summary>
  private bool shouldMove;
  private bool pressed;
  private Vector3[] points, pointLookAt;
  private MapCameraSpring springer;

  public static MapCameraController Instance { get; private set; }

  /// <summary>
  /// Scroll moved per unit of drag, scaled by path length; scrollSpeed 0.01 on a path 50 long gives
  /// 0.0002. A zero length falls back to the raw speed.
  /// </summary>
  public float finalScrollSpeed {
    get { return pathLength != 0 ? scrollSpeed / pathLength : scrollSpeed; }//patch no punto 0
  }

  #region Editing (Gizmos, etc.)
  private static Color gizmoColorCamPos = Color.yellow;
  private static Color gizmoColorLimits = new Color(1f, 1f, 0f, 0.5f);
  public void OnDrawGizmos() {
    DrawManyGizmos(currentScroll.AsSingleElement(), gizmoColorCamPos);
    DrawManyGizmos(springLimitDown.AsSingleElement().Concat((1f - springLimitUp).AsSingleElement()), gizmoColorLimits, 0.2f);
  }

  /// <summary>
  /// Reloads the paths only for drawing, then restores the cached arrays.
  /// </summary>
  public void DrawManyGizmos(IEnumerable<float> scrolls, Color color, float sphereSize = 0.4f) {
    var oldPoints = points;
    var oldPointLookAt = pointLookAt;
    GetPoints();
    if(points != null && points.Length != 0) {
      foreach(float scroll in scrolls) {
        var point = GetPoint(scroll);
        Gizmos.color = color;
        Gizmos.DrawWireSphere(point, sphereSize);
        if(pointLookAt != null && pointLookAt.Length != 0) {
          //Draw camera target position
          var lookAt = GetLookAt(scroll);
          Gizmos.DrawLine(point, lookAt);
          Gizmos.DrawWireSphere(lookAt, sphereSize);
        }
      }
    }
    points = oldPoints;
    pointLookAt = oldPointLookAt;
  }

  public void OnValidate() {
    if(isActiveAndEnabled) {
      var oldPoints = points;
      var oldPointLookAt = pointLookAt;
      GetPoints();
      ApplyScroll();
      points = oldPoints;
      pointLookAt = oldPointLookAt;
    }
  }

  public void GetPointsRightNow(out Vector3[] outPositions, out Vector3[] outLookAts) {
    var oldPoints = points;
    var oldPointLookAt = pointLookAt;
    GetPoints();
    outPositions = points;
    outLookAts = pointLookAt;
    points = oldPoints;
    pointLookAt = oldPointLookAt;
  }
  #endregion

  #region Initialization
  private void Awake() {
    Instance = this;
    GetPoints();
    currentScroll = initialScroll;
    transform.position = GetPoint(initialScroll);
    springer = gameObject.AddMissingComponent<MapCameraSpring>();
  }

  /// <summary>
  /// Pads each path by repeating its first and last points, so A, B, C becomes A, A, B, C, C. A
  /// missing manager or child path leaves the cached arrays as they were.
  /// </summary>
  private void GetPoints() {
    var WPman = GameObject.FindGameObjectWithTag("WaypointManager");
    if(!WPman) { return; }

    var wm = WPman.GetComponent<WaypointManager>();

    var posWPManager = wm.transform.Find(positionsWP);
    if(posWPManager) {
      var posAllPoints = posWPManager.GetComponent<PathManager>().GetPathPoints(false);
      points = posAllPoints[0].AsSingleElement().Concat(posAllPoints).Concat(posAllPoints[posAllPoints.Length - 1].AsSingleElement()).ToArray();
      pathLength = WaypointManager.GetPathLength(points);
    }

    var looksWPManager = wm.transform.Find(lookAtsWP);
    if(looksWPManager) {
      var looksAll = looksWPManager.GetComponent<PathManager>().GetPathPoints(false);
      pointLookAt = looksAll[0].AsSingleElement().Concat(looksAll).Concat(looksAll[looksAll.Length - 1].AsSingleElement()).ToArray();
    }
  }

  public Vector3 GetPoint(float p) {
    return WaypointManager.GetPoint(points, Mathf.Clamp01(p));
  }

  public Vector3 GetLookAt(float p) {
    return WaypointManager.GetPoint(pointLookAt, Mathf.Clamp01(p));
  }
  #endregion

  #region UIScrollView-like interface
  public void OnScroll(float delta) {
    if(isActiveAndEnabled && scrollWheelFactor != 0f) {
      shouldMove = true;
      // Mathf.Sign gives 1 for zero, so a first negative delta also resets; scroll 0.5 followed by
      // delta -1 gives -0.25 with the default factor.
      if(Mathf.Sign(scroll) != Mathf.Sign(delta)) { scroll = 0f; }
      scroll += delta * scrollWheelFactor;
      if(springer) {
        // User input overrides any centering in progress.
        springer.StopSpringing();
      }
    }
  }

  public void OnClick() {
  }

  public void OnDrag(Vector2 delta) {
    if(isActiveAndEnabled) {
      var deltaY = delta.y;
      if(dragEffect == UIScrollView.DragEffect.None)
        momentum = 0f;
      else
        momentum = Mathf.Lerp(momentum, momentum + deltaY * (0.01f * momentumAmount), 0.67f);
      Scroll(deltaY);
    }
  }
  #endregion

  #region Internal UIScrollView-like methods
  internal void OnPress(bool isDown, int clickedButton = -1) {
    if(isActiveAndEnabled) {
      shouldMove = true;
      pressed = isDown;
      if(isDown) {
        momentum = 0f;
        if(springer) { springer.StopSpringing(); }
        // -1, the default, matches no slot's non-negative number, so revealed slots hide.
        Messenger<int>.Broadcast(MessengerEventsEnum.CAMPAIGN_MAP_PRESSED, clickedButton);
      }
    }
  }

  private void ApplyScroll() {
    currentScroll = Mathf.Clamp01(currentScroll);
    transform.position = GetPoint(currentScroll);
    if(pointLookAt != null && pointLookAt.Length > 0) {
      transform.LookAt(GetLookAt(currentScroll), Vector3.up);
    }
  }

  private void LateUpdate() {
    if(!shouldMove) { return; }
    var dt = Time.deltaTime;

    // Idle scrolling
    if(!pressed) {

      // Beyond a limit the camera springs or snaps back before any momentum is applied.
      if(currentScroll < springLimitDown || currentScroll > 1f - springLimitUp) {
        float targetScroll = currentScroll < springLimitDown ? springLimitDown : (1f - springLimitUp);

        if(dragEffect == UIScrollView.DragEffect.MomentumAndSpring && springer) {
          springer.SpringToTarget(targetScroll);
        } else {
          SetScrollAmount(targetScroll);
        }
      } else if(Mathf.Abs(momentum) > 0.0001f || Mathf.Abs(scroll) > 0.0001f) {
        // Wheel scroll eats into momentum, then the wheel value eases to zero and the damped
        // momentum gives this frame's move.
        momentum -= Mathf.Sign(momentum) * scroll * 0.05f;
        scroll = NGUIMath.SpringLerp(scroll, 0f, 20f, dt);
        var delta = MathUtils.SpringDampen(ref momentum, dampenStrength, dt);
        Scroll(delta);
      } else {
        scroll = 0f; momentum = 0f;
        var springPanel = GetComponent<SpringPanel>();
        // Stays awake while an enabled SpringPanel is still moving the view.
        if(springPanel != null && springPanel.enabled) { return; }
        shouldMove = false;
      }

    } else {
      // While pressed, movement comes from OnDrag directly; here wheel input is dropped and
      // momentum only decays.
      scroll = 0f;
      MathUtils.SpringDampen(ref momentum, dampenStrength, dt);
    }
  }

  private void Scroll(float delta) {
    // Subtracts, so a positive drag delta lowers the scroll: delta 10 at 0.0002 moves it by 0.002.
    currentScroll -= delta * finalScrollSpeed;
    ApplyScroll();
  }

  public void CenterOnMission(int mission) {
    CenterOnMission(mission, false);
  }

  public void CenterOnMission(int mission, bool immediate) {
    if(springer) {
      springer.CenterOnMission(mission, immediate);
    }
  }

  public void CenterOnMission(int mission, float strength) {
    if(springer) {
      var oldStrength = springer.strength;
      springer.strength = strength;
      springer.CenterOnMission(mission);
      springer.strength = oldStrength;
    }
  }

  /// <summary>
  /// Clears momentum and wheel scroll so leftover input does not move the camera away from the set
  /// position.
  /// </summary>
  public void SetScrollAmount(float scroll) {
    momentum = 0f;
    this.scroll = 0f;
    currentScroll = scroll;
    ApplyScroll();
  }
  #endregion
}

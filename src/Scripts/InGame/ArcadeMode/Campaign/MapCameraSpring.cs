/*
 * Eases the map camera's scroll toward a target in each LateUpdate, writing it back through
 * MapCameraController.SetScrollAmount. The target is either a spring limit from the controller or
 * the scroll amount stored for a mission. A campaign button click centers on that mission.
 * Springing ends within threshold of the target, runs onFinished, and can be cancelled by user
 * input through StopSpringing.
 */
using System.Collections.Generic;

using UnityEngine;

[ExecuteInEditMode]
public class MapCameraSpring : MonoBehaviour {

  #region UIScrollView-like interface
  [Lanes.Comment("SpringPanel-like interface")]
  public float threshold = 0.0001f;
  public float strength = 5f;

  [HideInInspector]
  public List<EventDelegate> onFinished;
  #endregion

  #region Campaign-specific interface
  /// <summary>
  /// Scroll value for each mission, indexed by mission number.
  /// </summary>
  public List<float> scrollAmounts = new List<float>();
  #endregion

  // ------------------------------------------------------------------

  #region Base functionality
  private MapCameraController camController;

  public void Awake() {
    camController = GetComponent<MapCameraController>();
  }

  public bool isSpringing { get { return springTarget.HasValue; } }
  private float? springTarget;

  private void OnEnable() {
    Messenger<int>.AddListener(MessengerEventsEnum.CAMPAIGN_BUTTON_CLICKED, CenterOnMission);
  }
  private void OnDisable() {
    Messenger<int>.RemoveListener(MessengerEventsEnum.CAMPAIGN_BUTTON_CLICKED, CenterOnMission);
  }

  public void CenterOnMission(int nMission) {
    CenterOnMission(nMission, false);
  }

  public void CenterOnMission(int nMission, bool immediate) {
    // Negative missions are ignored and large ones use the last entry; with five entries, mission
    // 7 uses index 4.
    if(nMission >= 0 && scrollAmounts.Count > 0) {
      //Clamp between first and last amounts
      nMission = Mathf.Max(0, Mathf.Min(nMission, scrollAmounts.Count - 1));

      if(immediate && camController) {
        springTarget = null;
        camController.SetScrollAmount(scrollAmounts[nMission]);
      } else {
        springTarget = scrollAmounts[nMission];
      }
    }
  }
  #endregion

  private void LateUpdate() {
    if(springTarget.HasValue && camController) {
      bool finishedSpring = false;

      var dt = Time.deltaTime;
      float originalScroll = camController.currentScroll;
      float scroll = NGUIMath.SpringLerp(originalScroll, springTarget.Value, strength, dt);
      // The last step snaps to the target so the spring ends rather than creeping.
      if(Mathf.Abs(scroll - springTarget.Value) < threshold) {
        scroll = springTarget.Value;
        finishedSpring = true;
      }

      // SetScrollAmount also clears the controller's momentum, so springing overrides leftover
      // drag.
      camController.SetScrollAmount(scroll);

      if(finishedSpring) {
        if(onFinished != null) EventDelegate.Execute(onFinished);
        springTarget = null;
      }
    }
  }

  public void StopSpringing() {
    springTarget = null;
  }

  public void SpringToTarget(float p) {
    springTarget = p;
  }
}

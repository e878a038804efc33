/*
 * Rebroadcasts press and drag events through the messenger, disabling its own box collider during
 * a drag and re-enabling it on release.
 */
using Common;
using UnityEngine;

public class MultiScrollView : MonoBehaviour {
  void OnPress(bool pressed) {
    Messenger<bool>.Broadcast(MessengerEventsEnum.MULTISCROLL_PRESS, pressed);

    if (!pressed) {
      this.GetComponent<BoxCollider>().enabled = true;
    }
  }

  void OnDrag(Vector2 delta) {
    this.GetComponent<BoxCollider>().enabled = false;
    Messenger<Vector2>.Broadcast(MessengerEventsEnum.MULTISCROLL_DRAG, delta);
  }
}

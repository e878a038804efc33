/*
 * Flashes a blood overlay on the HUD when the player's invoker loses health: each frame the health
 * is compared with the last value seen, a drop starts the effect, and the overlay's alpha follows
 * the curve from time zero until the curve's last key.
 */
using UnityEngine;

public class BloodInHud : MonoBehaviour {
  private float lastInvokerHealth;
  public GameObject blood;
  public AnimationCurve curve;

  void Update()
  {
    Common.Simulation sim = GameManager.Instance.GetSimulation();
    if (sim == null)
      return;

    Common.GameObject invoker = GameManager.Instance.GetPlayerInvoker();
    if (invoker != null && lastInvokerHealth != invoker.health) {
      if (lastInvokerHealth > invoker.health)
        DoBloodEffect();
      lastInvokerHealth = invoker.health;
    }

    if (doingBloodEffect) {
      delta += Time.deltaTime;
      blood.GetComponent<UIWidget>().alpha = curve.Evaluate(delta);
      if (curve.length == 0 || delta >= curve[curve.length - 1].time) {
        blood.SetActive(false);
        doingBloodEffect = false;
      }
    }
  }
  float delta;
  bool doingBloodEffect;

  private void DoBloodEffect() {
    // A hit while the effect is still running does not restart it.
    if (doingBloodEffect)
      return;

    delta = 0;
    blood.SetActive(true);
    blood.GetComponent<UIWidget>().alpha = 0.0f;
    doingBloodEffect = true;
  }
}

using Common;
using System.Collections;
using UnityEngine;

//
// Behaviour executed on hud invoker bars, attached to the object as components
//
public class Hud_InvokerHealth : MonoBehaviour
{
    public HealthBar healthBar;
    public ShieldBar shieldBar;

    public bool isPlayer = true;

    //
    // Built-in Methods
    //
    void Start()
    {
        StartCoroutine(SetModel());
    }

    private IEnumerator SetModel()
    {
        // Polls once per frame until the GameManager singleton exists, so these bars can start
        // before it is created.
        while (GameManager.Instance == null) {
            yield return null;
        }

        Common.GameObject model = (isPlayer ? GameManager.Instance.GetPlayerInvoker() : GameManager.Instance.GetEnemyInvoker());
        healthBar.Initialize(model);
        shieldBar.Initialize(model);
    }
}

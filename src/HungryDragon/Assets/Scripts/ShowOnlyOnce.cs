/*
 * The static flag is shared by all instances, so only the first to start stays active.
 */
using UnityEngine;

public class ShowOnlyOnce : MonoBehaviour {

    private static bool shown;

    void Start() {
        if (shown) {
            gameObject.SetActive(false);
        }
        shown = true;
    }

    void Update() {
    }
}

/*
 * Adds a RageGroup and pulses its opacity between 0.25 and 0.75, repeating about every 1.57
 * seconds.
 */
using UnityEngine;

public class LanesFaderTutorial : MonoBehaviour{
    private RageGroup rageGroup;

    void Awake()
    {
        rageGroup = gameObject.AddComponent<RageGroup>();
        rageGroup.OpacityMult = 0f;
    }

    void Update()
    {
        rageGroup.OpacityMult = 0.25f + 0.5f * Mathf.Abs(Mathf.Sin(Time.timeSinceLevelLoad * 2));
    }
}

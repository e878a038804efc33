/*
 * Moves local position from where it was in Awake to `to` along curve, starting delay seconds
 * after enable and lasting duration seconds. Each enable restarts from that start.
 */
using UnityEngine;

public class MoveLocalPosition : MonoBehaviour
{
    private Vector3 from;
    public Vector3 to;
    public float duration;
    public float delay;
    private float time;
    public AnimationCurve curve = AnimationCurve.Linear(0,0,1,1);

    void Awake()
    {
        from = transform.localPosition;
    }

    [ContextMenu("Reset")]
    void OnEnable()
    {
        time = 0;
        transform.localPosition = from;
    }

    // Update is called once per frame
    void Update()
    {
        // Example: delay 1 and duration 2 at time 2 evaluate the curve at 0.5. Before the delay
        // the clamp holds it at from.
        transform.localPosition = Vector3.Lerp(from, to, curve.Evaluate(Mathf.Clamp01((time - delay) / duration)));
        time += Time.deltaTime;
    }
}

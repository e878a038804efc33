/*
 * Moves a spawned projectile each frame toward a character or a fixed lane position and triggers
 * an impact component when it arrives. ProjectileData carries the speed from the event parameters
 * plus either a target object or a lane and x position. Setup must be called to enable the
 * controller, and later Setup calls queue extra legs that run one after another. While the target
 * lives its hit point is remembered, so a projectile whose target dies finishes its flight to that
 * last point.
 */
using UnityEngine;
using System.Collections.Generic;
using Common;
using GameObject = UnityEngine.GameObject;

internal class ProjectileData
{
    public float speed;
    public GameObject origin;
    public GameObject target;
    public Common.GameObject gameTarget;
    public int lane;
	public float posx;
    /// <summary>
    /// True when flying to a lane position with no character; such projectiles never switch to the
    /// dead-target path.
    /// </summary>
    public bool deliberateOrphan;
    public Vector3 targetPos;

    public ProjectileData(ViewEventArgs args, GameObject origin, GameObject target, Common.GameObject gameTarget)
    {
        this.speed = args.parameters["speed"];
        this.origin = origin;
        this.lane = gameTarget.lane;
		this.posx = gameTarget.posx;
        this.target = target;
        this.gameTarget = gameTarget;
        this.deliberateOrphan = false;
        this.targetPos = target.transform.position;
    }

    /// <summary>
    /// Lane-position constructor; targetPos keeps its default zero vector.
    /// </summary>
    public ProjectileData(ViewEventArgs args, GameObject origin, int lane, float posx)
    {
        this.speed = args.parameters["speed"];
        this.origin = origin;
        this.lane = lane;
		this.posx = posx;
        this.target = null;
        this.gameTarget = null;
        this.deliberateOrphan = true;
    }

}

internal class ProjectileController : MonoBehaviour
{
    private List<ProjectileData> chainData;
    internal ProjectileData data;
    private Vector3 initialPos;
    private float maxDistance;
    private bool started;
    private Vector3 deadTargetPos;
    private bool gotoDeadTargetPos;

    /// <summary>
    /// Starts disabled so Update, which reads data, does not run before Setup assigns it.
    /// </summary>
    public ProjectileController()
    {
        enabled = false;
    }

    void Start()
    {
        started = true;
    }

    void Update()
    {
        Vector3 targetHitPos = GetTargetHitPos();
        Vector3 currentDelta;

        // On the first frame after the target dies or is destroyed (Unity null), the projectile
        // switches to the remembered hit point; that frame skips the arrival checks.
        if (!gotoDeadTargetPos && !data.deliberateOrphan && IsOrphan())
        {
            gotoDeadTargetPos = true;
            Vector3 directionDeadTarget = deadTargetPos - transform.position;
            currentDelta = directionDeadTarget.normalized * Mathf.Abs(data.speed) * Time.deltaTime;
        }
        else
        {
            Vector3 direction = targetHitPos - transform.position;

            currentDelta = direction.normalized * Mathf.Abs(data.speed) * Time.deltaTime;

            // Arrives when within about 0.71 units (squared distance 0.5), or when this frame's
            // step would overshoot, in which case the step is cut to land exactly on the target.
            // Example: speed 20 over 0.05 s is a step of 1, so a target 0.8 away is reached by
            // snapping.
            if (direction.sqrMagnitude < 0.5f)
            {
                StartDestroy();
            }
            else if (currentDelta.sqrMagnitude > direction.sqrMagnitude)
            {
                currentDelta = direction;
                StartDestroy();
            }
            else
            {
                // Range cap: travelling farther than one lane length from where Setup last ran
                // also ends the leg.
                Vector3 delta = transform.position - initialPos;
                if (delta.sqrMagnitude > maxDistance * maxDistance)
                {
                    StartDestroy();
                }
            }
        }

        Vector3 newPosition = transform.position + currentDelta;
        transform.LookAt(newPosition);

        // Only a live target refreshes the fallback point, so it freezes at the last position
        // seen.
        if (!IsOrphan())
        {
            deadTargetPos = targetHitPos;
        }

        transform.position = newPosition;
    }

    bool IsOrphan()
    {
        return data.target == null || data.gameTarget.health <= 0;
    }

    /// <summary>
    /// Pops the next queued leg: data is cleared first so that Setup takes the leg as current
    /// rather than queuing it again. With nothing queued, the impact component is added if missing
    /// and triggered.
    /// </summary>
    private void StartDestroy()
    {
        if (chainData != null && chainData.Count > 0)
        {
            data = null;
            Setup(chainData[0]);
            chainData.RemoveAt(0);
        }
        else
        {
            NGUITools.AddMissingComponent<InGame.View.AutoDestroyOnProjectileImpact>(gameObject).OnImpact();
        }
    }

    /// <summary>
    /// Order matters: once on the dead-target path that point wins; then lane positions; an orphan
    /// without the flag aims one lane length straight ahead; otherwise the target's hit anchor, or
    /// its transform when it has none.
    /// </summary>
    private Vector3 GetTargetHitPos()
    {
        Globals globals = GameManager.Instance.Globals;

        if (gotoDeadTargetPos)
        {
            return deadTargetPos;
        }
        
		if (data.deliberateOrphan)
        {
            return CoreGame.GameUtils.GetPosition(globals, data.posx, data.lane);
        }
        if (IsOrphan())
        {
            return transform.position + transform.forward * globals.laneLength;
        }

        CharacterEffects ce = data.target.GetComponent<CharacterEffects>();
        return ce != null && ce.anchorTargetHit != null ? ce.anchorTargetHit.position : data.target.transform.position;
    }

    /// <summary>
    /// Each call enables the controller and resets the range start to the current position and the
    /// range to one lane length.
    /// </summary>
    public void Setup(ProjectileData data)
    {
        if (!started)
        {
            Start();
        }
        if (this.data == null)
        {
            this.data = data;
        }
        else
        {
            if (chainData == null)
            {
                chainData = new List<ProjectileData>();
            }
            chainData.Add(data);
        }

		if (data.target && data.gameTarget.health > 0)
        {
            CharacterEffects ce = data.target.GetComponent<CharacterEffects>();
            deadTargetPos = ce != null && ce.anchorTargetHit != null ? ce.anchorTargetHit.position : data.target.transform.position;
        }
        else
		{
			deadTargetPos = CoreGame.GameUtils.GetPosition(GameManager.Instance.Globals, data.posx, data.lane);
        }
            enabled = true;
            initialPos = transform.position;
            maxDistance = GameManager.Instance.Globals.laneLength;
    }
}

/*
 * Spawns heal particles and moves particle effects along a lane. When a unit is deployed with a
 * matching power type, Heal spawns two HealProjectile copies at the target's lane position that
 * travel in opposite directions. Both HealProjectile and MoveAlongLane advance a lane coordinate
 * each frame and end once its normalized position leaves the open range 0 to 1.
 */
using Common;
using InGame.Utils;
using UnityEngine;
using GameObject = UnityEngine.GameObject;

public class Heal : MonoBehaviour {

    public GameObject healParticle;
    public float speed;

    /// <summary>
    /// Numbered in parallel with Common.PowerType for the integer comparison in OnViewDeploy, plus
    /// Both.
    /// </summary>
    public enum PowerType
    {
        None,
        Active,
        Automatic,
        Both
    }

    public PowerType powerType = PowerType.Active;

    public void OnViewDeploy(ViewEventArgs args)
    {
        // Matches when the numeric values are equal, or for Both when the incoming power is
        // anything other than None.
        if ((int)args.powerType == (int)powerType || args.powerType != Common.PowerType.None && powerType == PowerType.Both)
        {
            var globals = GameManager.Instance.Globals;
            var pos = CoreGame.GameUtils.GetPosition(globals, args.target.posx, args.target.lane);

            var go = Instantiate(healParticle, pos, Quaternion.identity) as GameObject;
            var proj = go.AddMissingComponent<HealProjectile>();
            go.name = "HealProjectile (L) from " + gameObject.name;
            // The left copy gets the negated speed, so it moves toward lower lane coordinates.
            proj.speed = -speed;
            proj.posx = args.target.posx;
            proj.lane = args.target.lane;
            proj.globals = globals;

            var go2 = Instantiate(healParticle, pos, Quaternion.identity) as GameObject;
            var proj2 = go2.AddMissingComponent<HealProjectile>();
            go2.name = "HealProjectile (R) from " + gameObject.name;
            proj2.speed = speed;
            proj2.posx = args.target.posx;
            proj2.lane = args.target.lane;
            proj2.globals = globals;
        }
    }
}

public class HealProjectile : MonoBehaviour
{
    public float speed;
    public float posx;
    public int lane;

    internal Globals globals;

    private void Update()
    {
        posx += speed * Time.deltaTime;
        gameObject.transform.position = CoreGame.GameUtils.GetPosition(globals, posx, lane);

        var normalPos = Common.GameUtils.GetNormalizedPosition(globals, posx);
        // The projectile is destroyed once it reaches or passes either end of the lane.
        if (normalPos <= 0 || normalPos >= 1)
            Destroy(gameObject);
    }
}

public class MoveAlongLane : MonoBehaviour
{
    private Globals globals;
    public float speed;
    public int lane;

    public float position;

    private bool finished;

    private void Start()
    {
        globals = GameManager.Instance.Globals;
        // Calling Update here places the object on the lane before its first rendered frame.
        Update();
    }

    private void Update()
    {
        if (finished)
        {
            // After emission stops, the object is kept until its remaining particles die out.
            if (!GetComponent<ParticleSystem>().IsAlive())
                Destroy(gameObject);
            return;
        }

        position += speed * Time.deltaTime;
        transform.position = CoreGame.GameUtils.GetPosition(globals, position, lane) + new Vector3(0, 0.25f, 0);

        var normalPos = Common.GameUtils.GetNormalizedPosition(globals, position);
        if (normalPos <= 0 || normalPos >= 1)
        {
            GetComponent<ParticleSystem>().Stop();
            finished = true;
        }
        
        // A point just behind along the direction of travel gives the heading; the angle from
        // Vector3.back plus 90 degrees is converted to radians and mirrored by the sign of speed.
        Vector3 posA = CoreGame.GameUtils.GetPosition(globals, position - Mathf.Sign(speed)*0.01f, lane);
        float angle = (0.017453292f) * (Vector3.Angle(Vector3.back, posA - transform.position) + 90);
        GetComponent<ParticleSystem>().startRotation = angle*Mathf.Sign(speed);
    }
}

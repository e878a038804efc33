/*
 * Shows where the local player's unit's active powerup will land and whom it will hit. It places
 * instantiated hint visuals (projectors and SVG controllers) at the unit, at an area ahead of it,
 * on chosen targets or at a computed destination, and it highlights predicted target units through
 * MinionView or TowerView. Init builds the visuals from hintsTypes, StartHint makes this viewer
 * the single current one held in a static field, and LateUpdate recomputes color, size, position
 * and rotation each frame only while current. EndHint or DisableAnyHint hides everything and
 * clears highlights. Several BestTarget hints are paired with targets by nearest distance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Common;
using System.Linq;
using System;
using Messages;
using CoreGame;
using GameObject = UnityEngine.GameObject;

public class HintViewer : MonoBehaviour
{
    /// <summary>
    /// Added to the y of hint positions and of look-at points, so visuals sit slightly above the
    /// ground.
    /// </summary>
    private const float VERTICAL_OFFSET = 0.3f;
    /// <summary>
    /// Stiffness passed to NGUIMath.SpringLerp for hint positions; larger values reach the goal in
    /// fewer frames.
    /// </summary>
    private const float LERP_STRENGTH = 20.0f;
    /// <summary>
    /// Same stiffness as above, applied to the yaw angle in InterpolatedAngleRotation.
    /// </summary>
    private const float LERP_ROTATE_STRENGTH = 20.0f;

    /// <summary>
    /// The only viewer whose LateUpdate does any work. StartHint sets it, and EndHint or
    /// DisableAnyHint clears it.
    /// </summary>
    private static HintViewer currentHintViewer;
    /// <summary>
    /// Shared by all viewers and assigned through SetSpotlight. Its SpotlightController is switched
    /// on by EnableSpotlight and off by DisableAnyHint.
    /// </summary>
    private static Projector spotlightProjector;

    /// <summary>
    /// One instantiated hint visual, with its behaviour flags copied from a HintData entry when it
    /// is built.
    /// </summary>
    private class HintBase
    {
        public HintSvgController svgController;
        public Projector projector;
        public GameObject visualObj;
        public HintBaseType hintBaseType;
        public bool lookAtTarget;
        public bool correctZ;
        public bool useManaColor;
        public bool freezeDuringPowerup;
        public bool closestMultipleBestTarget;
        public float defaultRadius;
        /// <summary>
        /// The projector's orthographic size at creation, or 1 when there is no projector. Radius
        /// values are divided by it when sizing the projector.
        /// </summary>
        public float originalRadius;

        public HintBase(GameObject visualObj, HintBaseType hintBaseType, UnitType unitType, HintData data)
        {
            this.visualObj = visualObj;
            this.hintBaseType = hintBaseType;

            lookAtTarget = data.lookAtTarget;
            correctZ = data.correctZIfNoTarget;
            defaultRadius = data.defaultRadius;
            useManaColor = data.useManaColor;
            freezeDuringPowerup = data.freezeDuringPowerup;
            closestMultipleBestTarget = data.closestMultipleBestTarget;

            // Inactive children are included because CreateHint deactivates the visual before this
            // constructor runs, so a plain search could miss the projector.
            var projectors = visualObj.GetComponentsInChildren<Projector>(true);
            projector = projectors.Count() > 0 ? projectors[0] : null;

            if (projector)
            {
                // Each hint gets its own material copy, so the per-frame color assignment in
                // LateUpdate tints only this hint.
                projector.material = Instantiate(projector.material) as Material;
                originalRadius = projector.orthographicSize;
            }
            else
            {
                originalRadius = 1.0f;
            }

            svgController = visualObj.GetComponent<HintSvgController>();
            if (svgController)
            {
                svgController.unitType = unitType;
            }
        }
    }

    /// <summary>
    /// Chooses which branch of LateUpdate positions and sizes a hint.
    /// </summary>
    public enum HintBaseType
    {
        Self,
        Area,
        AreaInOtherLane,
        BestTarget,
        BestTargetAndProjectileArea,
        Destination
    }

    /// <summary>
    /// Chooses which units LateUpdate highlights while ShowTargets is true.
    /// </summary>
    public enum HintTargetBehavior
    {
        None,
        Targets,
        ProjectileTargets,
        Self,
        TargetsOnDestination,
        BestTarget,
        WorstTarget,
    }

    /// <summary>
    /// Inspector-editable settings for one hint; Init turns each entry into a HintBase.
    /// </summary>
    [Serializable]
    public class HintData
    {
        public string imageName;
        public HintBaseType type;
        [Tooltip("Radius of the hint (0 = use area of attack or keep prefab defaults)")]
        public float defaultRadius;
        public bool lookAtTarget = true;
        [Tooltip("When not locked in a target, and in same lane, set z to unit's z")]
        public bool correctZIfNoTarget = true;
        [Tooltip("Use mana charge color")]
        public bool useManaColor = true;
        [Tooltip("Do not update position while powerup is deploying")]
        public bool freezeDuringPowerup = true;
        [Tooltip("Make multiple BestTarget or BestTargetProjectile go to their closest target instead of their order")]
        public bool closestMultipleBestTarget = true;
    }

    /// <summary>
    /// Read by other viewers when this unit's object is their target: their projector size is
    /// raised to at least this value.
    /// </summary>
    [Tooltip("Set a minimum hint radius for when this unit is targetted")]
    public float minimumTargettedRadius;

    public HintTargetBehavior hintTargetBehavior = HintTargetBehavior.Targets;

    /// <summary>
    /// When false, LateUpdate un-highlights every unit it has highlighted before.
    /// </summary>
    public bool ShowTargets { get; set; }

    Common.GameObject model;
    /// <summary>
    /// Compared with the powerup component's Depth to decide whether the actual deploy targets or
    /// predicted ones are used.
    /// </summary>
    private int powerupChainNumber; // Only valid for powerups
    List<HintBase> hintBases = new List<HintBase>();
    /// <summary>
    /// Units currently highlighted by this viewer, kept so they can be reset once they drop out of
    /// the prediction or the hint ends.
    /// </summary>
    List<Common.GameObject> curTargets = new List<Common.GameObject>();
    /// <summary>
    /// Cleared and refilled every LateUpdate with the BestTarget hints that wait for nearest-target
    /// pairing.
    /// </summary>
    List<MultipleBestTarget> multipleBestTargets = new List<MultipleBestTarget>();
    public HintData[] hintsTypes;

    /// <summary>
    /// Computed in LateUpdate and also passed to the highlighted units in SetTargetState.
    /// </summary>
    private Color hintColor;

    /// <summary>
    /// While true, positions and rotations jump straight to their goals instead of springing there.
    /// OnEnable and StartHint set it, and the end of LateUpdate clears it.
    /// </summary>
    private bool justEnabled;

    /// <summary>
    /// A proposed pairing of a hint with a target and their squared xz distance;
    /// MoveMultipleBestTargets accepts proposals in ascending distance.
    /// </summary>
    private struct DesireMove
    {
        public MultipleBestTarget hint;
        public Target target;
        public float sqrMagnitude;

        public DesireMove(MultipleBestTarget hint, Target target, float sqrMagnitude)
        {
            this.hint = hint;
            this.target = target;
            this.sqrMagnitude = sqrMagnitude;
        }
    }

    /// <summary>
    /// Lets FindClosest measure distances between hints and targets in the ground (x, z) plane.
    /// </summary>
    private interface WithPosition2D
    {

        Vector2 Position2D { get; }
    }

    /// <summary>
    /// A BestTarget hint's computed goal, held until pairing. Its Position2D is where the visual is
    /// now, not newPos, so pairing favours targets near each hint's current spot.
    /// </summary>
    private class MultipleBestTarget : WithPosition2D
    {
        internal HintBase hint;
        internal GameObject targetGO;
        internal Vector3 newPos;
        internal float radius;
        internal bool found;

        internal MultipleBestTarget(HintBase hint, GameObject targetGO, Vector3 newPos, float radius,  bool found)
        {
            this.hint = hint;
            this.targetGO = targetGO;
            this.newPos = newPos;
            this.radius = radius;
            this.found = found;
        }

        public Vector2 Position2D
        {
            get {
                Vector3 newPos = this.hint.visualObj.transform.position;
                return new Vector2(newPos.x, this.hint.visualObj.transform.position.z);
            }
        }
    }

    /// <summary>
    /// A candidate goal for a hint; its Position2D comes from the goal position newPos.
    /// </summary>
    private class Target: WithPosition2D
    {
        internal Vector3 newPos;
        internal GameObject targetGO;

        internal Target(Vector3 newPos, GameObject targetGO)
        {
            this.newPos = newPos;
            this.targetGO = targetGO;
        }

        public Vector2 Position2D
        {
            get { return new Vector2(this.newPos.x, this.newPos.z); }
        }
    }

    public void Start()
    {
        var conn = GetComponent<ModelConnection>();
        if (conn)
        {
            powerupChainNumber = conn.powerupChainNumber;
        }
    }


    /// <summary>
    /// The projector is dereferenced at once, so a null argument is not accepted; it starts
    /// disabled.
    /// </summary>
    public static void SetSpotlight(Projector projector)
    {
        spotlightProjector = projector;
        spotlightProjector.enabled = false;
    }

    public static void EnableSpotlight(GameObject targetObj, Color color)
    {
        if (spotlightProjector)
        {
            var controller = spotlightProjector.GetComponent<SpotlightController>();
            if (controller)
            {
                controller.EnableSpotlight(targetObj, color);
            }
        }
    }

    /// <summary>
    /// Ends whatever viewer is current and turns off the shared spotlight.
    /// </summary>
    public static void DisableAnyHint()
    {
        if (currentHintViewer)
        {
            currentHintViewer.EndHint();
        }

        currentHintViewer = null;

        if (spotlightProjector)
        {
            var controller = spotlightProjector.GetComponent<SpotlightController>();
            if (controller)
            {
                controller.DisableSpotlight();
            }
        }
    }


    /// <summary>
    /// Hints are built only for a Unit owned by the local player invoker. The Count == 0 check
    /// stops repeated Init calls from creating duplicate visuals. For any other model, EndHint
    /// hides the visuals and clears highlights.
    /// </summary>
    public void Init(Common.GameObject model)
    {
        this.model = model;

        var displayHint = false;
        if (model != null && model.type == Common.GameObjectType.Unit && model.owner == GameManager.Instance.GetPlayerInvoker().owner)
        {
            displayHint = true;
            if (hintsTypes != null && hintBases.Count == 0)
            {
                foreach (HintData h in hintsTypes)
                {
                    // "selected" is the prefab CreateHint falls back to when imageName does not
                    // load.
                    var hint = CreateHint(h, "selected");
                    if (hint != null)
                        hintBases.Add(hint);
                }
            }
        }

        if (!displayHint)
        {
            EndHint();
        }
    }

    /// <summary>
    /// The visuals were instantiated without a parent, so they are destroyed here explicitly rather
    /// than with this object.
    /// </summary>
    void OnDestroy()
    {
        foreach (HintBase h in hintBases)
        {
            Destroy(h.visualObj);
        }
    }

    private void OnEnable()
    {
        justEnabled = true;
    }

    /// <summary>
    /// Per-frame update: picks targets and color, positions every hint, pairs the deferred
    /// BestTarget hints, then refreshes unit highlights.
    /// </summary>
    private void LateUpdate()
    {
        if (currentHintViewer != this)
        {
            return;
        }

        var gm = GameManager.Instance;

        var mana = gm.GetPlayerMana();
        var pmana = gm.GetPowerupMana(model.unitType);

        var actions = model.PowerupComponent;
        var curPowerup = actions.GetActivePowerup();

        // While this chain depth's powerup is launching, the real deploy targets are used.
        // Otherwise targets are predicted from the unit's current posx, lane and speed.
        var deployTargets = actions.Launching && actions.Depth == powerupChainNumber
            ? actions.GetDeployTargets()
            : actions.PredictDeployTargets(PowerType.Active, powerupChainNumber, model.posx, model.lane, model.Stats.speed, false);

        // Priority: no targets, then cooldown, then full charge when mana has reached the powerup
        // cost. Otherwise the charging gradient is sampled at mana / pmana.
        hintColor = !deployTargets.Any()
            ? ViewEffectsData.ColorData.HintNoTargetsColor
            : actions.GetCooldown() > 0
                ? ViewEffectsData.ColorData.HintCooldownColor
                : mana >= pmana
                    ? ViewEffectsData.ColorData.HintChargedColor
                    : ViewEffectsData.ColorData.HintChargingColor.Evaluate(mana / pmana);

        // Counts the BestTarget-type hints seen so far, so each one takes the next deploy target
        // in order.
        var targetNum = 0;
        multipleBestTargets.Clear();

        foreach (HintBase hint in hintBases)
        {
            var color = !hint.useManaColor
                ? ViewEffectsData.ColorData.HintDefaultColor
                : hintColor;

            if (hint.svgController)
                hint.svgController.SetColor(color);

            if (hint.projector)
            {
                hint.projector.material.color = color;
            }

            var elasticTarget = (curPowerup.influence.flags & InfluenceFlags.ElasticTarget) != 0;

            // Skipping leaves last frame's position and rotation untouched. It happens when the
            // hint freezes during powerups, the unit is halting on its Active powerup, and the
            // target is not elastic or is not launching.
            if (hint.freezeDuringPowerup && actions.Halting && ((!elasticTarget || !actions.Launching) && actions.CurrentPowerup == PowerType.Active))
            {
                // Dont backup position (and not backup rotation)
                continue;
            }

            switch (hint.hintBaseType)
            {
                case HintBaseType.Self:
                    {
                        // A Self hint sits on this unit's transform, raised by VERTICAL_OFFSET; it
                        // assumes the hint has a projector.
                        var modelPos = this.transform.position;
                        modelPos.y += VERTICAL_OFFSET;
                        hint.visualObj.transform.position = modelPos;

                        if (hint.defaultRadius > 0.0f)
                        {
                            hint.projector.orthographicSize = hint.defaultRadius / hint.originalRadius;
                        }
                        else
                        {
                            hint.projector.orthographicSize = hint.originalRadius;
                        }

                        // Faces the first deploy target's scene object. With no target, or when
                        // lookAtTarget is off, LookAtFrom returns the default facing.
                        var target = deployTargets != null && deployTargets.Any() ? deployTargets.First() : null;
                        var targetGO = target != null ? CoreGame.GameUtils.FindUnityGameObject(target.gameObjectId) : null;
                        var lookAtRot = LookAtFrom(hint.lookAtTarget ? this.gameObject : null, targetGO);
                        hint.visualObj.transform.rotation = !justEnabled
                            ? InterpolatedAngleRotation(hint, lookAtRot)
                            : lookAtRot;

                        // Do not update the position
                        // Instead we should restore the position of the gameObject to the current position
                        hint.visualObj.transform.position = modelPos;
                    }
                    break;

                case HintBaseType.Area:
                    SetupArea(hint, model.lane, curPowerup, deployTargets, elasticTarget);
                    break;

                case HintBaseType.AreaInOtherLane:
                    // Flips between the two lanes: 0 becomes 1, and 1 becomes 0.
                    SetupArea(hint, (model.lane + 1) % 2, curPowerup, deployTargets, elasticTarget);
                    break;

                case HintBaseType.BestTarget:
                    {
                        // Gets the targetNum-th deploy target's position, or a fallback point
                        // ahead of the unit with found set to false.
                        var posHint = TargetPosition(hint, targetNum, curPowerup, deployTargets, out var pos, out var targetLane, out var targetGO, out var found);
                        var radius = curPowerup.influence.radius;
                        if (!hint.closestMultipleBestTarget)
                        {
                            MoveHint(hint, targetGO, posHint, radius);
                        }
                        else
                        {
                            // Positioning is deferred to the pairing step after the loop.
                            multipleBestTargets.Add(new MultipleBestTarget(hint, targetGO, posHint, radius, found));
                        }
                    }
                    ++targetNum;
                    break;

                case HintBaseType.BestTargetAndProjectileArea:
                    {
                        var posHint = TargetPosition(hint, targetNum, curPowerup, deployTargets, out var pos, out var targetLane, out var targetGO, out var found);
                        var distProjectile = curPowerup.projectile_influence != null ? curPowerup.projectile_influence.distance : 0.0f;
                        var radiusProjectile = curPowerup.projectile_influence != null ? curPowerup.projectile_influence.radius : 0.0f;
                        // Only x is replaced, with the point distProjectile further along the
                        // unit's speed direction from the target. For example, with SpeedFactor 1,
                        // target posx 10 and distance 2, the hint's x comes from posx 12 in the
                        // target's lane.
                        if (curPowerup.projectile_influence != null && distProjectile != 0.0f)
                        {
                            var newpos = CoreGame.GameUtils.GetPosition(gm.Globals, pos + Common.GameUtils.SpeedFactor(this.model) * distProjectile, targetLane);
                            posHint.x = newpos.x;
                        }

                        if (!hint.closestMultipleBestTarget)
                        {
                            MoveHint(hint, targetGO, posHint, radiusProjectile);
                        }
                        else
                        {
                            multipleBestTargets.Add(new MultipleBestTarget(hint, targetGO, posHint, radiusProjectile, found));
                        }
                    }
                    ++targetNum;
                    break;

                case HintBaseType.Destination:
                    {
                        // The destination comes from the powerup's parsed parameters and is then
                        // pushed influence.distance further along the unit's speed factor.
                        var destParameters = Common.ContentParser.ParseDestinationParameters(curPowerup.parameters);
                        var destination = Common.DestinationUtils.CalculateDestination(gm.Globals, destParameters, this.model);
                        var dist = curPowerup.influence.distance;
                        var newPos = CoreGame.GameUtils.GetPosition(gm.Globals, destination.posx + Common.GameUtils.SpeedFactor(this.model) * dist, destination.lane);
                        if (destination.lane == this.model.lane && hint.correctZ)
                            newPos.z = this.transform.position.z;

                        var radius = curPowerup.influence.radius;
                        if (hint.defaultRadius > 0.0f)
                        {
                            hint.projector.orthographicSize = hint.defaultRadius / hint.originalRadius;
                        }
                        else if (radius > 0.0f)
                        {
                            hint.projector.orthographicSize = radius / hint.originalRadius;
                        }
                        else
                        {
                            hint.projector.orthographicSize = hint.originalRadius;
                        }

                        hint.visualObj.transform.position = !justEnabled
                            ? NGUIMath.SpringLerp(hint.visualObj.transform.position, newPos, LERP_STRENGTH, Time.deltaTime)
                            : newPos;
                    }
                    break;
            }
        }
        // If any hint found a target, the pairing removes matched entries from this same list, so
        // the entries left afterwards are the unmatched ones, and they are hidden. If none found a
        // target, only the first hint stays visible.
        if(multipleBestTargets.Count > 0)
        {
            if (multipleBestTargets.Any(m => m.found))
            {
                MoveMultipleBestTargets(multipleBestTargets);
                foreach (var m in multipleBestTargets.Where(m => !m.found))
                {
                    m.hint.visualObj.SetActive(false);
                }
            }
            else
            {
                bool first = true;
                foreach (var m in multipleBestTargets.Where(m => !m.found))
                {
                    m.hint.visualObj.SetActive(first);
                    first = false;
                }
            }
        }
        // Only the first frame after enabling snaps; later frames spring.
        justEnabled = false;

        if (ShowTargets)
        {
            // Update target projector visuals
            switch (hintTargetBehavior)
            {
                case HintTargetBehavior.None:
                    RestoreTargets();
                    break;

                case HintTargetBehavior.Targets:
                    UpdateTargets(deployTargets);
                    break;

                case HintTargetBehavior.ProjectileTargets:
                    {
                        var deploy = deployTargets.FirstOrDefault();
                        if (deploy != null)
                        {
                            // Predicts hits from the first deploy target's position and lane, with
                            // speed signed toward that target from the unit; the last argument is
                            // true here.
                            var hits = actions.PredictDeployTargets(PowerType.Active, powerupChainNumber, deploy.posx, deploy.lane, Math.Sign(deploy.posx - model.posx) * model.Stats.speed, true);

                            UpdateTargets(hits);
                        }
                        else
                        {
                            RestoreTargets();
                        }
                    }
                    break;

                case HintTargetBehavior.Self:
                    UpdateTargets(new Common.GameObject[] { model });
                    break;

                case HintTargetBehavior.TargetsOnDestination:
                    {
                        var destination = Common.DestinationUtils.CalculateDestination(gm.Globals, Common.ContentParser.ParseDestinationParameters(curPowerup.parameters), this.model);
                        var targets = actions.PredictDeployTargets(PowerType.Active, powerupChainNumber, destination.posx, destination.lane, model.Stats.speed, false);
                        UpdateTargets(targets);
                    }
                    break;

                case HintTargetBehavior.BestTarget:
                    {
                        var firstTarget = deployTargets.FirstOrDefault();
                        // BestTarget highlights only the first deploy target and WorstTarget only
                        // the last; with none, UpdateTargets clears all highlights.
                        UpdateTargets(firstTarget == null ? new Common.GameObject[] { }: new Common.GameObject[] { firstTarget });
                    }
                    break;
                case HintTargetBehavior.WorstTarget:
                    {
                        var lastTarget = deployTargets.LastOrDefault();
                        UpdateTargets(lastTarget == null ? new Common.GameObject[] { } : new Common.GameObject[] { lastTarget });
                    }
                    break;
            }
        }
        else
        {
            RestoreTargets();
        }
    }

    /// <summary>
    /// Greedy mutual-nearest pairing. Each round, every target proposes its nearest hint and every
    /// hint proposes its nearest target, and proposals are accepted in ascending distance while
    /// both sides are still free. Example: hints H1 at x 0 and H2 at x 5, targets T1 at x 4 and T2
    /// at x 6. Round one accepts T1–H2 (squared distance 1), and round two pairs H1 with T2. Each
    /// round accepts at least its smallest proposal, so the loop ends.
    /// </summary>
    private void MoveMultipleBestTargets(List<MultipleBestTarget> multipleBestTargets)
    {
        var targets = multipleBestTargets.Where(m => m.found).Select(m => new Target(m.newPos, m.targetGO)).ToList();
        var desires = new List<DesireMove>();
        // Reset here so that afterwards found marks only hints that received a target in this
        // pairing.
        multipleBestTargets.ForEach((m) => { m.found = false;});
        while (targets.Count > 0 && multipleBestTargets.Count > 0)
        {
            desires.Clear();

            FindClosest(targets, multipleBestTargets, desires, (t, h, d) => new DesireMove(h,t,d));
            FindClosest(multipleBestTargets, targets, desires, (h, t, d) => new DesireMove(h, t, d));
            foreach (var desire in desires.OrderBy(d => d.sqrMagnitude))
            {
                // Skips proposals whose hint or target was already taken earlier in this round.
                if (targets.Contains(desire.target) && multipleBestTargets.Contains(desire.hint))
                {
                    desire.hint.found = true;
                    MoveHint(desire.hint.hint, desire.target.targetGO, desire.target.newPos, desire.hint.radius);
                    
                    targets.Remove(desire.target);
                    multipleBestTargets.Remove(desire.hint);
                    if (targets.Count == 0 || multipleBestTargets.Count == 0)
                        break;
                }
            }
        }
        // The list now holds only unmatched hints, and clearing found lets LateUpdate's !found
        // filter hide them.
        multipleBestTargets.ForEach((m) => { m.found = false; });

    }

    /// <summary>
    /// For each a, picks the b with the smallest squared xz distance. Ties keep the earlier b
    /// because the comparison is strict. bList must be non-empty; the caller's loop condition
    /// ensures this.
    /// </summary>
    private static void FindClosest<A, B>(List<A> aList, List<B> bList, List<DesireMove> desires, Func<A, B, float, DesireMove> constructor)
        where A : WithPosition2D
        where B : WithPosition2D
    {
        foreach (var a in aList)
        {
            var b = bList[0]; // b can't be null
            var sqrMagnitude = (a.Position2D - b.Position2D).sqrMagnitude;
            foreach (var b0 in bList)
            {
                var newSqrMagnitude = (a.Position2D - b0.Position2D).sqrMagnitude;
                if (newSqrMagnitude < sqrMagnitude)
                {
                    b = b0;
                    sqrMagnitude = newSqrMagnitude;
                }
            }
            desires.Add(constructor(a,b,sqrMagnitude));
        }
    }

    /// <summary>
    /// Shows the hint, sizes its projector, applies the target's minimum radius, then rotates and
    /// springs it toward newPos.
    /// </summary>
    private Vector3 MoveHint(HintBase hint, GameObject targetGO, Vector3 newPos, float radius)
    {
        hint.visualObj.gameObject.SetActive(true);
        // Size priority is defaultRadius, then the powerup radius, each divided by originalRadius;
        // for example, default 2 with original 4 gives 0.5. Otherwise the size is set back to
        // originalRadius.
        if (hint.defaultRadius > 0.0f)
        {
            hint.projector.orthographicSize = hint.defaultRadius / hint.originalRadius;
        }
        else if (radius > 0.0f)
        {
            hint.projector.orthographicSize = radius / hint.originalRadius;
        }
        else
        {
            hint.projector.orthographicSize = hint.originalRadius;
        }
        if(targetGO != null)
        {
            var otherHintComponent = targetGO.GetComponent<HintViewer>();
            if(otherHintComponent != null && otherHintComponent.minimumTargettedRadius > 0.0f)
            {
                // The floor is compared against the already scaled size, not against a radius.
                hint.projector.orthographicSize = Mathf.Max(hint.projector.orthographicSize, otherHintComponent.minimumTargettedRadius);
            }
        }

        var lookAtRot = LookAtFrom(hint.lookAtTarget ? this.gameObject : null, targetGO);
        hint.visualObj.transform.rotation = !justEnabled
            ? InterpolatedAngleRotation(hint, lookAtRot)
            : lookAtRot;

        hint.visualObj.transform.position = !justEnabled
            ? NGUIMath.SpringLerp(hint.visualObj.transform.position, newPos, LERP_STRENGTH, Time.deltaTime)
            : newPos;
        return newPos;
    }

    /// <summary>
    /// Springs only the yaw and rebuilds a rotation about the Y axis, so any pitch or roll is
    /// dropped.
    /// </summary>
    private static Quaternion InterpolatedAngleRotation(HintBase hint, Quaternion rot)
    {
        var currRot = hint.visualObj.transform.rotation;
        var currEuler = currRot.eulerAngles;
        var currAngle = Mathf.Clamp(currEuler.y, 0.0f, 360.0f);
        var newAngle = Mathf.Clamp(rot.eulerAngles.y, 0.0f, 360.0f);

        // Takes the short way round. For example, current 350 and new 10 differ by 340, so current
        // becomes -10, and the spring turns 20 degrees through 0 instead of 340 degrees.
        if (Mathf.Abs(currAngle - newAngle) > 180)
        {
            if (currAngle > newAngle)
            {
                currAngle -= 360;
            }
            else
            {
                newAngle -= 360;
            }
        }

        var angle = NGUIMath.SpringLerp(currAngle, newAngle, LERP_ROTATE_STRENGTH, Time.deltaTime);
        return Quaternion.AngleAxis(angle, Vector3.up);
    }

    /// <summary>
    /// Without both objects, or when they coincide, it faces along x, scaled by the view speed
    /// factor for the player's team. Otherwise it aims at the target raised by VERTICAL_OFFSET.
    /// </summary>
    private Quaternion LookAtFrom(GameObject from, GameObject to)
    {
        if (from == null || to == null || from.transform.position == to.transform.position)
        {
            var offSpeed = Common.GameUtils.ViewSpeedFactor(model, GameManager.Instance.GetPlayerTeam(), false);
            return Quaternion.LookRotation(Vector3.right * offSpeed, Vector3.up);
        }
        var toPos = to.transform.position;
        toPos.y += VERTICAL_OFFSET;
        return Quaternion.LookRotation(toPos - from.transform.position, Vector3.up);
    }

    /// <summary>
    /// Sizes an area hint, places it ahead of the unit or on an elastic target, and optionally
    /// turns it toward the first target.
    /// </summary>
    private HintBase SetupArea(HintBase hint, int lane, Messages.UnitPower powerup, IEnumerable<Common.GameObject> targets, bool elasticTarget)
    {
        var globals = GameManager.Instance.Globals;

        var dist = powerup.influence.distance;
        var radius = powerup.influence.radius;

        if (hint.defaultRadius > 0.0f)
        {
            hint.projector.orthographicSize = hint.defaultRadius / hint.originalRadius;
        }
        else if (radius > 0.0f)
        {
            hint.projector.orthographicSize = radius / hint.originalRadius;
        }
        else
        {
            hint.projector.orthographicSize = hint.originalRadius;
        }

        Vector3 pos;
        // With an elastic target, the area follows the first target's scene object and respects
        // its minimum radius. Without a target it uses the point ahead of the unit.
        if (elasticTarget)
        {
            var targetCom = targets.Count() <= 0 ? null : targets.First();
            if (targetCom != null)
            {

                var target = targetCom != null ? CoreGame.GameUtils.FindUnityGameObject(targetCom.gameObjectId) : null;
                // If the target's scene object cannot be found, the point influence.distance ahead
                // of the unit in this lane is used instead.
                pos = target != null ? target.transform.position : CoreGame.GameUtils.GetPosition(globals, model.posx + Common.GameUtils.SpeedFactor(this.model) * dist, lane);
                if (target != null)
                {
                    var otherHintComponent = target.GetComponent<HintViewer>();
                    if (otherHintComponent != null && otherHintComponent.minimumTargettedRadius > 0.0f)
                    {
                        hint.projector.orthographicSize = Mathf.Max(hint.projector.orthographicSize, otherHintComponent.minimumTargettedRadius);
                    }
                }
            }
            else
            {
                pos = CoreGame.GameUtils.GetPosition(globals, model.posx + Common.GameUtils.SpeedFactor(this.model) * dist, lane);
                if (lane == model.lane && hint.correctZ)
                {
                    var newPos = this.transform.position;
                    pos.z = newPos.z;
                }
            }
        }
        else
        {
            // Ahead means posx plus SpeedFactor times distance. The z is matched to this unit's z
            // only when the area is in its own lane.
            pos = CoreGame.GameUtils.GetPosition(globals, model.posx + Common.GameUtils.SpeedFactor(this.model) * dist, lane);
            if (lane == model.lane && hint.correctZ)
            {
                pos.z = this.transform.position.z;
            }
        }

        // Applied in every branch, including on top of an elastic target's transform height.
        pos.y += VERTICAL_OFFSET;
        // Here the rotation always starts from this object. When lookAtTarget is off, the hint
        // keeps its previous rotation.
        if (hint.lookAtTarget)
        {
            var targetCom = targets.Count() <= 0 ? null : targets.First();
            var target = targetCom != null ? CoreGame.GameUtils.FindUnityGameObject(targetCom.gameObjectId) : null;

            var lookAtRot = LookAtFrom(this.gameObject, target);
            hint.visualObj.transform.rotation = !justEnabled
                ? InterpolatedAngleRotation(hint, lookAtRot)
                : lookAtRot;
        }

        hint.visualObj.transform.position = !justEnabled
            ? NGUIMath.SpringLerp(hint.visualObj.transform.position, pos, LERP_STRENGTH, Time.deltaTime)
            : pos;

        return hint;
    }

    /// <summary>
    /// Returns the targetNum-th target (0-based) with found set to true. Otherwise it returns a
    /// point dist + radius ahead in the unit's own lane, with no target object; for example, with
    /// two targets, a third BestTarget hint gets this fallback. targetPos and targetLane are the
    /// logical coordinates used for the projectile offset.
    /// </summary>
    private Vector3 TargetPosition(HintBase hint, int targetNum, Messages.UnitPower powerup, IEnumerable<Common.GameObject> targets, out float targetPos, out int targetLane, out GameObject targetGO, out bool found)
    {
        var globals = GameManager.Instance.Globals;

        Vector3 pos;
        var targetsCount = targets.Count();
        if (targetsCount == 0 || targetNum >= targetsCount)
        {
            var dist = powerup.influence.distance;
            var radius = powerup.influence.radius;
            targetPos = model.posx + Common.GameUtils.SpeedFactor(this.model) * (dist + radius);
            targetLane = model.lane;
            pos = CoreGame.GameUtils.GetPosition(globals, targetPos, model.lane);
            if (hint.correctZ)
            {
                pos.z = this.transform.position.z;
            }
            targetGO = null;
            found = false;
        }
        else
        {
            var targetCom = targets.ElementAt(targetNum);
            targetGO = CoreGame.GameUtils.FindUnityGameObject(targetCom.gameObjectId);
            // Uses the scene object's position when it exists, otherwise the logical posx and
            // lane.
            pos = targetGO != null ? targetGO.transform.position : CoreGame.GameUtils.GetPosition(globals, targetCom.posx, targetCom.lane);
            targetPos = targetCom.posx;
            targetLane = targetCom.lane;
            found = true;
        }

        pos.y += VERTICAL_OFFSET;
        return pos;
    }

    /// <summary>
    /// Any other current viewer is ended first, which also turns off the spotlight. justEnabled
    /// makes the first LateUpdate snap the visuals into place.
    /// </summary>
    public void StartHint()
    {
        justEnabled = true;

        if (currentHintViewer != this)
        {
            DisableAnyHint();
        }
        currentHintViewer = this;

        foreach (var hint in hintBases)
        {
            if (hint.visualObj)
            {
                hint.visualObj.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Gives up current status only if this viewer holds it, so ending an inactive viewer leaves
    /// the current one running.
    /// </summary>
    public void EndHint()
    {
        foreach (var hint in hintBases)
        {
            hint.visualObj.SetActive(false);
        }
        RestoreTargets();

        if (currentHintViewer == this)
        {
            currentHintViewer = null;
        }
    }

    /// <summary>
    /// The state is chosen from the count of all given targets, dead ones included. For example,
    /// two targets with one dead leave the living one in Multiple. Units missing from the new set
    /// are disabled, and dead ones are disabled and not tracked.
    /// </summary>
    private void UpdateTargets(IEnumerable<Common.GameObject> targets)
    {
        var targetCount = targets.Count();
        var state = targetCount == 0
            ? HintTarget.TargetState.Disabled
            : (targetCount == 1
                ? HintTarget.TargetState.Single
                : HintTarget.TargetState.Multiple);

        // Disable projectors on units that are no longer predicted
        foreach (var old in curTargets.Except(targets))
        {
            SetTargetState(old, HintTarget.TargetState.Disabled);
        }

        curTargets.Clear();

        foreach (var target in targets)
        {
            if (target.health > 0)
            {
                SetTargetState(target, state);
                curTargets.Add(target);
            }
            else
            {
                SetTargetState(target, HintTarget.TargetState.Disabled);
            }
        }
    }

    /// <summary>
    /// Disables every unit this viewer highlighted and forgets them.
    /// </summary>
    private void RestoreTargets()
    {
        foreach (var target in curTargets)
        {
            SetTargetState(target, HintTarget.TargetState.Disabled);
        }

        curTargets?.Clear();
    }

    /// <summary>
    /// A MinionView takes precedence over a TowerView; objects with neither are left unchanged. The
    /// current hintColor is passed along.
    /// </summary>
    private void SetTargetState(Common.GameObject target, HintTarget.TargetState state)
    {
        var targetGO = CoreGame.GameUtils.FindUnityGameObject(target.gameObjectId);
        if (targetGO)
        {
            var minion = targetGO.GetComponent<MinionView>();
            if (minion)
            {
                minion.SetHintState(state, hintColor);
            }
            else
            {
                var tower = targetGO.GetComponent<TowerView>();
                if (tower)
                {
                    tower.SetHintState(state, hintColor);
                }
            }
        }
    }

    /// <summary>
    /// Loads "Hints/new_hints/" plus imageName from Resources, falling back to defaultGraphic. The
    /// instance starts inactive and is named after the icon and this object.
    /// </summary>
    private HintBase CreateHint(HintData data, string defaultGraphic)
    {
        var iconStr = data.imageName;

        var prefab = Resources.Load("Hints/new_hints/" + iconStr);
        if (prefab == null)
        {
            prefab = Resources.Load("Hints/new_hints/" + defaultGraphic);
            iconStr = defaultGraphic;
        }

        var visualObj = Instantiate(prefab) as GameObject;
        if (visualObj)
        {
            visualObj.SetActive(false);
            visualObj.name = "Hint " + iconStr + " (" + this.gameObject.name + ")";
        }

        // Reads model.unitType, so model must already be assigned, as Init does before calling
        // here.
        var hint = new HintBase(visualObj, data.type, model.unitType, data);

        return hint;
    }
}

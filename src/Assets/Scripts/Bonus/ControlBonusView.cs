/*
 * Shows a lane control bonus in the scene: it places itself from the model's lane and position,
 * tints a ground projector by which team holds the bonus, and floats a domination bar in the UI
 * over it. OnViewStart must run first, because it binds the model, bonus and game manager that
 * Update reads every frame. View events move a small state machine from Waiting through Charged
 * and Deployed to Dead, and only Waiting and Charged show the bar. Update decides whether the bar
 * is visible and how full it is. LateUpdate then places the bar again, using the UI camera's
 * depth.
 */
using Common;
using CoreGame;
using InGame.View;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameObject = UnityEngine.GameObject;

public class ControlBonusView : MonoBehaviour, ViewInterface
{
    /// <summary>
    /// Delay in seconds that RemoveFromScene waits after OnViewDestroyed before it deactivates the
    /// object.
    /// </summary>
    public float timeToDestroy;
    public GameObject barPrefab;
    public Transform anchor;
    public Projector projector;

    /// <summary>
    /// Indexed by bonus type (damage 0, mana 1, invincible 2); an index past the end falls back to
    /// the last entry.
    /// </summary>
    public Material[] projectorMaterials;

    /// <summary>
    /// Chosen with the same index as the projector material; an empty array leaves hitEffect unset,
    /// so OnViewAttack adds nothing.
    /// </summary>
    public string[] hitEffects;

    /// <summary>
    /// Projector tints: neutral when there is no custodian, otherwise player or enemy depending on
    /// whether the custodian's team matches the local player's team.
    /// </summary>
    public Color neutral;
    public Color playerControlled;
    public Color enemyControlled;

    Common.GameObject model;
    Common.ControlBonus bonus;

    GameManager gameManager;

    Camera cameraUI;
    Camera cameraGame;

    ControlBonusUI bar;

    /// <summary>
    /// Waiting and Charged show the bar; Deployed and Dead keep it hidden.
    /// </summary>
    enum State
    {
        Waiting,
        Charged,
        Deployed,
        Dead,
    }

    State state;
    bool touched;
    string hitEffect;

    Globals Globals
    {
        get
        {
            return gameManager.Globals;
        }
    }

    /// <summary>
    /// Finds both cameras by layer and spawns the bar under the UI camera's parent, so the bar
    /// lives outside this object's hierarchy and is not moved by it.
    /// </summary>
    private void Awake()
    {
        cameraUI = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("Ui menus"));
        cameraGame = NGUITools.FindCameraForLayer(gameObject.layer);
        bar = NGUITools.AddChild(cameraUI.transform.parent.gameObject, barPrefab).GetComponent<ControlBonusUI>();
        anchor = anchor ?? transform;
    }

    /// <summary>
    /// Binds the view to its model and picks visuals by stat name: PICKUP_INVINCIBLE gives index 2,
    /// but with only two projector materials Mathf.Min clamps it to 1; unknown names use 0.
    /// </summary>
    public void OnViewStart(ViewEventArgs args)
    {
        if (gameManager == null)
        {
            gameManager = FindObjectOfType<GameManager>();
        }

        model = args.target;
        bonus = model.BonusComponent as Common.ControlBonus;
        var index = 0;
        switch (model.Stats.name)
        {
            case "PICKUP_DMG":
                index = 0;
                break;

            case "PICKUP_MANA":
                index = 1;
                break;

            case "PICKUP_INVINCIBLE":
                index = 2;
                break;

            default:
                index = 0;
                break;
        }

        // Empty arrays leave the current projector material and hitEffect as they were.
        if (projectorMaterials.Length > 0)
        {
            projector.material = projectorMaterials[Mathf.Min(projectorMaterials.Length - 1, index)];
        }
        if (hitEffects.Length > 0)
        {
            hitEffect = hitEffects[Mathf.Min(hitEffects.Length - 1, index)];
        }

        bar.SetIcon(model.Stats.name);
        transform.position = CoreGame.GameUtils.GetPosition(Globals, model.posx, model.lane);

        // Resetting here puts the view back into a bar-showing state after any earlier Deployed or
        // Dead.
        state = State.Waiting;
    }

    /// <summary>
    /// Deactivates rather than destroys; the bar created in Awake is not touched here.
    /// </summary>
    IEnumerator RemoveFromScene()
    {
        yield return new WaitForSeconds(timeToDestroy);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Dead hides the bar from the next Update on, while the object itself stays active for
    /// timeToDestroy seconds.
    /// </summary>
    public void OnViewDestroyed(ViewEventArgs args)
    {
        state = State.Dead;
        StartCoroutine(RemoveFromScene());
    }

    public void OnViewBonusActivate(ViewEventArgs args)
    {
        state = State.Charged;
    }

    public void OnViewDeploy(ViewEventArgs args)
    {
        state = State.Deployed;
    }

    public void OnViewCharge(ViewEventArgs args)
    {

    }

    public void OnViewIdle(ViewEventArgs args)
    {

    }

    /// <summary>
    /// Finds the Unity object for the attacked model and adds this bonus's hit effect to it. It
    /// skips targets without CharacterEffects, characters already destroyed, and the case where no
    /// hit effect was chosen.
    /// </summary>
    public void OnViewAttack(ViewEventArgs args)
    {
        GameObject target = CoreGame.GameUtils.FindUnityGameObject(args.target.gameObjectId);
        var character = target.GetComponent<CharacterEffects>();

        if (character && !character.isDestroyed && !string.IsNullOrEmpty(hitEffect))
        {
            character.AddHitEffect(hitEffect, args.powerId, false);
        }
    }

    public void OnViewWalk(ViewEventArgs args)
    {

    }

    public void OnViewStunnedBegin(ViewEventArgs args)
    {
    }

    public void OnViewStunnedEnd(ViewEventArgs args)
    {
    }

    public void OnViewTeleport(ViewEventArgs args)
    {
    }

    public void OnViewShovedBegin(ViewEventArgs args)
    {
    }

    public void OnViewShovedEnd(ViewEventArgs args)
    {
    }

    public void OnViewProjectile(ViewEventArgs args)
    {
    }

    public void OnViewAttackIdle(ViewEventArgs args)
    {
    }

    public void OnViewRideEnd(ViewEventArgs args)
    {
    }

    public void OnViewEvadeBegin(ViewEventArgs args)
    {
    }

    public void OnViewEvadeEnd(ViewEventArgs args)
    {
    }

    public void OnViewStatModifierEnd(ViewEventArgs args)
    {
    }

    public void OnRemoved()
    {
    }

    /// <summary>
    /// With a ControlTime of zero, prevalence stays 0.5 and show stays false, so the bar is hidden.
    /// </summary>
    void Update()
    {
        bool show = false;

        float prevalence = 0.5f;
        // Example: ControlTime 10 and CurrentControl 5 give (5 + 10) / 20 = 0.75; CurrentControl
        // -10 gives 0.
        if (bonus.ControlTime != 0f)
        {
            // Calculate prevalence in range [0, 1] (0.5 when lane is shared, 1 for 100% red, 0 for 100% blue)
            prevalence = (bonus.CurrentControl + bonus.ControlTime) / (2 * bonus.ControlTime);
            if (!touched)
            {
                touched = (prevalence != 0.5f);
            }

            switch (state)
            {
                case State.Charged:
                case State.Waiting:
                    show = true;
                    // The bar fills from the local player's side: a red player sees prevalence as
                    // is, any other sees 1 - prevalence, so 0.75 reads 0.75 for red and 0.25 for
                    // blue.
                    bar.SetDomination(gameManager.GetPlayerTeam() == Common.PlayerTeam.Red ? prevalence : 1 - prevalence);
                    break;
                case State.Deployed:
                case State.Dead:
                    projector.material.color = neutral;
                    break;
            }
        }

        // The bar shows only while the anchor projects inside the game camera's view and in front
        // of it.
        Vector3 viewportPos = cameraGame.WorldToViewportPoint(anchor.position);
        if (show && gameObject.activeSelf && InViewport(viewportPos))
        {
            bar.transform.position = cameraUI.ViewportToWorldPoint(viewportPos);
            bar.gameObject.SetActive(show);
        }
        else
        {
            bar.gameObject.SetActive(false);
        }

        // Runs last each frame, so the custodian-based tint is the one that stays on the material.
        SetProjectorColor();
    }

    void SetProjectorColor()
    {
        projector.material.color = bonus.Custodian == null ? neutral : (bonus.Custodian.team == gameManager.GetPlayerTeam() ? playerControlled : enemyControlled);
    }

    /// <summary>
    /// Repeats the placement after Update with z set to the UI camera's negated z, giving
    /// ViewportToWorldPoint a depth equal to that camera's distance from z 0.
    /// </summary>
    void LateUpdate()
    {
        if (bar.gameObject.activeInHierarchy)
        {
            Vector3 viewportPos = cameraGame.WorldToViewportPoint(anchor.position);
            if (InViewport(viewportPos))
            {
                viewportPos.z = -cameraUI.transform.position.z;
                bar.transform.position = cameraUI.ViewportToWorldPoint(viewportPos);
            }
        }
    }

    /// <summary>
    /// Strict bounds: points exactly on the viewport edge, or at or behind the camera (z at or
    /// below 0), count as outside.
    /// </summary>
    bool InViewport(Vector3 pos)
    {
        return pos.z > 0 && pos.x > 0 && pos.x < 1 && pos.y > 0 && pos.y < 1;
    }
}

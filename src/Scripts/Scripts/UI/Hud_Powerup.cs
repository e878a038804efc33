/*
 * Drives the powerup button for the hero currently selected through Hud_HeroDeploy. Each frame,
 * Update turns the button's colliders and scalers on only while a selected hero is active. It then
 * pushes mana, cooldown, status-effect and target state into the Animator, or clears those flags
 * when no hero is selected. Start records which Animator parameters exist, so only those are set,
 * and it loads one icon per configured unit for Update to show. A click deploys the selected
 * hero's powerup through GameManager.
 */
using System.Collections.Generic;
using System.Linq;
using CoreGame;
using InGame.Utils;
using UnityEngine;

using Common;

using Player = Common.GameObject;
using GameUtils = CoreGame.GameUtils;

public class Hud_Powerup : MonoBehaviour
{
    /// <summary>
    /// Animator parameter hashes, computed once and shared by every instance.
    /// </summary>
    internal static class AnimParameter
    {
        internal static readonly int IsHeroSelected = Animator.StringToHash("isHeroSelected");
        internal static readonly int IsIngame = Animator.StringToHash("isIngame");
        internal static readonly int IsInvoked = Animator.StringToHash("isInvoked");
		internal static readonly int HasMana = Animator.StringToHash("hasMana");
        internal static readonly int HasCoolDown = Animator.StringToHash("hasCoolDown");
        internal static readonly int NewSelected = Animator.StringToHash("newSelected");
        internal static readonly int ButtonClicked = Animator.StringToHash("buttonClicked");
        internal static readonly int IsStunned = Animator.StringToHash("isStunned");
        internal static readonly int IsFrozen = Animator.StringToHash("isFrozen");
        internal static readonly int IsRooted = Animator.StringToHash("isRooted");
        internal static readonly int IsShoved = Animator.StringToHash("isShoved");
        internal static readonly int NoTargets = Animator.StringToHash("noTargets");
    }

    /// <summary>
    /// Records which of the hashed parameters the attached Animator actually defines, so Update and
    /// OnClick set only those parameters.
    /// </summary>
    internal class AnimHasParameter
    {
        internal bool IsHeroSelected { get; private set; }
        internal bool IsIngame { get; private set; }
        internal bool IsInvoked { get; private set; }
        internal bool HasMana { get; private set; }
        internal bool HasCoolDown { get; private set; }
        internal bool NewSelected { get; private set; }
        internal bool IsStunned { get; private set; }
        internal bool IsFrozen { get; private set; }
        internal bool IsRooted { get; private set; }
        internal bool IsShoved { get; private set; }
        internal bool ButtonClicked { get; private set; }
        internal bool NoTargets { get; private set; }

        /// <summary>
        /// Each flag is true when a parameter with the matching name hash exists in the controller.
        /// </summary>
        internal void Set(Animator animator)
        {
            IsHeroSelected = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsHeroSelected) != null;
            IsIngame = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsIngame) != null;
            IsInvoked = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsInvoked) != null;
            HasMana = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.HasMana) != null;
            HasCoolDown = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.HasCoolDown) != null;
            NewSelected = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.NewSelected) != null;
            IsStunned = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsStunned) != null;
            IsFrozen = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsFrozen) != null;
            IsRooted = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsRooted) != null;
            IsShoved = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.IsShoved) != null;
            ButtonClicked = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.ButtonClicked) != null;
            NoTargets = animator.parameters.FirstOrDefault(a => a.nameHash == AnimParameter.NoTargets) != null;
        }
    }

    public UITexture spriteCountDown;
    
    public UITexture stunCooldown;
    public UITexture freezeCooldown;
    public UITexture rootCooldown;
    
    /// <summary>
    /// Icon slots are filled in the order of the player config's units, and Update reads them by
    /// (int)UnitType. This array holds at most four.
    /// </summary>
    private Texture2D[] icons = new Texture2D[4];
    UnityEngine.Collider[] colliders;
    UIButtonScale[] buttonScalers;
	private Animator animator;
	private BoxCollider boxCollider;
    private UITexture icon;

    /// <summary>
    /// Remembers the last selected unit so that a direct switch between heroes can be detected.
    /// </summary>
    private UnitType oldSelectedUnitType = UnitType.None;
    private AnimHasParameter animHasParams = new AnimHasParameter();

    void Awake()
    {
        animator = GetComponent<Animator>();
        icon = GetComponentInChildren<UITexture>();
        
        // Gathers colliders from children, including inactive ones, and from this object. Union
        // drops the duplicate when a component appears in both sets, and Where removes the null
        // returned when this object has no collider of its own.
        colliders = GetComponentsInChildren<UnityEngine.Collider>(true).Union(LinqEx.AsSingleElement(GetComponent<UnityEngine.Collider>())).Where(o => o != null).ToArray();
        buttonScalers = GetComponentsInChildren<UIButtonScale>(true).Union(LinqEx.AsSingleElement(GetComponent<UIButtonScale>())).Where(o => o != null).ToArray();
    }

    void Start()
    {
        // NGUI adds a BoxCollider fitted to the widgets, so OnClick has a collider to check.
        NGUITools.AddWidgetCollider(gameObject);
		boxCollider = GetComponent<BoxCollider>();
        LoadIcons();

        if (animator)
        {
            animHasParams.Set(animator);
        }

        // The in-game flag starts false until Update sees a selected hero that is alive.
        if (animHasParams.IsIngame)
        {
            animator.SetBool(AnimParameter.IsIngame, false);
        }
    }

    private void LoadIcons()
    {
        List<Messages.UnitDescription> units = GameManager.Instance.GetPlayerConfig().units;
        int i = 0;
        foreach (Messages.UnitDescription desc in units)
        {
            // Looks up content data by unit name to build a Resources path,
            // "Powerups/<prefab>_powerup_icon".
            var contentData = Lanes.Content.UnitsData[desc.name];
			
			string iconPath = "Powerups/" + contentData.prefab + "_powerup_icon";

            icons[i] = Resources.Load(iconPath) as Texture2D;
            i++;
        }
    }

    void Update()
    {
        UnitType unitTypeSelected = Hud_HeroDeploy.UnitSelected;
        // The button is enabled only when a unit is selected and Hud_HeroDeploy reports that unit
        // as active.
        bool enable = (unitTypeSelected != UnitType.None) && Hud_HeroDeploy.IsActive(unitTypeSelected);

        foreach (UnityEngine.Collider collider in colliders)
        {
            collider.enabled = enable;
        }
        foreach (UIButtonScale buttonScaler in buttonScalers)
        {
            buttonScaler.enabled = enable;
        }

        if (enable)
        {
			Player unit = GameManager.Instance.GetPlayerUnit(unitTypeSelected);
			float playerMana = GameManager.Instance.GetPlayerMana();
			float powerupCooldown = GameManager.GetPowerupCooldown(unit);
            float cooldownTimeMax = GameManager.GetActivePowerup(unit).cooldown;
            float powerupCost = GameManager.GetPowerupCost(unit);
            bool isUnitAlive = GameManager.IsUnitAlive(unit);

            // This flag tracks whether the selected hero is alive, not whether a match is running.
            if (animHasParams.IsIngame)
            {
                animator.SetBool(AnimParameter.IsIngame, isUnitAlive);
            }

            if (animHasParams.IsHeroSelected)
            {
                animator.SetBool(AnimParameter.IsHeroSelected, true);
            }

            if (animHasParams.HasMana)
            {
                animator.SetBool(AnimParameter.HasMana, playerMana >= powerupCost);
            }

            if (animHasParams.HasCoolDown)
            {
                animator.SetBool(AnimParameter.HasCoolDown, powerupCooldown > 0);
            }
            
            Hud_HeroDeploy heroDeploy = Hud_HeroDeploy.Get(unitTypeSelected);
            
            if (animHasParams.IsFrozen)
            {
                animator.SetBool(AnimParameter.IsFrozen, heroDeploy.IsFrozen);
            }
            
            if (animHasParams.IsStunned)
            {
                animator.SetBool(AnimParameter.IsStunned, heroDeploy.IsStunned);
            }
            
            if (animHasParams.IsRooted)
            {
                animator.SetBool(AnimParameter.IsRooted, heroDeploy.IsRooted);
            }
            
            if (animHasParams.IsShoved)
            {
                animator.SetBool(AnimParameter.IsShoved, heroDeploy.IsShoved);
            }

            if (animHasParams.IsInvoked)
            {
                animator.SetBool(AnimParameter.IsInvoked, heroDeploy.IsInvoked);
            }

            if (unit != null && animHasParams.NoTargets)
            {
                UnityEngine.GameObject go = GameUtils.FindUnityGameObject(unit.gameObjectId);
                ModelConnection conn = go != null ? go.GetComponent<ModelConnection>() : null;
                // NoTargets is true only when three things hold: the unit's object does not allow
                // deploying without targets, the unit is alive, and its powerup reports no
                // targets. The powerup check uses the ModelConnection's chain number, or 0 when
                // there is no ModelConnection.
                animator.SetBool(AnimParameter.NoTargets, (!(conn != null && conn.allowDeployIfNoTargets) && isUnitAlive && (!unit.PowerupComponent.HasTargets(conn != null ? conn.powerupChainNumber : 0))));
            }

            if (spriteCountDown != null)
            {
                // Shows the remaining fraction of the cooldown; with 3 of 10 seconds left, the
                // fill is 0.3.
                spriteCountDown.fillAmount = powerupCooldown / cooldownTimeMax;
            }
            
            float cooldownTotal = Hud_HeroDeploy.StunMax(unitTypeSelected);
            // The stun fraction falls back to 0 when the stun maximum is 0, which avoids a
            // division by zero. The same fraction feeds both the stun and freeze overlays.
            float cooldownRemaining = cooldownTotal != 0 ? Hud_HeroDeploy.StunCooldown(unitTypeSelected) / cooldownTotal : 0;
            
            if (stunCooldown != null)
            {
                stunCooldown.fillAmount = cooldownRemaining;
            }
            
            if (freezeCooldown != null)
            {
                freezeCooldown.fillAmount = cooldownRemaining;
            }
            
            // The NewSelected trigger fires only on a direct switch from one hero to another, not
            // on a first selection after none.
            if (oldSelectedUnitType != UnitType.None && oldSelectedUnitType != unitTypeSelected)
            {
                if (animHasParams.NewSelected)
                {
                    animator.SetTrigger(AnimParameter.NewSelected);
                }
            }
			
			oldSelectedUnitType = unitTypeSelected;
            // Shows the icon loaded for this unit type's slot.
            icon.mainTexture = icons[(int)unitTypeSelected];
        }
        else
        {
            // Clearing this means that selecting a hero again after a gap does not fire
            // NewSelected.
            oldSelectedUnitType = UnitType.None;

            if (animHasParams.IsHeroSelected)
            {
                animator.SetBool(AnimParameter.IsHeroSelected, false);
            }
            if (animHasParams.IsIngame)
            {
                animator.SetBool(AnimParameter.IsIngame, false);
            }
            if (animHasParams.HasMana)
            {
                animator.SetBool(AnimParameter.HasMana, false);
            }
            if (animHasParams.HasCoolDown)
            {
                animator.SetBool(AnimParameter.HasCoolDown, false);
            }
            if (animHasParams.IsFrozen)
            {
                animator.SetBool(AnimParameter.IsFrozen, false);
            }
            if (animHasParams.IsStunned)
            {
                animator.SetBool(AnimParameter.IsStunned, false);
            }
            if (animHasParams.IsRooted)
            {
                animator.SetBool(AnimParameter.IsRooted, false);
            }
            if (animHasParams.IsShoved)
            {
                animator.SetBool(AnimParameter.IsShoved, false);
            }
        }
    }

    private void OnClick()
    {
        // Clicks count only while this component and the widget collider are enabled. NGUI touch
        // ID -2, the right mouse button, is ignored.
        if (base.enabled && boxCollider.enabled && UICamera.currentTouchID != -2 )
        {
            if (animHasParams.ButtonClicked)
            {
                animator.SetTrigger("buttonClicked");
            }
			
            // Deploys for whatever unit is selected at click time.
            GameManager.Instance.DeployPowerup(Hud_HeroDeploy.UnitSelected);
        }
    }
}

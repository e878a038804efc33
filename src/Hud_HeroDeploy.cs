/*
 * Drives one HUD button per hero unit type: the player picks a hero, deploys it into a clicked
 * lane, and the button then shows that unit's live state through animator booleans, health and
 * shield bars, a cooldown label and a tier-lock timer. All buttons share the static States table,
 * which CalculateGameData rebuilds at most once per frame from the player's own simulation
 * objects, so whichever button runs LateUpdate first in a frame fills it for the rest. Selection
 * is one static button that changes through clicks and the lane-click, unselect, pause and resume
 * messages. Start must run before LateUpdate, because every animator write is guarded by the
 * parameter flags cached there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Hud_HeroDeploy : MonoBehaviour
{
    /// <summary>
    /// Seconds the post-deploy window lasts. UnitDeployed sets invoked to this value and each
    /// unpaused Reset subtracts Time.deltaTime, so isInvoked stays true for about three seconds
    /// even before the unit shows up in the simulation.
    /// </summary>
    private const float IS_INVOKED_TIME = 3f;

    /// <summary>
    /// Player tier last read by CalculateGameData. IsTierActive reads it, so it can be a frame old
    /// until the shared recompute runs.
    /// </summary>
    private static int currentTier;
    /// <summary>
    /// At most one button is selected across all instances. It is cleared by Unselect and read by
    /// UnitSelected, which reports None when it is null.
    /// </summary>
    private static Hud_HeroDeploy selected;
    private static bool gamePaused;
    /// <summary>
    /// Frame count of the last CalculateGameData run. Starting at -1 makes the first call always
    /// run, and RestoreAll sets it to 0 to force a recompute.
    /// </summary>
    private static int frameTime = -1;
    /// <summary>
    /// Buttons added in Start and removed in OnDestroy. RestoreAll, Get and the reselection in
    /// OnDestroy walk this list.
    /// </summary>
    private static List<Hud_HeroDeploy> all = new List<Hud_HeroDeploy>();
    /// <summary>
    /// One UnitState per enum value, created by the first Awake and never cleared, so it outlives
    /// individual buttons. The static accessors below throw if they are called before any Awake.
    /// </summary>
    private static Dictionary<Common.UnitType, UnitState> States;

    public Common.UnitType UnitType;
    public UI2DSprite icon;
    public UISprite tierUnlockGrayOut;
    public UILabel countdown;
    public UILabel tierTimer;
    public I2.Loc.Localize[] readyTexts;
    public UISprite damage;
    /// <summary>
    /// Only used to query the tier countdown. Whether the button is locked is decided by
    /// IsTierActive from currentTier.
    /// </summary>
    public int tier;

    [HideInInspector]
    public UIDragDropItem dragDrop;

    private HealthBar healthBar;
    private ShieldBar shieldBar;
    private Animator animator;
    private BoxCollider boxCollider;
    /// <summary>
    /// Health seen in the previous LateUpdate. It is compared with the current health to detect a
    /// death and to size the damage flash.
    /// </summary>
    private float lastHealth;
    /// <summary>
    /// Records which bool parameters this button's controller actually has, so controllers without
    /// a given parameter are skipped rather than written.
    /// </summary>
    private AnimHasParameter animHasParams = new AnimHasParameter();
    /// <summary>
    /// Starts true. SetIcon writes the field directly without touching the collider, and the
    /// property setter only changes the collider when the new value differs from this field.
    /// </summary>
    private bool colliderEnabled = true;

    public bool IsFrozen
    {
        // True only when the controller has the parameter and it is currently set. The other state
        // properties below follow the same rule.
        get { return animHasParams.IsFrozen && animator.GetBool(AnimHash.IsFrozen); }
    }

    public bool IsStunned
    {
        get { return animHasParams.IsStunned && animator.GetBool(AnimHash.IsStunned); }
    }

    public bool IsShoved
    {
        get { return animHasParams.IsShoved && animator.GetBool(AnimHash.IsShoved); }
    }

    public bool IsInvoked
    {
        get { return animHasParams.IsInvoked && animator.GetBool(AnimHash.IsInvoked); }
    }

    public bool IsRooted
    {
        get { return animHasParams.IsRooted && animator.GetBool(AnimHash.IsRooted); }
    }

    public static bool IsActive(Common.UnitType type)
    {
        return States[type].active;
    }

    public static float StunMax(Common.UnitType type)
    {
        return States[type].stunMax;
    }

    public static float StunCooldown(Common.UnitType type)
    {
        return States[type].stunCooldown;
    }

    public static Common.UnitType UnitSelected
    {
        get { return selected != null ? selected.UnitType : Common.UnitType.None; }
    }

    /// <summary>
    /// Adds the NGUI widget collider first so that the BoxCollider lookup right after it finds that
    /// collider. It also pushes UnitType into every tier-colour child, including inactive ones, and
    /// subscribes to the four messages that OnDestroy later removes.
    /// </summary>
    private void Awake()
    {
        animator = GetComponent<Animator>();
        NGUITools.AddWidgetCollider(gameObject);
        boxCollider = GetComponent<BoxCollider>();

        foreach (UtilsAnimateTierColor tierColor in gameObject.GetComponentsInChildren<UtilsAnimateTierColor>(true))
        {
            tierColor.unitType = UnitType;
        }

        healthBar = transform.FindChild("HealthBar").GetComponent<HealthBar>();
        shieldBar = healthBar.transform.FindChild("ShieldBar").GetComponent<ShieldBar>();

        Common.PlayerTeam team = GameManager.Instance.GetPlayerTeam();
        healthBar.Initialize(team);
        shieldBar.Initialize(team);

        // Only the first button to wake creates the table, with an entry for every enum value, so
        // later indexing by any unit type finds a key.
        if (States == null)
        {
            States = new Dictionary<Common.UnitType, UnitState>();
            foreach (Common.UnitType type in Enum.GetValues(typeof(Common.UnitType)))
            {
                States.Add(type, new UnitState());
            }
        }

        Messenger<int>.AddListener(MessengerEventsEnum.LANE_CLICK, OnLaneClick);
        Messenger<Common.Parameters>.AddListener(MessengerEventsEnum.UNSELECT_HERO, UnselectHero);
        Messenger<Common.Parameters>.AddListener(MessengerEventsEnum.PAUSE_GAME, OnPauseGame);
        Messenger<Common.Parameters>.AddListener(MessengerEventsEnum.RESUME_GAME, OnResumeGame);
    }

    private void OnDestroy()
    {
        Messenger<int>.RemoveListener(MessengerEventsEnum.LANE_CLICK, OnLaneClick);
        Messenger<Common.Parameters>.RemoveListener(MessengerEventsEnum.UNSELECT_HERO, UnselectHero);
        Messenger<Common.Parameters>.RemoveListener(MessengerEventsEnum.PAUSE_GAME, OnPauseGame);
        Messenger<Common.Parameters>.RemoveListener(MessengerEventsEnum.RESUME_GAME, OnResumeGame);

        // If this was the selected button, selection passes to another registered button of the
        // same type, or becomes null when there is none.
        all.Remove(this);
        if (selected == this)
        {
            selected = all.FirstOrDefault(u => u.UnitType == UnitType);
        }
    }

    /// <summary>
    /// Polls once per frame, with no limit, until the deployed unit appears in the simulation. It
    /// selects the unit without camera follow, and only if this button is still the selected one by
    /// then.
    /// </summary>
    private IEnumerator SelectWhenReady(bool follow)
    {
        Common.GameObject unit = FindUnit();
        while (unit == null)
        {
            yield return null;
            unit = FindUnit();
        }

        if (selected == this)
        {
            GameObject unityObject = CoreGame.GameUtils.FindUnityGameObject(unit.gameObjectId);
            VisualManager.Instance.SelectUnit(unityObject, follow);
        }
    }

    private void OnLaneClick(int laneId)
    {
        // Every button receives each lane click. Only a button whose type matches the selection,
        // and whose unit is not already on the field, deploys.
        if (selected != null && selected.UnitType == UnitType && FindUnit() == null)
        {
            GameManager.Instance.DeployUnit(UnitType, laneId);
            VisualManager.Instance.laneSelectionController.SelectLane(laneId, true);
            // Starts the post-deploy window before the unit exists, which keeps the button in the
            // invoked look and stops LateUpdate from reading the still-empty health as a death.
            UnitDeployed(UnitType);
            StartCoroutine(SelectWhenReady(false));
        }
    }

    private Common.GameObject FindUnit()
    {
        return GameManager.Instance.FindGameObject(UnitType);
    }

    /// <summary>
    /// If the unit is already on the field, the click focuses and follows it. Otherwise the click
    /// arms lane selection. Unselect runs before selected is set, because Unselect clears selected.
    /// </summary>
    public void OnClick()
    {
        if (GameManager.Instance)
        {
            GameManager.Instance.ClosePopups();
        }

        Common.GameObject unit = FindUnit();
        if (unit != null)
        {
            GameObject unityObject = CoreGame.GameUtils.FindUnityGameObject(unit.gameObjectId);
            VisualManager.Instance.SelectUnit(unityObject, true);
            VisualManager.Instance.laneSelectionController.Hide();
            selected = this;
        }
        else
        {
            Unselect();
            selected = this;
            VisualManager.Instance.laneSelectionController.Show();
        }
    }

    /// <summary>
    /// Clears the selection and undoes its side effects: the lane picker, the camera follow and any
    /// visible hint.
    /// </summary>
    internal static void Unselect()
    {
        selected = null;
        VisualManager.Instance.laneSelectionController.Hide();
        VisualManager.Instance.camc.EndFollow(false);
        HintViewer.DisableAnyHint();
    }

    /// <summary>
    /// The message payload is ignored, and Restore passes null here.
    /// </summary>
    private void UnselectHero(Common.Parameters parameters)
    {
        if (selected == this)
        {
            Unselect();
        }
    }

    private void Start()
    {
        // Runs after Awake has fetched the animator and before the first LateUpdate reads the
        // cached flags.
        animHasParams.Set(animator);
        SetIcon();
        all.Add(this);
    }

    private void SetIcon()
    {
        // The enum value is used as an index into the player's unit list. A type beyond the end of
        // the list gets no icon and has its collider flag cleared.
        int index = (int)UnitType;
        Messages.PlayerConfig config = GameManager.Instance.GetPlayerConfig();
        if (index < config.units.Count)
        {
            Messages.UnitDescription unit = config.units[index];
            icon.sprite2D = Lanes.UnitExtensions.GetAvatarS(unit, Lanes.Avatar.Button);

            // Looks up the content entry whose id matches the configured unit name to take its
            // deploy text. That text becomes the localisation term for every non-null ready label.
            string deployText = Lanes.Content.Parser.unitsData
                .Where(u => u.Value.id == unit.name)
                .FirstOrDefault()
                .Value.deployText;

            if (!string.IsNullOrEmpty(deployText))
            {
                foreach (I2.Loc.Localize readyText in readyTexts.Where(t => t != null))
                {
                    readyText.SetTerm(deployText, null);
                }
            }
        }
        else
        {
            colliderEnabled = false;
        }
    }

    private bool ColliderEnabled
    {
        get { return colliderEnabled; }
        // Writes the collider only when the value changes, so the per-frame assignment in
        // LateUpdate costs nothing once it is stable.
        set
        {
            if (value != colliderEnabled)
            {
                colliderEnabled = value;
                if (boxCollider)
                {
                    boxCollider.enabled = value;
                }
            }
        }
    }

    private void LateUpdate()
    {
        GameManager gameManager = GameManager.Instance;
        if (!gameManager || States == null)
        {
            return;
        }

        // Shared per-frame refresh. Only the first button to reach this line in a frame does the
        // work.
        CalculateGameData();

        UnitState state = States[UnitType];
        if (state == null)
        {
            return;
        }

        float cooldown = gameManager.GetCooldown(UnitType);
        // Death is a drop from positive health to zero outside the post-deploy window. Example:
        // lastHealth 120, unit gone so health reset to 0, invoked -0.5, gives died = true and the
        // selection is cleared.
        bool died = lastHealth > 0f && state.health == 0f && state.invoked <= 0f;
        if (died && selected == this)
        {
            Unselect();
        }

        if (gameManager.GetSimulation() != null && animator != null)
        {
            bool tierActive = IsTierActive();

            if (animHasParams.IsLocked)
            {
                animator.SetBool(AnimHash.IsLocked, !tierActive);
            }

            if (dragDrop)
            {
                // Dragging to deploy is allowed only when no unit is on the field, the cooldown is
                // over and the tier is unlocked.
                dragDrop.enabled = !state.active && cooldown <= 0f && tierActive;
            }

            if (shieldBar)
            {
                // The shield bar shows only while some shield remains and it is below full.
                shieldBar.gameObject.SetActive(state.shield > 0f && state.shield != state.maxShield);
            }

            if (tierTimer)
            {
                if (!tierActive)
                {
                    Common.GameObject invoker = gameManager.GetPlayerInvoker();
                    Common.TierComponent tierComponent = invoker != null ? invoker.TierComponent : null;
                    if (tierComponent != null)
                    {
                        int tierDuration;
                        // A negative time left blanks the label. Otherwise the seconds are
                        // truncated, so 4.7 s shows "4".
                        TimeSpan timeLeft = tierComponent.GetTierTimeLeft(tier, out tierDuration);
                        if (timeLeft.Ticks < 0L)
                        {
                            tierTimer.text = string.Empty;
                        }
                        else
                        {
                            int seconds = (int)timeLeft.TotalSeconds;
                            tierTimer.text = seconds.ToString();
                        }

                        if (tierUnlockGrayOut != null)
                        {
                            tierUnlockGrayOut.gameObject.SetActive(true);
                            // The grey-out fill is the fraction of the tier wait still left.
                            // Example: 15 s left of 60 gives 0.25. A zero duration gives 0.
                            float fill = tierDuration != 0 ? (float)timeLeft.TotalSeconds / tierDuration : 0f;
                            tierUnlockGrayOut.fillAmount = fill;
                        }
                    }
                }
                else
                {
                    if (tierUnlockGrayOut != null)
                    {
                        tierUnlockGrayOut.gameObject.SetActive(false);
                    }
                    tierTimer.text = string.Empty;
                }
            }

            if (animHasParams.IsInvoked)
            {
                // Stays true while the unit is on the field and also during the post-deploy
                // window.
                animator.SetBool(AnimHash.IsInvoked, state.active || state.invoked > 0f);
            }

            // Frozen and stunned looks are cleared as soon as the unit leaves the field.
            if (!state.active)
            {
                if (animHasParams.IsFrozen)
                {
                    animator.SetBool(AnimHash.IsFrozen, false);
                }
                if (animHasParams.IsStunned)
                {
                    animator.SetBool(AnimHash.IsStunned, false);
                }
            }

            if (animHasParams.IsSelected)
            {
                animator.SetBool(AnimHash.IsSelected, selected == this);
            }
            if (animHasParams.IsRooted)
            {
                // These effects show only while the unit is active. Rooted means its current speed
                // is zero. Healing or burning means its regen is above or below its original
                // stats.
                animator.SetBool(AnimHash.IsRooted, state.active && state.rooted);
            }
            if (animHasParams.IsHealing)
            {
                animator.SetBool(AnimHash.IsHealing, state.active && state.hp_regen > 0f);
            }
            if (animHasParams.IsBurning)
            {
                animator.SetBool(AnimHash.IsBurning, state.active && state.hp_regen < 0f);
            }
            if (animHasParams.DpsUp)
            {
                animator.SetBool(AnimHash.DpsUp, state.active && state.dpsUp);
            }

            float playerMana = gameManager.GetPlayerMana();
            float powerupMana = gameManager.GetPowerupMana(UnitType);
            if (animHasParams.HasMana)
            {
                // Needs strictly more mana than the power-up costs, so equal mana is not enough.
                animator.SetBool(AnimHash.HasMana, state.active && playerMana > powerupMana);
            }
            if (animHasParams.HasCooldown)
            {
                animator.SetBool(AnimHash.HasCooldown, cooldown > 0f);
            }

            if (countdown != null)
            {
                // Adds 0.9 before N0 rounding. Example: 2.3 becomes 3.2 and shows "3". 1.5 becomes
                // 2.4 and shows "2". The text is only rewritten when it changes, so the tutorial
                // message fires once per new value.
                string countdownText = (cooldown + 0.9f).ToString("N0");
                if (countdownText != countdown.text)
                {
                    countdown.text = countdownText;
                    if (Tutorial.Running)
                    {
                        Common.Parameters parameters = new Common.Parameters();
                        parameters.Add("second", countdownText);
                        Messenger<Common.Parameters>.Broadcast(MessengerEventsEnum.TUTORIAL_UNIT_COUNTDOWN, parameters);
                    }
                }
            }

            float powerupCooldown = gameManager.GetPowerupCooldown(UnitType);
            if (animHasParams.HasPwCooldown)
            {
                animator.SetBool(AnimHash.HasPwCooldown, state.active && powerupCooldown > 0f);
            }

            ColliderEnabled = tierActive && cooldown <= 0f;

            if (state.active)
            {
                // The flash is skipped while this object has an enabled TweenAlpha.
                TweenAlpha tween = GetComponent<TweenAlpha>();
                if (!tween || !tween.enabled)
                {
                    float healthLost = lastHealth - state.health;
                    if (damage && healthLost > 0.1f)
                    {
                        // Alpha is the fraction of health missing. Example: 30 of 120 gives 0.75,
                        // which then fades to 0 over one second.
                        damage.alpha = 1f - state.health / state.maxHealth;
                        TweenAlpha.Begin(damage.gameObject, 1f, 0f);
                    }
                }

                float health = state.health;
                float maxHealth = state.maxHealth;
                float shield = state.shield;
                // Uses the stat shield when it is positive and the current shield is below it.
                // Otherwise it uses the larger of max health and the current shield. Example: a
                // stat of 0, shield 30 and max health 100 gives 100, so the ratio is 0.3.
                float maxShield = state.maxShield > 0f && shield < state.maxShield
                    ? state.maxShield
                    : Mathf.Max(maxHealth, shield);
                float healthRatio = health / maxHealth;
                float shieldRatio = shield / maxShield;

                if (healthBar)
                {
                    healthBar.AdjustCurrentValue(healthRatio);
                    healthBar.AdjustDivisionBars(maxHealth);
                }
                if (shieldBar)
                {
                    // A zero shield over a zero maximum gives NaN, which is shown as empty.
                    shieldBar.AdjustCurrentValue(float.IsNaN(shieldRatio) ? 0f : shieldRatio);
                    shieldBar.AdjustDivisionBars(maxShield);
                }
            }

            // Only updated when a simulation and an animator exist, so the death check compares
            // against the last frame that got this far.
            lastHealth = state.health;
        }
    }

    private bool IsTierActive()
    {
        // Reads the static currentTier, so the answer reflects the last shared recompute.
        return Common.SummonerComponent.CanSummon(currentTier, UnitType);
    }

    public static void RestoreAll()
    {
        // Setting the frame to 0 makes the next CalculateGameData call recompute even if it
        // already ran this frame.
        frameTime = 0;
        foreach (UnitState state in States.Values)
        {
            state.HardReset();
        }
        foreach (Hud_HeroDeploy hud in all)
        {
            hud.Restore();
        }
    }

    /// <summary>
    /// Clears any stun and selection, then jumps the animator straight to a matching state:
    /// Countdown when the controller has a cooldown parameter, otherwise Invoked or Ready depending
    /// on fresh data, and Locked when the tier is inactive. Running LateUpdate right away syncs the
    /// bools and bars in the same frame.
    /// </summary>
    public void Restore()
    {
        setStunEffect(string.Empty, 0f);
        UnselectHero(null);

        if (IsTierActive())
        {
            if (animHasParams.HasCooldown)
            {
                animator.Play(AnimHash.Countdown);
            }
            else
            {
                CalculateGameData();
                if (States[UnitType].active)
                {
                    animator.Play(AnimHash.Invoked);
                }
                else
                {
                    animator.Play(AnimHash.Ready);
                }
            }
        }
        else
        {
            animator.Play(AnimHash.Locked);
        }

        LateUpdate();
    }

    /// <summary>
    /// An empty or null string clears both looks and stunMax. "freeze" shows frozen. Any other
    /// string shows stunned. The given time is stored as stunMax, which Reset leaves alone, so it
    /// persists until this method clears it.
    /// </summary>
    internal void setStunEffect(string stunHUDEffect, float time = 0f)
    {
        switch (stunHUDEffect)
        {
            case null:
            case "":
                if (animHasParams.IsFrozen)
                {
                    animator.SetBool(AnimHash.IsFrozen, false);
                }
                if (animHasParams.IsStunned)
                {
                    animator.SetBool(AnimHash.IsStunned, false);
                }
                States[UnitType].stunMax = 0f;
                break;
            case "freeze":
                if (animHasParams.IsFrozen)
                {
                    animator.SetBool(AnimHash.IsFrozen, true);
                }
                if (animHasParams.IsStunned)
                {
                    animator.SetBool(AnimHash.IsStunned, false);
                }
                States[UnitType].stunMax = time;
                break;
            default:
                if (animHasParams.IsStunned)
                {
                    animator.SetBool(AnimHash.IsStunned, true);
                }
                if (animHasParams.IsFrozen)
                {
                    animator.SetBool(AnimHash.IsFrozen, false);
                }
                States[UnitType].stunMax = time;
                break;
        }
    }

    internal void setShoveEffect(string shoveHUDEffect, float time = 0f)
    {
        if (animHasParams.IsShoved)
        {
            // Any non-empty string turns on the shoved look.
            animator.SetBool(AnimHash.IsShoved, !string.IsNullOrEmpty(shoveHUDEffect));
        }
    }

    private void CalculateGameData()
    {
        // The frame counter is static, so the work runs once per frame no matter how many buttons
        // call it.
        if (frameTime == Time.frameCount)
        {
            return;
        }

        GameManager gameManager = GameManager.Instance;
        frameTime = Time.frameCount;

        foreach (Common.UnitType type in Enum.GetValues(typeof(Common.UnitType)))
        {
            // Every state is reset first, so types with no unit on the field end up inactive with
            // zero health. The invoked timers only run down while the game is not paused.
            States[type].Reset(gamePaused);
        }

        Common.Simulation simulation = gameManager.GetSimulation();
        if (simulation == null)
        {
            // With no simulation, every state stays reset and currentTier keeps its old value.
            return;
        }
        // Keeps only Unit objects of a real type that belong to the player's profile id. If two
        // objects share a type, the later one overwrites the earlier.
        IEnumerable<Common.GameObject> ownUnits = simulation.GetObjects().Where(o =>
            o.type == Common.GameObjectType.Unit &&
            o.unitType != Common.UnitType.None &&
            o.owner == gameManager.GetPlayerConfig().profile.id);

        foreach (Common.GameObject unit in ownUnits)
        {
            UnitState state = States[unit.unitType];
            state.active = true;
            state.health = unit.health;

            Messages.UnitStats stats = unit.Stats;
            state.maxHealth = stats.hp;
            state.maxShield = stats.shield;

            Common.ShieldComponent shieldComponent = unit.ShieldComponent;
            state.shield = shieldComponent == null ? 0f : shieldComponent.shield;
            state.stunCooldown = unit.stunCooldown;

            Messages.UnitStats original = unit.StatsComponent.Original;
            Messages.UnitStats current = unit.Stats;
            state.rooted = current.speed == 0f;
            // Compares physical plus magic dps against the unit's original stats. The regen
            // difference is positive while healing and negative while burning.
            state.dpsUp = current.dps + current.magic_dps > original.dps + original.magic_dps;
            state.hp_regen = current.hp_regen - original.hp_regen;
        }

        currentTier = gameManager.GetPlayerTier();
    }

    private void OnResumeGame(Common.Parameters obj)
    {
        // The pause flag is static, so one message pauses the invoked timers of all types.
        gamePaused = false;
    }

    private void OnPauseGame(Common.Parameters obj)
    {
        gamePaused = true;
    }

    public static void UnitDeployed(Common.UnitType unit)
    {
        States[unit].invoked = IS_INVOKED_TIME;
    }

    internal static Hud_HeroDeploy Get(Common.UnitType UnitType)
    {
        // Returns the first registered button of that type, or null.
        return all.Find(o => o.UnitType == UnitType);
    }

    internal static class AnimHash
    {
        /// <summary>
        /// The lower-case names and DpsUp are bool parameters for SetBool. Locked, ready, invoked
        /// and countdown are state names passed to Play.
        /// </summary>
        public static int IsLocked = Animator.StringToHash("isLocked");
        public static int IsInvoked = Animator.StringToHash("isInvoked");
        public static int IsSelected = Animator.StringToHash("isSelected");
        public static int HasCooldown = Animator.StringToHash("hasCooldown");
        public static int HasPwCooldown = Animator.StringToHash("hasPwCooldown");
        public static int HasMana = Animator.StringToHash("hasMana");
        public static int IsFrozen = Animator.StringToHash("isFrozen");
        public static int IsStunned = Animator.StringToHash("isStunned");
        public static int IsShoved = Animator.StringToHash("isShoved");
        public static int IsRooted = Animator.StringToHash("isRooted");
        public static int IsBurning = Animator.StringToHash("isBurning");
        public static int IsHealing = Animator.StringToHash("isHealing");
        public static int DpsUp = Animator.StringToHash("DpsUp");
        public static int Locked = Animator.StringToHash("Locked");
        public static int Ready = Animator.StringToHash("ready");
        public static int Invoked = Animator.StringToHash("invoked");
        public static int Countdown = Animator.StringToHash("countdown");
    }

    internal class AnimHasParameter
    {
        internal bool IsLocked { get; private set; }
        internal bool IsInvoked { get; private set; }
        internal bool IsSelected { get; private set; }
        internal bool HasCooldown { get; private set; }
        internal bool HasPwCooldown { get; private set; }
        internal bool HasMana { get; private set; }
        internal bool IsStunned { get; private set; }
        internal bool IsFrozen { get; private set; }
        internal bool IsRooted { get; private set; }
        internal bool IsShoved { get; private set; }
        internal bool IsBurning { get; private set; }
        internal bool IsHealing { get; private set; }
        internal bool DpsUp { get; private set; }

        /// <summary>
        /// Scans the controller's parameter list once per name. This has to run after the animator
        /// is assigned, which is why Start calls it.
        /// </summary>
        internal void Set(Animator animator)
        {
            IsLocked = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.IsLocked) != null;
            IsInvoked = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.IsInvoked) != null;
            IsSelected = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.IsSelected) != null;
            HasCooldown = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.HasCooldown) != null;
            HasPwCooldown = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.HasPwCooldown) != null;
            HasMana = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.HasMana) != null;
            IsStunned = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.IsStunned) != null;
            IsFrozen = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.IsFrozen) != null;
            IsRooted = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.IsRooted) != null;
            IsShoved = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.IsShoved) != null;
            IsBurning = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.IsBurning) != null;
            IsHealing = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.IsHealing) != null;
            DpsUp = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.DpsUp) != null;
        }
    }

    /// <summary>
    /// Per-type snapshot. Reset clears the per-frame fields but keeps stunMax, maxShield, rooted,
    /// dpsUp and hp_regen from the last frame the unit existed, and LateUpdate gates those on
    /// active.
    /// </summary>
    internal class UnitState
    {
        public bool active;
        public float invoked;
        public bool rooted;
        public float health;
        public float maxHealth;
        public float maxShield;
        public float shield;
        public float stunCooldown;
        public float stunMax;
        public float hp_regen;
        public bool dpsUp;

        public void Reset(bool gamePaused)
        {
            active = false;
            // Decreases without a floor, so it goes negative. Checks use > 0 and <= 0. At 60 fps
            // it drops by about 0.0167 per frame.
            invoked -= gamePaused ? 0f : Time.deltaTime;
            health = 0f;
            maxHealth = 0f;
            shield = 0f;
            stunCooldown = 0f;
        }

        internal void HardReset()
        {
            // Passes true so that this reset does not shorten the timer before it is zeroed.
            Reset(true);
            invoked = 0f;
        }
    }
}

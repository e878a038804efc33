/*
 * Builds and drives the overhead bars for one character: a health bar, an optional shield bar
 * nested under it, and, for the local player's units, a power-up bar and a retreat icon. Awake
 * caches both cameras and subscribes to the click and game-finished messages. SetModel then
 * creates the bars, so it must follow Awake, because the bar root is made under the UI camera's
 * parent. Each LateUpdate projects the character's anchor into the UI camera, moves the bar root
 * there, and turns each bar on or off by comparing current values with those captured in SetModel.
 * Cleanup destroys the bars once, at game end or when this component is destroyed.
 */
using Common;
using InGame.Utils;
using UnityEngine;
using GameObject = UnityEngine.GameObject;

public class CharacterUI : MonoBehaviour
{
    public Transform anchorPoint;
    private GameObject healthBarObj;
    private GameObject shieldBarObj;
    private GameObject powerBarObj;
    private GameObject baseObj;
    private GameObject retreatIcon;
    private Camera mGameCamera;
    private Camera mUICamera;
    private Common.GameObject model;
    private bool isInitialized;
    private MoveComponent moveComponent;
    /// <summary>
    /// initialHealth and initialShield are captured once in SetModel as the baseline for showing
    /// bars.
    /// </summary>
    private float initialHealth;
    private float initialShield;
    private HintViewer hintViewer;
    /// <summary>
    /// Read from ModelConnection in Awake and passed to PowerBar.Initialize; stays 0 when there is
    /// no ModelConnection.
    /// </summary>
    private int powerupChainNumber;

    /// <summary>
    /// Added to the bar prefabs' local positions when the bars are first created: the shield bar
    /// within the health bar, the power bar within the root.
    /// </summary>
    public Vector3 shieldBarOffset = new Vector3(0, 8.5f, 0);
    public Vector3 powerBarOffset = new Vector3(0, -7.5f, 0);

    public CharacterUI() { }

    void Awake()
    {
        Messenger<GameObject, string>.AddListener(MessengerEventsEnum.UNIT_CLICKED, OnUnitClicked);
        Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);

        hintViewer = gameObject.GetComponent<HintViewer>();

        mGameCamera = NGUITools.FindCameraForLayer(gameObject.layer);
        mUICamera = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("Ui menus"));

        var modelConnection = GetComponent<ModelConnection>();
        if (modelConnection)
        {
            powerupChainNumber = modelConnection.powerupChainNumber;
        }
    }

    /// <summary>
    /// Captures the baseline values before building bars; calling it again reuses existing bar
    /// objects and reinitializes them with the new model.
    /// </summary>
    public void SetModel(Common.GameObject model) 
    { 
        this.model = model; 
        initialHealth = model.health;
        initialShield = model.Stats.shield;
        moveComponent = model.MoveComponent;
        InitializeCharacterUI();
    }

    private void InitializeRetreatIcon()
    {
        // The retreat icon sits in world space under anchorPoint, unlike the bars, which live
        // under the UI root.
        retreatIcon = Instantiate(Resources.Load("Hints/Retreating")) as GameObject;
        retreatIcon.name = "RetreatIcon_" + name;
        retreatIcon.transform.SetParent(anchorPoint);
        retreatIcon.transform.localPosition = Vector3.zero;
        retreatIcon.SetActive(false);
    }

    /// <summary>
    /// Minions get the small bar prefabs and no resizing; units, invokers and towers get full bars
    /// sized by max hp; other types get only the empty root.
    /// </summary>
    void InitializeCharacterUI()
    {
        isInitialized = true;
        InitializeBase();

        var type = model.type;
        switch (type)
        {
            case Common.GameObjectType.Minion:
                InitializeHealthBar("_small");
                InitializeShield("_small");
                break;

            case Common.GameObjectType.Unit:
                InitializeHealthBar();
                InitializeShield();
                SetBarsSize();
                
                // Only the local player's units get a retreat icon and a power-up bar.
                if (model.team == GameManager.Instance.GetPlayerTeam())
                {
                    InitializeRetreatIcon();
                    InitializePowerup();
                }
                break;

            case Common.GameObjectType.Invoker:
            case Common.GameObjectType.Tower:
                InitializeHealthBar();
                InitializeShield();
                SetBarsSize();
                break;
        }
    }

    /// <summary>
    /// One root per character, named after it, under the UI camera's parent, so all bars move
    /// together when LateUpdate places it.
    /// </summary>
    void InitializeBase(string suffix = "")
    {
        if (baseObj == null)
        {
            baseObj = mUICamera.transform.parent.gameObject.CreateEmptyChild("Bars_" + name);
        }
    }

    void InitializeHealthBar(string suffix = "")
    {
        if (healthBarObj == null)
        {
            GameObject aux = Resources.Load("Characters_UIs/HealthBar" + suffix) as GameObject;
            healthBarObj = NGUITools.AddChild(baseObj, aux);
            // Strips Unity's clone suffix so the bar keeps the prefab's plain name.
            healthBarObj.name = healthBarObj.name.Replace("(Clone)", string.Empty);
        }

        healthBarObj.GetComponent<HealthBar>().Initialize(model);
    }

    void InitializeShield(string suffix = "")
    {
        // Without a ShieldComponent no shield bar is made, and LateUpdate treats the shield as 0.
        var shieldComp = model.ShieldComponent;
        if (shieldComp != null)
        {
            if (shieldBarObj == null)
            {
                GameObject aux = Resources.Load("Characters_UIs/ShieldBar" + suffix) as GameObject;
                // Parented to the health bar, so it follows that bar's position.
                shieldBarObj = NGUITools.AddChild(healthBarObj, aux);
                shieldBarObj.name = "ShieldBar_" + name;
                shieldBarObj.transform.localPosition += shieldBarOffset;
                shieldBarObj.name = shieldBarObj.name.Replace("(Clone)", string.Empty);
            }
            shieldBarObj.GetComponent<ShieldBar>().Initialize(model); 
        }
    }

    void InitializePowerup(string suffix = "")
    {
        var powerComp = model.PowerupComponent;
        if (powerComp != null)
        {
            if (powerBarObj == null)
            {
                GameObject aux = Resources.Load("Characters_UIs/PowerUpBar" + suffix) as GameObject;
                powerBarObj = NGUITools.AddChild(baseObj, aux);
                powerBarObj.name = powerBarObj.name.Replace("(Clone)", string.Empty);
                powerBarObj.transform.localPosition += powerBarOffset;
            }
            powerBarObj.GetComponent<PowerBar>().Initialize(model, powerupChainNumber);
        }
    }

    /// <summary>
    /// Scales bars by max hp between 800 and 2500: hp 1650 gives lerp 0.5, so the health bar is 96
    /// by 9 and the shield bar 96 by 6, since the int cast drops the fraction of 6.5. Hp at or
    /// below 800 gives the minimum sizes; hp at or above 2500 gives the maximum.
    /// </summary>
    private void SetBarsSize()
    {
        float minSize = 800;
        float maxSize = 2500;

        float minWidth = 64;
        float maxWidth = 128;
        float minHeight = 6;
        float maxHeight = 12;

        float minShieldWidth = 64;
        float maxShieldWidth = 128;
        float minShieldHeight = 4;
        float maxShieldHeight = 9;

        float minPowerWidth = 64;
        float maxPowerWidth = 128;
        float minPowerHeight = 4;
        float maxPowerHeight = 9;

        float lerp = Mathf.InverseLerp(minSize, maxSize, (float)model.Stats.hp);

        UISprite sprite = healthBarObj.GetComponent<UISprite>();
        sprite.width =  (int)Mathf.Min(Mathf.Lerp(minWidth, maxWidth, lerp), maxWidth);
        sprite.height = (int)Mathf.Min(Mathf.Lerp(minHeight, maxHeight, lerp), maxHeight);

        if (shieldBarObj)
        {
            sprite = shieldBarObj.GetComponent<UISprite>();
            sprite.width = (int)Mathf.Min(Mathf.Lerp(minShieldWidth, maxShieldWidth, lerp), maxShieldWidth);
            sprite.height = (int)Mathf.Min(Mathf.Lerp(minShieldHeight, maxShieldHeight, lerp), maxShieldHeight);
        }

        if (powerBarObj)
        {
            sprite = shieldBarObj.GetComponent<UISprite>();
            sprite.width = (int)Mathf.Min(Mathf.Lerp(minPowerWidth, maxPowerWidth, lerp), maxPowerWidth);
            sprite.height = (int)Mathf.Min(Mathf.Lerp(minPowerHeight, maxPowerHeight, lerp), maxPowerHeight);
        }
    }

    /// <summary>
    /// Removes both Messenger listeners added in Awake so no handler still points at this destroyed
    /// component.
    /// </summary>
    void OnDestroy()
    {
        Cleanup();
        Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
        Messenger<GameObject, string>.RemoveListener(MessengerEventsEnum.UNIT_CLICKED, OnUnitClicked);
    }

    /// <summary>
    /// isInitialized makes the teardown run once, so the game-finished message followed by
    /// OnDestroy does not destroy the bars twice; disabling the component also stops LateUpdate.
    /// </summary>
    void Cleanup()
    {
        if (!isInitialized)
            return;

        isInitialized = false;
        enabled = false;

        RemoveBarsFromList();
        if (healthBarObj != null)
        {
            Destroy(healthBarObj);
            healthBarObj = null;
        }
        if (shieldBarObj != null)
        {
            Destroy(shieldBarObj);
            shieldBarObj = null;
        }
        if (powerBarObj != null)
        {
            Destroy(powerBarObj);
            powerBarObj = null;
        }
        if (retreatIcon != null)
        {
            Destroy(retreatIcon);
            retreatIcon = null;
        }
    }

    void LateUpdate()
    {
        // On screen means in front of the camera (z above 0) and strictly inside 0 to 1 on both
        // axes; off screen, the root keeps its last position and is hidden below.
        Vector3 viewportPos = mGameCamera.WorldToViewportPoint(anchorPoint.position);

        bool inViewport = viewportPos.z > 0f &&
                          viewportPos.x > 0f && viewportPos.x < 1f &&
                          viewportPos.y > 0f && viewportPos.y < 1f;

        if (inViewport)
        {
            if (baseObj != null)
            {
                // The UI camera's negated z is used as the depth, so the converted point sits at
                // that camera's distance from z 0.
                viewportPos.z = -mUICamera.transform.position.z;
                baseObj.transform.position = mUICamera.ViewportToWorldPoint(viewportPos);
            }
        }

        // Retreating needs a live model with a MoveComponent whose Retreating flag is set; while
        // it is true, the hint viewer's target display is turned off.
        bool retreating = model != null && model.health > 0 && moveComponent != null && moveComponent.Retreating;

        if (retreatIcon)
        {
            retreatIcon.SetActive(retreating);
        }
        if (hintViewer)
        {
            hintViewer.ShowTargets = !retreating;
        }

        if (inViewport && baseObj != null && model != null && model.health > 0)
        {
            if (baseObj)
                baseObj.SetActive(true);

            var shieldComp = model.ShieldComponent;
            var shield = shieldComp != null ? shieldComp.shield : 0;
            
            // Shield bar: shown only while some shield remains and it differs from the captured
            // starting shield.
            bool shouldShowShieldBar = shield > 0 && shield != initialShield;

            Messages.UnitStats stats = model.Stats;
            // The health bar appears once anything has changed from the baseline: max hp, current
            // health, base shield, a shield below the start, or a visible shield bar. Example: a
            // unit still at its starting health, with an unchanged shield, keeps the health bar
            // hidden.
            bool shouldShowHealthBar = stats.hp != initialHealth || 
                                       model.health != initialHealth || 
                                       stats.shield != initialShield || 
                                       shield < initialShield || 
                                       shouldShowShieldBar;

            bool shouldShowPowerBar = powerBarObj != null && powerBarObj.GetComponent<PowerBar>().MustShow();

            if (healthBarObj != null)
                healthBarObj.SetActive(shouldShowHealthBar);
            if (shieldBarObj != null)
                shieldBarObj.SetActive(shouldShowShieldBar);
            if (powerBarObj != null)
                powerBarObj.SetActive(shouldShowPowerBar);

            // When neither the health bar nor the power bar is visible, the bars are taken off
            // their lists, as Hide does.
            if (!shouldShowHealthBar && !shouldShowPowerBar)
            {
                RemoveBarsFromList();
            }
        }
        else
        {
            Hide();
        }
    }

    /// <summary>
    /// Public; the next LateUpdate activates the root again while the character is alive and on
    /// screen.
    /// </summary>
    public void Hide()
    {
        RemoveBarsFromList();

        if (baseObj)
            baseObj.SetActive(false);
    }

    void RemoveBarsFromList()
    {
        if (healthBarObj != null)
        {
            healthBarObj.GetComponent<HealthBar>().RemoveFromList();
        }
        if (shieldBarObj != null)
        {
            shieldBarObj.GetComponent<ShieldBar>().RemoveFromList();
        }
        if (powerBarObj != null)
        {
            powerBarObj.GetComponent<PowerBar>().RemoveFromList();
        }
    }

    public void OnUnitClicked(GameObject obj, string owner)
    {

    }

    /// <summary>
    /// Tears the bars down at game end; the listeners stay until OnDestroy.
    /// </summary>
    private void OnGameFinished()
    {
        Cleanup();
    }
}

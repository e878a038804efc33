/*
 * Runs the gacha box screen. A drag or call to OpenBox removes the first queued box from the local
 * profile and sends "GachaThrow" to the server. When a "GachaAnswer" message arrives, ShowRewards
 * waits for the minimum open time and for any earlier reward, applies the rewards to the profile,
 * sets Animator triggers and places one reward object per anchor, plus tooltip widgets. A box tap,
 * a click or the hero panel buttons then call Advance, which ends the round and sends
 * "ProfileRequest". The static isPlaying flag keeps a second opening waiting until the
 * PROFILE_LOADED listener or OnDestroy clears it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using InGame.Utils;
using Lanes;
using Common;
using ServiceMessages;
using System;
using GameObject = UnityEngine.GameObject;
using Gacha = ServiceMessages.Gacha;

public class GachaController : MonoBehaviour
{
    /// <summary>
    /// Each trigger call on this Animator is guarded by the matching animHasParam flag, so
    /// parameters missing from the controller are skipped.
    /// </summary>
    public Animator gatcha3d;
    /// <summary>
    /// Cross-fade duration, in seconds, used by OnDragOver and OnDragOut when switching between the
    /// idle and hover states.
    /// </summary>
    public float boxRotateAccelerationTime = .5f;
    /// <summary>
    /// The length of this array also caps how many reward objects are shown for one opening; extra
    /// rewards are not placed.
    /// </summary>
    [Comment("They are picked at random when releasing rewards.")]
    public Transform[] rewardAnchors = new Transform[0];
    /// <summary>
    /// ChangeBoxesImages indexes slots 0 to 2, so this array needs at least three entries.
    /// </summary>
    public GameObject[] boxes;
    public UILabel title;
    public UILabel boxesNum;
    public GameObject arrow;
    public GameObject dragToOpen;
    public GameObject boxesUI;
    public GameObject dragDropRoot;
    public GatchaBoxDragDropItem gatchaBoxDragDrop;

    /// <summary>
    /// If one of these prefabs is null, rewards of that kind get no tooltip widget.
    /// </summary>
    public GameObject widgetPrefabMaterials, widgetPrefabGems, widgetPrefabTokens;

    /// <summary>
    /// Filled in ShowRewards and destroyed in CleanRewards together with the anchors' children.
    /// </summary>
    private List<GameObject> widgetsToDestroy = new List<GameObject>();

    private GameObject prize;
    private GameObject newUnitUnlocked;

    public GameObject tap_to_continue;
    public GameObject gatcha_box;
    public GameObject panelGatcha;

    /// <summary>
    /// Box table id of the box being opened, taken in OpenBoxCoroutine and sent with the tracking
    /// events in ShowRewards.
    /// </summary>
    private string boxId;

    public Collider endpos_collider;

    public GameObject panelNewHeroUnlocked;
    public Transform rewardHeroUnlockAnchor;

    /// <summary>
    /// Set in Awake, so the most recently awakened controller is the one exposed.
    /// </summary>
    public static GachaController Instance { get; private set; }

    /// <summary>
    /// Seconds that must pass between starting to open a box and showing its rewards, even if the
    /// server answers sooner.
    /// </summary>
    public float minimumWaitBoxOpen = 1f;

    /// <summary>
    /// Static, so it is shared by every controller. Set in OpenBoxCoroutine and cleared only by
    /// ProfileLoaded and OnDestroy; while true, a new opening waits.
    /// </summary>
    public static bool isPlaying = false;

    /// <summary>
    /// Counts down every frame and may go negative; ShowRewards looks only at whether it is still
    /// positive. Example: minimumWaitBoxOpen 1, answer after 0.3 s, so about 0.7 s is left to wait.
    /// </summary>
    private float boxOpenWait;
    /// <summary>
    /// Id of the hero shown on the unlock panel, read by HeroUnlockViewNow and cleared in
    /// EndRewardsProcess.
    /// </summary>
    private string heroUnlock;

    /// <summary>
    /// Set by ShowRewards and cleared only by TokensReceived; a later ShowRewards polls each frame
    /// until it is false.
    /// </summary>
    private bool waitingForPrevReward = false;

    [Comment("When the component is enabled, the tweens of this group are set to the end state, and then disabled")]
    public int[] resetTweenIds = new int[] {40};

    /// <summary>
    /// Sample(1, false) moves each tween to its end pose before it is disabled.
    /// GetComponentsInChildren without includeInactive skips tweens on inactive objects.
    /// </summary>
    public void ResetTweens()
    {
        var tweens = gameObject.GetComponentsInChildren<UITweener>()
            .Where(tween => resetTweenIds.Contains(tween.tweenGroup));
        foreach (var tween in tweens) {
            tween.Sample(1, false);
            tween.enabled = false;
        }
    }

    void Update()
    {
        // Decremented without a lower bound; only its sign is used.
        boxOpenWait -= Time.deltaTime;
    }

    /// <summary>
    /// True only after ShowRewards has run and before EndRewardsProcess, and only while an opening
    /// is in progress. rewardsReceived starts true, so isPlaying decides it before the first
    /// opening.
    /// </summary>
    public bool RewardsReady
    {
        get
        {
            return rewardsReceived && isPlaying;
        }
    }

    void Awake()
    {
        Instance = this;
        // Checks once which trigger parameters the Animator has. gatcha3d must be assigned here
        // because Set reads its parameters.
        animHasParam.Set(gatcha3d);
    }

    /// <summary>
    /// The static flag is reset so a later controller is not blocked. Listeners are removed only
    /// once Start has reached the end of its setup.
    /// </summary>
    void OnDestroy()
    {
        isPlaying = false;
        if (initialized)
        {
            ClientSession.instance.OnMessage -= OnMessage;
            Messenger.RemoveListener(MessengerEventsEnum.GACHA_BOX_TAP, BoxTapCallBack);
            Messenger.RemoveListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);
        }
    }

    /// <summary>
    /// Runs as a coroutine: the Messenger listeners are added at once, but the server message
    /// handler is attached only after polling every frame until the session is connected.
    /// </summary>
    System.Collections.IEnumerator Start()
    {
        arrow.SetActive(false);
        InitGatcha();
        UpdateThrows(0);

        Messenger.AddListener(MessengerEventsEnum.GACHA_BOX_TAP, BoxTapCallBack);
        Messenger.AddListener(MessengerEventsEnum.PROFILE_LOADED, ProfileLoaded);

        while (!ClientSession.IsConnected)
            yield return null;

        ClientSession.instance.OnMessage += OnMessage;

        tap_to_continue.SetActive(false);

        initialized = true;
    }

    /// <summary>
    /// Refreshes the queued-box slots and the 3D box mesh each time the panel is shown, and snaps
    /// group 40 tweens to their end.
    /// </summary>
    void OnEnable()
    {
        UpdateThrows(0,true);

        ChangeBoxMesh();
        ResetTweens();
    }

    void OnDisable()
    {
        Messenger<bool>.Broadcast(MessengerEventsEnum.UPDATE_INVENTORY_NOTIFICATIONS, true);
	}

    /// <summary>
    /// Only "GachaAnswer" messages are handled. Passing interactable false keeps the box from being
    /// dragged again while rewards play, and CleanRewards removes the previous round's objects
    /// before new ones are placed.
    /// </summary>
    void OnMessage(Message m)
    {
        if (m.Type == "GachaAnswer")
        {
            var msg = new GachaAnswer();
            msg.ParseFromMessage(m);
            gachaAnswer = msg;
            UpdateThrows(0,true,false);
			arrow.SetActive(false);
            CleanRewards();
			StartCoroutine(ShowRewards());
        }
    }

    /// <summary>
    /// Latest server answer, read by ShowRewards after its waits and cleared in EndRewardsProcess.
    /// </summary>
    GachaAnswer gachaAnswer;

    /// <summary>
    /// Each step waits before touching shared state: first the remaining open time, then any
    /// earlier reward still held by waitingForPrevReward. Only after that does it claim the flag
    /// and show this answer.
    /// </summary>
    System.Collections.IEnumerator ShowRewards()
    {
        if (boxOpenWait > 0)
            yield return new WaitForSeconds(boxOpenWait);

        while(waitingForPrevReward) {
            yield return null;
        }
        waitingForPrevReward = true;
		PlayTweens.ResetAndPlay(gameObject,40);

        rewardsReceived = true;
		if(gatchaBoxDragDrop)
			gatchaBoxDragDrop.interactable = true;

        // The reward is applied to the profile before the widgets are built, because the widgets'
        // total labels read the profile data.
        var bundle = Bundle.Pack(gachaAnswer.rewards);
		Model.Profile.Reward(bundle, PlayerProfile.Instance.data, Content.Parser);
        
		// Sets the opening trigger and clears the End trigger set in OpenBoxCoroutine in case it
		// has not yet been consumed.
		if(gatcha3d)
		{
            if(animHasParam.OpenBox )
				gatcha3d.SetTrigger(AnimHash.OpenBox);
            if (animHasParam.End)
                gatcha3d.ResetTrigger(AnimHash.End);
		}

		// Only the first unlocked hero gets the unlock panel. NewHero and Rewards are set as a
		// pair, one set and the other reset, so only one branch can fire.
		if(bundle.heroUnlocks.Count > 0)
        {
            ShowHeroUnlock(bundle.heroUnlocks[0]);
            if (animHasParam.NewHero)
                gatcha3d.SetTrigger(AnimHash.NewHero);
            if (animHasParam.RegularReward)
                gatcha3d.ResetTrigger(AnimHash.RegularReward);
        }
		else
		{
            if (animHasParam.RegularReward)
                gatcha3d.SetTrigger(AnimHash.RegularReward);
            if (animHasParam.NewHero)
                gatcha3d.ResetTrigger(AnimHash.NewHero);
		}

		// The shuffle gives a random order of anchor indices. Example: 5 unpacked rewards and 3
		// anchors gives a permutation of 0 to 2, and the loop stops after 3 are placed. With 2
		// rewards and 3 anchors, the permutation has 2 entries and the loop simply ends.
		var unpackedBundle = bundle.Unpack();
		//Assumes that there are not more rewards than anchors
		var randomOrder = Enumerable.Range(0, Math.Min(unpackedBundle.Count, rewardAnchors.Length)).Shuffle(new System.Random()).ToArray();
		int rewardCount = 0;

        foreach (var rewardBundle in unpackedBundle)
		{
			GameObject widget;
            var rewardObject = InstantiateReward(rewardBundle,bundle.heroUnlocks,out widget);
            // A reward with no recognised kind or a missing resource returns null and does not use
            // up an anchor index.
            if(rewardObject != null)
            {
				var achor = rewardAnchors[randomOrder[rewardCount]];
                rewardObject.transform.SetParent(achor, false);
                // When the anchor has a CopyComponents, it is copied onto the reward so the reward
                // picks up the anchor's setup.
                var cc = achor.GetComponent<CopyComponents>();
                if (cc) cc.CopyTo(rewardObject);

                if(widget != null)
                    widgetsToDestroy.Add(widget);

                // Stops once every anchor holds a reward.
                if (++rewardCount >= rewardAnchors.Length)
					break;
            }
        }
        TrackingClient.trackReward(bundle, "gacha_throw", boxId);

        // One unlock_character event is sent per hero unlocked in this answer, each with the
        // player's current level and spender flag.
        foreach (var hu in bundle.heroUnlocks)
        {
            TrackingClient.trackCustomEvent("unlock_character",
                Tracking.Parameters("user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Content.Parser).ToString(),
                "character_id", hu,
                "character_type", Content.UnitsData[hu].category.ToString(),
                "is_spender", (PlayerProfile.Instance.data.has_purchased ? bool.TrueString : bool.FalseString)));
        }
        TrackingClient.trackCustomEvent("open_box",
                   new Dictionary<string, string>() { { "box_type", boxId }, { "user_level", Model.Profile.GetLevel(PlayerProfile.Instance.data, Content.Parser).ToString() } });
    }

    /// <summary>
    /// Resets the hint arrow, the Animator speed and the title to the drag prompt; each reference
    /// is checked for null first.
    /// </summary>
    public void InitGatcha()
    {
        if(arrow)
            arrow.SetActive(true);

        if(gatcha3d)
            gatcha3d.speed = 1;

        if(title)
            title.text = LocUtils.Localize("TID_GATCHA_DRAG_MAGICBOX");
    }

    void BoxTapCallBack()
    {
        Advance();
    }

    /// <summary>
    /// Clears the static opening flag, which lets a waiting OpenBoxCoroutine continue.
    /// </summary>
    void ProfileLoaded()
    {
        isPlaying = false;
    }

    /// <summary>
    /// Returns true only if rewards were on screen and the round was ended. Box taps, clicks and
    /// the hero panel buttons all go through here.
    /// </summary>
    public bool Advance()
    {
        if(RewardsReady)
        {
            EndRewardsProcess();
            return true;
        }
        return false;
    }

    void OnClick()
    {
        Advance();
    }

    /// <summary>
    /// Stores the hero id for HeroUnlockViewNow, shows the unlock panel and hides the tap prompt.
    /// It then loads the hero's altar object under rewardHeroUnlockAnchor, applying that anchor's
    /// CopyComponents if present.
    /// </summary>
    void ShowHeroUnlock(string heroUnlock)
    {
        this.heroUnlock = heroUnlock;

        if(panelNewHeroUnlocked)
            panelNewHeroUnlocked.SetActive(true);
        if (tap_to_continue)
            tap_to_continue.SetActive(false);

        var newHeroUnlock = MainMenuCamera.instance.LoadNewUnlockedHeroAltarObj(heroUnlock,rewardHeroUnlockAnchor);
        var cc = rewardHeroUnlockAnchor.GetComponent<CopyComponents>();
        if (cc) cc.CopyTo(newHeroUnlock);
    }

    /// <summary>
    /// Ends the round. It clears the state that RewardsReady depends on, resets every reward
    /// trigger and fires End, and brings back the drag prompt. It then refreshes the queued-box
    /// display and the 3D mesh for the next box. Reward objects under the anchors are left in place
    /// until CleanRewards runs.
    /// </summary>
    void EndRewardsProcess()
    {
        heroUnlock = string.Empty;
        rewardsReceived = false;

        if(panelNewHeroUnlocked)
            panelNewHeroUnlocked.SetActive(false);

        if (gatcha3d)
        {
            if (animHasParam.IsPlaying)
                gatcha3d.ResetTrigger(AnimHash.IsPlaying);
            if (animHasParam.OpenBox)
                gatcha3d.ResetTrigger(AnimHash.OpenBox);
            if (animHasParam.RegularReward)
                gatcha3d.ResetTrigger(AnimHash.RegularReward);
            if (animHasParam.NewHero)
                gatcha3d.ResetTrigger(AnimHash.NewHero);
            if (animHasParam.End)
                gatcha3d.SetTrigger(AnimHash.End);
        }

        title.text = string.Empty;
		TweenAlpha.Begin(arrow, 1f, 1f);

        if (dragToOpen)
            dragToOpen.SetActive(true);

        Destroy(prize);
        Destroy(newUnitUnlocked);

        gachaAnswer = null;
        UpdateThrows(0,true);
        ChangeBoxMesh();

        if (tap_to_continue)
            tap_to_continue.SetActive(false);

        LabelsManager.instance.UpdateHeader();
        Messenger.Broadcast(MessengerEventsEnum.REWARD_OBTAINED);
        // Asks the server for the profile again after the local changes made when opening.
        ClientSession.instance.Send("ProfileRequest");

        Messenger<bool>.Broadcast(MessengerEventsEnum.UPDATE_INVENTORY_NOTIFICATIONS, true);
    }

    /// <summary>
    /// Covers the reward anchors and the hero unlock anchor, destroying their children and the
    /// tooltip widgets collected in ShowRewards.
    /// </summary>
    void CleanRewards()
    {
		foreach (var rewardAnchor in rewardAnchors.Union(rewardHeroUnlockAnchor.AsSingleElement()))
		{
	        NGUITools.DestroyChildren(rewardAnchor);
		}
		foreach (var widget in widgetsToDestroy)
		{
	        Destroy(widget);
		}
    }

    /// <summary>
    /// Releases waitingForPrevReward, so a ShowRewards coroutine waiting on it can show the next
    /// answer.
    /// </summary>
    public void TokensReceived()
    {
        CleanRewards();
        waitingForPrevReward = false;
        Messenger<bool>.Broadcast(MessengerEventsEnum.UPDATE_INVENTORY_NOTIFICATIONS,true);
    }

    /// <summary>
    /// Kinds are checked in a fixed order: materials, then tokens, then gems. Only the first entry
    /// of each list is looked at, and an id of "None" counts as absent. A bundle matching none of
    /// these yields null for both the object and the widget.
    /// </summary>
    GameObject InstantiateReward(Bundle bundle, List<string> unlockedHeroes, out GameObject widget)
    {
        if(bundle.materials.Count > 0 && bundle.materials[0].id != "None")
            return InstantiateRewardMaterial(bundle, out widget);

        if(bundle.tokens.Count > 0 && bundle.tokens[0].id != "None")
            return InstantiateRewardToken(bundle, unlockedHeroes, out widget);

        if(bundle.gems > 0)
            return InstantiateRewardGems(bundle, out widget);

        widget = null;
        return null;
    }

    /// <summary>
    /// Loads the gem model from Resources and, if a gem widget prefab is set, adds a tooltip
    /// showing the amount won and the profile's gem total. The type, description and sprite parts
    /// are hidden, and the tooltip is disabled. A missing resource logs an error and returns null.
    /// </summary>
    GameObject InstantiateRewardGems(Bundle bundle, out GameObject widget)
    {
        const string path = "Gatcha/Gems/Gem";
        var gem = Instantiate (Resources.Load (path)) as GameObject;
        if(gem)
        {
            gem.name = "Gem";
            if(widgetPrefabGems)
            {
                widget = NGUITools.AddChild(gameObject, widgetPrefabGems);
                var rewardInfo = widget.GetComponent<GachaRewardInfo>();
                rewardInfo.rewardObject = gem;
                rewardInfo.name = "Gem_tooltip";

                if(rewardInfo.newNotification)
                    rewardInfo.newNotification.SetActive(false);
                if(rewardInfo.amount)
                    rewardInfo.amount.text = bundle.gems.ToString();
                if(rewardInfo.rewardType)
                    rewardInfo.rewardType.gameObject.SetActive(false);
                if(rewardInfo.rewardName)
                    rewardInfo.rewardName.text = LocUtils.Localize("TID_GEMS");
                if(rewardInfo.description)
                    rewardInfo.description.gameObject.SetActive(false);
                if(rewardInfo.totalAmount)
                    rewardInfo.totalAmount.text = PlayerProfile.Instance.data.gems.ToString();
                if(rewardInfo.sprite)
                    rewardInfo.sprite.gameObject.SetActive(false);

                rewardInfo.DisableTooltip();
            }
            else
                widget = null;

            return gem;
        }

        Debug.LogError ("Resource not found: " + path);
        widget = null;

        return null;
    }

    /// <summary>
    /// Picks the unit whose token_name matches the token id, taking the first by its order value.
    /// The unit's rarity then selects both the prefab and the type label, and any rarity other than
    /// Rare or Epic uses the common ones.
    /// </summary>
    GameObject InstantiateRewardToken(Bundle bundle, List<string> unlockedHeroes, out GameObject widget)
    {
        var token = bundle.tokens[0];
        var hero = Content.UnitsData.Values.Where(u => u.token_name == token.id).FirstInOrder(u => u.order);

        var tokenPath = string.Empty;
        var rarity = hero.rarity;

        const string tokenCommonPath = "Gatcha/Tokens/Token_common";
        const string tokenRarePath = "Gatcha/Tokens/Token_Rare";
        const string tokenEpicPath = "Gatcha/Tokens/Token_Epic";

        var tokenText = string.Empty;

        switch(rarity)
        {
        case Rarity.Common:
        default:
            tokenPath = tokenCommonPath;
            tokenText = LocUtils.Localize("TID_TOKEN_COMMON");
            break;
        case Rarity.Rare:
            tokenPath = tokenRarePath;
            tokenText = LocUtils.Localize("TID_TOKEN_RARE");
            break;
        case Rarity.Epic:
            tokenPath = tokenEpicPath;
            tokenText = LocUtils.Localize("TID_TOKEN_EPIC");
            break;
        }

        var tokenObj = Instantiate (Resources.Load (tokenPath)) as GameObject;
        if(tokenObj)
        {
            tokenObj.name = "Token_" + hero.id;

            // The child named "token" gets the hero's circle avatar mapped onto its mesh by
            // ChangeUVtoken.
            var token3D = tokenObj.transform.FindChild("token");
            if(token3D)
                ChangeUVtoken(token3D.GetComponent<MeshRenderer>(), hero.id);

            if(widgetPrefabTokens)
            {
                widget = NGUITools.AddChild(gameObject, widgetPrefabTokens);
                var rewardInfo = widget.GetComponent<GachaRewardInfo>();
                rewardInfo.rewardObject = tokenObj;
                rewardInfo.name = tokenObj.name + "_tooltip";

                // The "new" badge shows only when this token's hero is among the heroes unlocked
                // by the same answer.
                if(rewardInfo.newNotification)
                    rewardInfo.newNotification.SetActive(unlockedHeroes.Contains(hero.id));
                if(rewardInfo.amount)
                    rewardInfo.amount.text = token.quantity.ToString();
                if(rewardInfo.rewardType)
                    rewardInfo.rewardType.text = tokenText;
                if(rewardInfo.rewardName)
                    rewardInfo.rewardName.text = LocUtils.Localize(hero.name);
                if(rewardInfo.description)
                    rewardInfo.description.text = LocUtils.Localize("TID_USE_TOKENS_FOR");
                // First needs an entry with this token id in the profile's token list, otherwise
                // it throws.
                if(rewardInfo.totalAmount)
                    rewardInfo.totalAmount.text = PlayerProfile.Instance.data.tokens.First(t => t.id == token.id).quantity.ToString();
                if(rewardInfo.sprite)
                    rewardInfo.sprite.sprite2D = hero.GetAvatarS(Lanes.Avatar.Hud);
            }
            else
                widget = null;

            return tokenObj;
        }

        Debug.LogError ("Resource not found: " + tokenPath);
        widget = null;
        return null;
    }

    /// <summary>
    /// The prefab path is built straight from the material id, so each material needs a matching
    /// prefab under Gatcha/GatchaMaterials.
    /// </summary>
    GameObject InstantiateRewardMaterial(Bundle bundle, out GameObject widget)
    {
        var material = bundle.materials[0];
        var path = "Gatcha/GatchaMaterials/"+material.id;

        var materialObj = Instantiate (Resources.Load (path)) as GameObject;
        if(materialObj)
        {
            materialObj.name = material.id;
            if(widgetPrefabMaterials)
            {
                widget = NGUITools.AddChild(gameObject, widgetPrefabMaterials);
                var rewardInfo = widget.GetComponent<GachaRewardInfo>();
                rewardInfo.rewardObject = materialObj;
                rewardInfo.name = material.id + "_toolTip";
                if(rewardInfo.newNotification)
                    rewardInfo.newNotification.SetActive(false);
                if(rewardInfo.amount)
                    rewardInfo.amount.text = material.quantity.ToString();
                if(rewardInfo.rewardType)
                    rewardInfo.rewardType.text = LocUtils.Localize("TID_MATERIALS");
                // Name and description are filled only when the content table knows this material;
                // otherwise those labels keep their prefab text.
                if(Content.Materials.ContainsKey(material.id))
                {
                    if(rewardInfo.rewardName)
                        rewardInfo.rewardName.text = LocUtils.Localize(Content.Materials[material.id].tid_name);
                    if(rewardInfo.description)
                        rewardInfo.description.text = LocUtils.Localize(Content.Materials[material.id].text_long);
                }
                // As with tokens, First needs the material to exist in the profile list.
                if(rewardInfo.totalAmount)
                    rewardInfo.totalAmount.text = PlayerProfile.Instance.data.materials.First(m => m.id == material.id).quantity.ToString();
                if(rewardInfo.sprite)
                    rewardInfo.sprite.gameObject.SetActive(false);
            }
            else
                widget = null;

            return materialObj;
        }

        Debug.LogError ("Resource not found: " + path);
        widget = null;
        return null;
    }

    /// <summary>
    /// Maps an avatar sprite's rectangle in its atlas texture onto the mesh as texture scale and
    /// offset. Example: 1024×1024 texture, rect x 256, y 512, w 128, h 128 gives scale (0.125,
    /// 0.125) and offset (0.25, 0.5). Nothing changes if the renderer, material, sprite or texture
    /// is missing.
    /// </summary>
    void ChangeUVtoken(Renderer renderer, string heroName)
    {
        if(renderer != null && renderer.material != null)
        {
            var image = heroName.GetUnitAvatar(Lanes.Avatar.Circle);
            if (image && image.texture)
            {
                float textureWidth = image.texture.width;
                float textureHeight = image.texture.height;

                renderer.material.SetTexture("_MainTex", image.texture);
                float scaleX = image.rect.width / textureWidth;
                float scaleY = image.rect.height / textureHeight;

                float offsetX = image.rect.x / textureWidth;
                float offsetY = image.rect.y / textureHeight;

                renderer.material.SetTextureScale("_MainTex", new Vector2(scaleX, scaleY));
                renderer.material.SetTextureOffset("_MainTex", new Vector2(offsetX, offsetY));
            }
        }
    }

    /// <summary>
    /// Starts true, so RewardsReady depends only on isPlaying until the first opening sets this to
    /// false.
    /// </summary>
    bool rewardsReceived = true;

    /// <summary>
    /// Cross-fades from the "empty" state to "empty_over" only when the Animator is currently in
    /// "empty". It passes the current normalized time so the loop keeps its phase.
    /// </summary>
    public void OnDragOver()
    {
        if(gatcha3d)
        {
            var currentAnimatorStateInfo = gatcha3d.GetCurrentAnimatorStateInfo(0);
            if(gatcha3d.HasState(0,AnimHash.EmptyOver) && currentAnimatorStateInfo.fullPathHash == AnimHash.Empty)
                gatcha3d.CrossFade(AnimHash.EmptyOver,boxRotateAccelerationTime,0,currentAnimatorStateInfo.normalizedTime);
        }

    }
    /// <summary>
    /// The reverse of OnDragOver: it returns to "empty" only from "empty_over", again keeping the
    /// normalized time.
    /// </summary>
    public void OnDragOut()
    {
        if(gatcha3d)
        {
            var currentAnimatorStateInfo = gatcha3d.GetCurrentAnimatorStateInfo(0);
            if(gatcha3d.HasState(0,AnimHash.Empty) && currentAnimatorStateInfo.fullPathHash == AnimHash.EmptyOver)
                gatcha3d.CrossFade(AnimHash.Empty,boxRotateAccelerationTime,0,currentAnimatorStateInfo.normalizedTime);
        }
    }

    public void OpenBox()
    {
        StartCoroutine(OpenBoxCoroutine());
    }

    /// <summary>
    /// Disables the drag first, then waits for any previous opening to finish before claiming the
    /// static flag. It restarts the minimum open timer, removes the first queued box locally and
    /// tells the server to open one box.
    /// </summary>
    System.Collections.IEnumerator OpenBoxCoroutine()
    {
        if (dragToOpen)
            dragToOpen.SetActive(false);

        if(gatchaBoxDragDrop)
            gatchaBoxDragDrop.interactable = false;

        while (isPlaying)
          yield return null;

        isPlaying = true;
        PlayTweens.ResetAndPlay(gameObject, 39);
        rewardsReceived = false;

        boxOpenWait = minimumWaitBoxOpen;

        if (animHasParam.End)
            gatcha3d.SetTrigger(AnimHash.End);

        // boxId must be read before RemoveAt, since both use index 0 of the queued boxes.
        boxId = Content.Boxes[PlayerProfile.Instance.data.gachas[0].type].id;
        PlayerProfile.Instance.data.gachas.RemoveAt(0);

        TweenAlpha.Begin(arrow, 1f, 0f);

        if(gatcha3d) gatcha3d.speed = 1;

        if (animHasParam.IsPlaying)
            gatcha3d.SetTrigger(AnimHash.IsPlaying);

        if(title) title.text = LocUtils.Localize("TID_GATCHA_UNLOCKING");

        ClientSession.instance.Send("GachaThrow", 1);
        Messenger.Broadcast(MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER);

        Messenger<Parameters>.Broadcast(MessengerEventsEnum.TUTORIAL_GACHA_THROW, new Parameters());
    }

    /// <summary>
    /// Does nothing until the profile is loaded. skip hides that many of the first slots. The arrow
    /// and drag are enabled only if boxes remain, and then they follow showArrow and interactable.
    /// </summary>
    public void UpdateThrows(int skip = 0,bool showArrow = true,bool interactable = true)
    {
        if (PlayerProfile.Instance == null || PlayerProfile.Instance.data == null)
            return;

        var throws = PlayerProfile.Instance.data.gachas.Count;
        ChangeBoxesImages(throws, skip);

        if(arrow) arrow.SetActive(throws > 0 ? showArrow : false);

        if(title) title.text = throws > 0 ? LocUtils.Localize("TID_GATCHA_DRAG_MAGICBOX") : LocUtils.Localize("TID_GATCHA_NO_MAGIC_BOXES");

        if(gatchaBoxDragDrop) gatchaBoxDragDrop.interactable = throws > 0 ? interactable : false;
    }

    /// <summary>
    /// Fills the three visible slots from the queue. Example: 5 boxes with skip 1 shows slots 1 and
    /// 2, hides slot 0 and sets the label to "x4". When count is 0 the label is empty and boxesUI
    /// is hidden.
    /// </summary>
    void ChangeBoxesImages(int throws, int skip)
    {
        var count = throws - skip;
        for (int i = 0; i < 3; i++)
        {
            if(i >= skip && i < throws)
            {
                boxes[i].SetActive(true);
                var box = PlayerProfile.Instance.data.gachas[i];
                ChangeBoxAppearance(box, i);
            }
            else
                boxes[i].SetActive(false);
        }
        
        if(boxesUI)
            boxesUI.SetActive(count > 0);

        if(boxesNum)
            boxesNum.text = count == 0 ? string.Empty : "x"+count;
    }

    /// <summary>
    /// Sets the slot sprite from the box table. For "Guaranteed" boxes, the child named "token"
    /// shows the guaranteed token's 2D sprite, looked up by guaranteed_id as a string; for other
    /// types it is hidden.
    /// </summary>
    void ChangeBoxAppearance(Gacha box, int i)
    {
        var table = Content.Boxes[box.type];
        boxes[i].GetComponent<UISprite>().spriteName = table.image;
        var gimmick = boxes[i].transform.FindChild("token");
        if (gimmick != null)
        {
            if(box.type == "Guaranteed")
            {
                var imageName = Content.GuaranteedBoxes[box.guaranteed_id.ToString()].token + "_token2d";
                gimmick.GetComponent<UISprite>().spriteName = imageName;
                gimmick.gameObject.SetActive(true);
            }
            else
                gimmick.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Replaces the child named "box" under gatcha_box with the prefab named by the first queued
    /// box's image. Nothing changes when the queue is empty.
    /// </summary>
    void ChangeBoxMesh()
    {
        if(PlayerProfile.Instance.data.gachas.Count > 0)
        {
            var meshName = Content.Boxes[PlayerProfile.Instance.data.gachas[0].type].image;

            var oldBox = gatcha_box.transform.FindChild("box").gameObject;
            var newBox = Instantiate(Resources.Load<GameObject>("Gatcha/Boxes/" + meshName));
            newBox.name = "box";
            // Reparented through transform.parent, then reset to the parent's origin.
            newBox.transform.parent = oldBox.transform.parent;
            newBox.transform.localPosition = Vector3.zero;
            Destroy(oldBox);

            // For guaranteed boxes, the token face gets the token's avatar and every frame is
            // switched off. Then one frame is lit by the matching unit's rarity, with common used
            // when no unit matches or the rarity is not Rare or Epic.
            if(PlayerProfile.Instance.data.gachas[0].type == "Guaranteed")
            {
                var change = newBox.GetComponent<GuaranteedGachaBoxPrefab>();
                var tokenName = Content.GuaranteedBoxes[PlayerProfile.Instance.data.gachas[0].guaranteed_id.ToString()].token;
                if(change.token)
                    ChangeUVtoken(change.token, tokenName);

                if (change.frameCommon)
                    change.frameCommon.SetActive(false);
                if (change.frameRare)
                    change.frameRare.SetActive(false);
                if (change.frameEpic)
                    change.frameEpic.SetActive(false);
                if (change.frameLegendary)
                    change.frameLegendary.SetActive(false);

                var unit = Content.UnitsData.FirstOrDefault(kv => kv.Value.token_name == tokenName);
                if (unit.Key != null)
                {
                    var token = newBox.transform.FindChild("Box/token");

                    switch (unit.Value.rarity)
                    {
                        case Rarity.Common:
                        default:
                            if (change.frameCommon)
                                change.frameCommon.SetActive(true);
                            break;
                        case Rarity.Rare:
                            if (change.frameRare)
                                change.frameRare.SetActive(true);
                            break;
                        case Rarity.Epic:
                            if (change.frameEpic)
                                change.frameEpic.SetActive(true);
                            break;
                    }
                }
                else
                {
                    if (change.frameCommon)
                        change.frameCommon.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Refreshes the box slots with the arrow and drag enabled.
    /// </summary>
    public void OnButtonContinuePressed()
    {
        UpdateThrows(0,true);
    }

    /// <summary>
    /// Closes the hero panel and ends the round if rewards are showing.
    /// </summary>
    public void HeroUnlockViewLater()
    {
        panelNewHeroUnlocked.SetActive(false);
        Advance();
    }

    /// <summary>
    /// The hero id is copied first because Advance clears heroUnlock through EndRewardsProcess.
    /// </summary>
    public void HeroUnlockViewNow()
    {
        string hero = heroUnlock;
        Advance();
        PanelHeaderManager.instance.HeroButtonClicked(hero,true,false);
        panelNewHeroUnlocked.SetActive(false);
    }


    /// <summary>
    /// The state hashes use the full "Base Layer." path because they are compared with
    /// fullPathHash. The trigger hashes use the bare parameter names.
    /// </summary>
    internal static class AnimHash
    {
        internal static readonly int Empty = Animator.StringToHash("Base Layer.empty");
        internal static readonly int EmptyOver = Animator.StringToHash("Base Layer.empty_over");
        internal static readonly int IsPlaying = Animator.StringToHash("isPlaying");
        internal static readonly int OpenBox = Animator.StringToHash("isOpening");
        internal static readonly int NewHero = Animator.StringToHash("NewHero");
        internal static readonly int RegularReward = Animator.StringToHash("Rewards");
        internal static readonly int End = Animator.StringToHash("End");
    }

    /// <summary>
    /// Filled once in Awake; a false flag makes every call site skip that trigger, so the
    /// controller can work with Animators that lack some parameters.
    /// </summary>
    internal class AnimHasParam
    {
        internal bool IsPlaying { get; private set; }
        internal bool OpenBox { get; private set; }
        internal bool NewHero { get; private set; }
        internal bool RegularReward { get; private set; }
        internal bool End { get; private set; }

        internal void Set(Animator animator)
        {
            IsPlaying = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.IsPlaying) != null;
            OpenBox = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.OpenBox) != null;
            NewHero = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.NewHero) != null;
            RegularReward = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.RegularReward) != null;
            End = animator.parameters.FirstOrDefault(a => a.nameHash == AnimHash.End) != null;
        }
    }

    /// <summary>
    /// Set at the end of Start, after the server message handler is attached; OnDestroy checks it
    /// before unsubscribing.
    /// </summary>
    bool initialized = false;
    private AnimHasParam animHasParam = new AnimHasParam();
}

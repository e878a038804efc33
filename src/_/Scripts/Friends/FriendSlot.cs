/*
 * Controls one row in the friends lists. It shows a player's profile fields, the online and busy
 * icons and, depending on PanelMode, the friend, request or blocked sub-panel. Its button clicks
 * become FriendsController calls, which show a processing overlay until a response arrives. Gift
 * sending is batched: a first click opens a send window of GIFT_SEND_DELAY seconds, and each
 * further click inside it queues one token and restarts the window. Once the window runs out,
 * Update sends the whole count in one GiftsSend message. OnGiftSendResponse then applies the
 * result to the local profile and redraws the gift state through SetGiftStatus.
 */
using ServiceMessages;
using Lanes;
using UnityEngine;
using Model;
using System.Linq;
using InGame.Utils;

public class FriendSlot : MonoBehaviour
{
    /// <summary>
    /// Seconds without a click after which a gift batch is sent or the tooltip closes.
    /// </summary>
    private const float GIFT_SEND_DELAY = 3f;

    public enum PanelMode
    {
        FriendRequest,
        ClanInvite,
        Friend,
        Blocked,
        SearchResult
    }

    public GameObject ImageOnline;
    public GameObject ImageOffline;
    public GameObject ImageBusy;

    public GameObject PanelRequest;
    public GameObject PanelFriend;
    public GameObject PanelBlocked;
    public GameObject PanelProcessing;
    public UIButton ButtonProfile;
    public UIButton ButtonUnblock;
    public UIButton ButtonAddFriend;
    public UIButton ButtonAcceptFriend;
    public UIButton ButtonRejectFriend;
    public UIButton ButtonSendGift;
    public UILabel LabelGiftsValue;
    public UISprite IconRequestGift;
    public UILabel LabelTokensOwned;
    public GameObject TooltipSendGift;
    public GameObject TooltipNoTokens;
    public UISprite IconGiftSending;
    public UILabel LabelGiftSending;
    public GameObject LabelSentGift;
    public UILabel LabelSentGiftValue;
    public UIAtlas IconGiftAtlasBW;

    private PanelMode currentMode = PanelMode.Friend;

    public PublicProfile profile;
    public GiftStatus giftStatus;

    public bool FriendRequestSent { get; private set; }
    public PanelMode CurrentMode { get { return currentMode; } }
    /// <summary>
    /// False while no profile has been set.
    /// </summary>
    public bool IsOnline { get { return profile != null ? profile.is_online : false; } }
    public bool IsBusy { get; private set; }

    /// <summary>
    /// Tokens queued in the current send window. It is reset only when a new window opens, so it
    /// still holds the sent batch size when the response arrives.
    /// </summary>
    private int GiftSendCount;
    /// <summary>
    /// Seconds left in the send window; zero or below means no window is open.
    /// </summary>
    private float GiftSendingTimer;

    /// <summary>
    /// Set only by InitWithSearchResult and passed as the search source when a friend request is
    /// tracked.
    /// </summary>
    private string trackingSource;

    private bool isGiftStatusSet;
    /// <summary>
    /// The request icon's own atlas, captured on the first SetGiftStatus call so it can be restored
    /// after the black-and-white atlas has been swapped in.
    /// </summary>
    private  UIAtlas iconGiftAtlas;

    void Start()
    {
        if (PanelProcessing)
            PanelProcessing.SetActive(false);

        if (TooltipSendGift)
            TooltipSendGift.SetActive(false);

        if (TooltipNoTokens)
            TooltipNoTokens.SetActive(false);

        if (LabelSentGift)
            LabelSentGift.SetActive(false);
    }

    void Update()
    {
        UpdateSendGift();
    }

    /// <summary>
    /// Friend and SearchResult share the friend panel. ClanInvite matches none of the three, so all
    /// of them end up hidden.
    /// </summary>
    public void EnableMode(PanelMode mode)
    {
        currentMode = mode;

        if (PanelFriend)
            PanelFriend.SetActive(mode == PanelMode.Friend || mode == PanelMode.SearchResult);
        if (PanelRequest)
            PanelRequest.SetActive(mode == PanelMode.FriendRequest);
        if (PanelBlocked)
            PanelBlocked.SetActive(mode == PanelMode.Blocked);
    }

    public void InitWithProfile(PublicProfile profile)
    {
        // Always ends in Friend mode; the InitWith* variants call this first and then switch to
        // their own mode.
        this.profile = profile;

        OnProfileRefresh();
        InitGiftStatus();
        SetOnline(profile.is_online);

        EnableMode(PanelMode.Friend);

        if (ButtonUnblock)
            EventDelegate.Add(ButtonUnblock.onClick, OnButtonUnblockClick);
        if (ButtonProfile)
            EventDelegate.Add(ButtonProfile.onClick, OnButtonProfileClick);
        if (ButtonAddFriend)
            EventDelegate.Add(ButtonAddFriend.onClick, OnButtonAddFriendClick);
        if (ButtonAcceptFriend)
            EventDelegate.Add(ButtonAcceptFriend.onClick, OnButtonAcceptRequestClick);
        if (ButtonRejectFriend)
            EventDelegate.Add(ButtonRejectFriend.onClick, OnButtonDeclineRequestClick);
        if (ButtonSendGift)
            EventDelegate.Add(ButtonSendGift.onClick, OnButtonSendGiftClick);
    }

    public void OnProfileRefresh()
    {
        FillProfileFields fill = GetComponent<FillProfileFields>();
        if (fill) fill.UpdateProfile(profile);
    }

    public void InitWithSearchResult(PublicProfile profile, string source)
    {
        InitWithProfile(profile);
        EnableMode(PanelMode.SearchResult);

        trackingSource = source;
    }

    public void InitWithBlocked(PublicProfile profile)
    {
        InitWithProfile(profile);
        EnableMode(PanelMode.Blocked);
    }

    public void InitWithRequest(PublicProfile profile)
    {
        InitWithProfile(profile);
        EnableMode(PanelMode.FriendRequest);
    }

    public void InitWithClanInvite(PublicProfile profile)
    {
        InitWithProfile(profile);
        EnableMode(PanelMode.ClanInvite);
    }

    public void SetOnline(bool isOnline)
    {
        if (profile != null)
            profile.is_online = isOnline;

        OnStatusRefresh();
    }

    public void SetBusy(bool isBusy)
    {
        IsBusy = isBusy;
        OnStatusRefresh();
    }

    private void OnStatusRefresh()
    {
        // Same icon rules as the profile panel: online and not busy, offline and not busy, online
        // and busy. Offline and busy shows no icon.
        bool isOnline = profile != null && profile.is_online;

        if (ImageOnline)
            ImageOnline.SetActive(isOnline && !IsBusy);

        if (ImageOffline)
            ImageOffline.SetActive(!isOnline && !IsBusy);

        if (ImageBusy)
            ImageBusy.SetActive(isOnline && IsBusy);
    }

    private void InitGiftStatus()
    {
        // A row without a request icon has no gift UI; the token label is used whenever the icon
        // exists.
        if (IconRequestGift != null)
        {
            IconRequestGift.gameObject.SetActive(false);
            LabelTokensOwned.gameObject.SetActive(false);
        }
    }

    public void SetGiftStatus(GiftStatus giftStatus)
    {
        if (IconRequestGift == null)
        {
            return;
        }

        if (!isGiftStatusSet)
        {
            isGiftStatusSet = true;
            iconGiftAtlas = IconRequestGift.atlas;
        }

        this.giftStatus = giftStatus;

        // When Gifts.CanRequestGift holds for the current server time, the request icon and token
        // count are hidden. Otherwise the progress text shows received over total (2 of 5 gives
        // "2/5"), and both sprites use the requested token id followed by "_token2d".
        if (Gifts.CanRequestGift(Lanes.Content.Parser, giftStatus, CurrentServerTime.Instance.now()))
        {
            IconRequestGift.gameObject.SetActive(false);
            LabelTokensOwned.gameObject.SetActive(false);
        }
        else
        {
            if (LabelGiftsValue)
                LabelGiftsValue.text = string.Format("{0}/{1}", giftStatus.gift_request_received, giftStatus.gift_request_total);
            if (IconRequestGift)
            {
                IconRequestGift.gameObject.SetActive(true);
                IconRequestGift.spriteName = giftStatus.gift_request + "_token2d";
            }
            if (IconGiftSending)
                IconGiftSending.spriteName = giftStatus.gift_request + "_token2d";

            if (LabelTokensOwned)
            {
                // This local profile is the player's own PlayerProfile and shadows the slot's
                // profile field. Its token list is searched for the requested token id.
                var profile = PlayerProfile.Instance;
                var inventoryToken = profile.data.tokens.FirstOrDefault(t => t.id == giftStatus.gift_request);

                // The colour atlas and owned count appear only while the request is unfilled and
                // the player holds at least one such token. Otherwise the icon turns
                // black-and-white and the count is hidden.
                if (giftStatus.gift_request_received < giftStatus.gift_request_total && 
                    inventoryToken != null && 
                    inventoryToken.quantity > 0)
                {
                    IconRequestGift.atlas = iconGiftAtlas;
                    LabelTokensOwned.gameObject.SetActive(true);
                    LabelTokensOwned.text = inventoryToken.quantity.ToString();
                }
                else
                {
                	IconRequestGift.atlas = IconGiftAtlasBW;
                    LabelTokensOwned.gameObject.SetActive(false);
                }
            }
        }
    }

    public void ShowProcessing(bool value)
    {
        if (PanelProcessing)
            PanelProcessing.SetActive(value);
    }
    
    /// <summary>
    /// Unlike the other actions, FriendsController.RequestFriend does not show the overlay itself,
    /// so the slot shows it here. FriendRequestSent stays true afterwards.
    /// </summary>
    public void OnButtonAddFriendClick()
    {
        FriendsController.Instance.RequestFriend(profile.id);
        ShowProcessing(true);
        FriendRequestSent = true;

        FriendsController.TrackRequestFriend(profile, trackingSource);
    }

    public void OnButtonAcceptRequestClick()
    {
        FriendsController.Instance.AcceptRequest(profile.id);
        ShowProcessing(true);

        FriendsController.Instance.TrackAcceptFriend(profile);
    }

    public void OnButtonDeclineRequestClick()
    {
        FriendsController.Instance.DeclineRequest(profile.id);
        ShowProcessing(true);

        FriendsController.Instance.TrackRejectFriend(profile);
    }

    public void OnButtonUnblockClick()
    {
        FriendsController.Instance.SetBlocked(profile.id, false);
        ShowProcessing(true);
    }

    public void OnButtonProfileClick()
    {
        FriendsController.Instance.ShowProfile(profile, currentMode == PanelMode.Friend);
    }

    public void OnButtonSendGiftClick()
    {
        var inventoryToken = PlayerProfile.Instance.data.tokens.FirstOrDefault(t => t.id == giftStatus.gift_request);

        // Inside an open window, each click queues one token while the request's remaining room
        // and the owned quantity both allow it. Example with 2 of 5 received and 10 owned: the
        // opening click leaves the count at 0, the next three clicks raise it to 3, and a further
        // click fails 2 + 3 < 5 and changes nothing.
        if (GiftSendingTimer > 0f)
        {
            if (giftStatus.gift_request_received + GiftSendCount < giftStatus.gift_request_total &&
                inventoryToken.quantity > GiftSendCount)
            {
                GiftSendingTimer = GIFT_SEND_DELAY;
                GiftSendCount++;
                LabelSentGiftValue.text = string.Format("x{0}", GiftSendCount);
                // The "xN" counter appears only from the second queued token on, and the text
                // switches from the single to the multiple key at the same point.
                LabelSentGiftValue.gameObject.SetActive(GiftSendCount > 1);
                string text = GiftSendCount <= 1 ? InGame.Utils.LocUtils.Localize("TID_TOKENS_SEND_ONE") : InGame.Utils.LocUtils.Localize("TID_TOKENS_SEND_MULTIPLE");
                LabelSentGift.GetComponent<UILabel>().text = text;
                LabelSentGift.gameObject.SetActive(true);
                LabelGiftSending.gameObject.SetActive(false);
            }
        }
        else if (giftStatus.gift_request_received < giftStatus.gift_request_total)
        {
            if (inventoryToken != null && inventoryToken.quantity > 0)
            {
                GiftSendingTimer = GIFT_SEND_DELAY;
                GiftSendCount = 0;

                TooltipNoTokens.SetActive(false);
                TooltipSendGift.SetActive(true);

                LabelGiftSending.gameObject.SetActive(true);
                LabelSentGift.gameObject.SetActive(false);
            }
            else
            {
                // Without tokens, the warning stays up for GIFT_SEND_DELAY seconds and is then
                // closed by a delayed HideSendTooltip.
                TooltipNoTokens.SetActive(true);
                GiftSendingTimer = 0f;
                Invoke("HideSendTooltip", GIFT_SEND_DELAY);
            }
        }
    }

    private void UpdateSendGift()
    {
        // When the window expires, a GiftsSend message carries the row's profile id, the token id
        // and the queued count. A window with nothing queued just closes the tooltip.
        if (GiftSendingTimer > 0f)
        {
            GiftSendingTimer -= Time.deltaTime;
            if (GiftSendingTimer <= 0f)
            {
                if (GiftSendCount > 0)
                {
                    ClientSession.instance.Send("GiftsSend", profile.id, giftStatus.gift_request, GiftSendCount);
                    ShowProcessing(true);
                }

                // Set to exactly zero so HideSendTooltip's guard passes and the next click opens a
                // fresh window.
                GiftSendingTimer = 0f;
                HideSendTooltip();
            }
        }
    }

    /// <summary>
    /// On failure only the overlay is removed, and the gift state stays as it was.
    /// </summary>
    public void OnGiftSendResponse(Lanes.MetaContentParser metacontent, bool success, int tokensReceived)
    {
        ShowProcessing(false);

        if (success)
        {
            Gifts.SendGift(PlayerProfile.Instance.data, metacontent, giftStatus.gift_request, tokensReceived);
            // The received count grows before SetGiftStatus redraws, so the tracked event reports
            // the new total together with the batch size still held in GiftSendCount.
            giftStatus.gift_request_received += tokensReceived;
            SetGiftStatus(giftStatus);

            FriendsController.Instance.TrackGiftSent(profile, giftStatus, GiftSendCount);
        }
    }

    private void HideSendTooltip()
    {
        // A delayed call from the no-tokens branch does nothing while a send window is open, so it
        // cannot close that window's tooltip early.
        if (GiftSendingTimer <= 0f)
        {
            if (TooltipNoTokens)
                TooltipNoTokens.SetActive(false);

            if (TooltipSendGift)
                TooltipSendGift.SetActive(false);
        }
    }
}

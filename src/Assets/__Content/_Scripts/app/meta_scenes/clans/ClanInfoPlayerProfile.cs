/*
 * Shows the clan a viewed player profile belongs to and the clan actions the local player may take
 * on that profile. init first hides every action button and picks the clan to display: the local
 * clan, the other clan held by the panels controller, or the profile's own summary. It then
 * enables buttons by comparing the local player's role and the clan's capacity with the viewed
 * player's standing. Button handlers broadcast Messenger events. Promote and Demote re-run init
 * after a successful local change, and a CLAN_DATA_LOADED event clears the profile's clan summary
 * and also re-runs init.
 */
using UnityEngine;
using System;
public class ClanInfoPlayerProfile : MonoBehaviour {
    
    public ClanBannerButton clan_banner;
    public UILabel clan_name;
    public UILabel clan_role;
    public UIGrid grid;
    public UIGrid gridButtons;
    /// <summary>
    /// Indexed by the values of the type enum: Invite 0, Promote 1, Demote 2, Kick 3, AcceptRequest
    /// 4, AcceptInvitation 5. The inspector order must match.
    /// </summary>
    public UIButton[] buttons;
    /// <summary>
    /// The profile last passed to init. Every action handler acts on it.
    /// </summary>
    ServiceMessages.PublicProfile friendProfile;

    enum type
    {
        Invite , 
        Promote,
        Demote,
        Kick, 
        AcceptRequest,
        AcceptInvitation
    }

    #region listeners
    private void OnEnable()
    {
        Messenger.AddListener(MessengerEventsEnum.CLAN_DATA_LOADED, clanDataLoaded);
        
    }
    private void OnDisable()
    {
        Messenger.RemoveListener(MessengerEventsEnum.CLAN_DATA_LOADED, clanDataLoaded);
    }
    #endregion




    public void init(ServiceMessages.PublicProfile profile)
    {
        this.friendProfile = profile;

        // Every button starts hidden, so only those enabled below stay visible from this call.
        setButtonsDisabled();

        
        // The display source is checked in order. First comes a shared clan, then the panels
        // controller's clan if the profile is in it, then the summary carried by the profile, and
        // finally a no-clan placeholder.
        if (Model.Clans.isClanMate(ClanManager.Instance.clan, profile))
        {
            // ambos son del mismo clan
            showClanInfo(ClanManager.Instance.clan, profile);
        }
        else if(Model.Clans.isInAnotherClan(DynamicPanelsController.Instance.playerClan, profile))
        {
            // estan en clanes distintos, muestra la otra info.
            showClanInfo(DynamicPanelsController.Instance.playerClan, profile);
        }
        else if(Model.Clans.hasClan(profile))
        {
            // muestra la info del clan del perfil
            clan_name.text = profile.clan.name;
            clan_banner.init(profile.clan.banner, ClanBannerButton.Action.LOAD_CLAN, profile.clan.id);

            Model.Clans.Credentials roleCredential = profile.clan.credentials;
            clan_role.text = InGame.Utils.LocUtils.Localize(Model.Clans.Role(roleCredential));
        }
        else
        {
            // no tiene clan no muestra nada
            clan_name.text = InGame.Utils.LocUtils.Localize("TID_GEN_NO_CLAN");
            clan_role.text = string.Empty;
            // A "0-0-0" banner with action NONE serves as the empty banner and has no clan id to
            // load.
            clan_banner.init("0-0-0", ClanBannerButton.Action.NONE, string.Empty);
        }

        // Action buttons are hidden when viewing one's own profile.
        bool auxBool = profile.id != PlayerProfile.Instance.data.pub.id;
        this.gridButtons.gameObject.SetActive(auxBool);
        
        
        if (Model.Clans.hasClan(PlayerProfile.Instance.data.pub))
        {
            if (Model.Clans.isClanMate(ClanManager.Instance.clan, profile))
            {
                // The admin may demote a co-admin, promote or demote an elder, and promote or kick
                // a member. A co-admin gets the same choices for elders and members, but none for
                // a co-admin. Any other combination enables nothing.
                if (Model.Clans.isAdmin(PlayerProfile.Instance.data.pub.id, ClanManager.Instance.clan.admin))
                {
                    switch (Model.Clans.getUserCredentials(ClanManager.Instance.clan, profile))
                    {
                        case Model.Clans.Credentials.CO_ADMIN:
                            setButtonEnabled(type.Demote);
                            break;
                        case Model.Clans.Credentials.ELDER:
                            setButtonEnabled(type.Promote);
                            setButtonEnabled(type.Demote);
                            break;
                        case Model.Clans.Credentials.MEMBER:
                            setButtonEnabled(type.Promote);
                            setButtonEnabled(type.Kick);
                            break;
                    }
                }
                else if (PlayerProfile.Instance.data.pub.clan.credentials == Model.Clans.Credentials.CO_ADMIN)
                {
                    switch (Model.Clans.getUserCredentials(ClanManager.Instance.clan, profile))
                    {
                        case Model.Clans.Credentials.ELDER:
                            setButtonEnabled(type.Promote);
                            setButtonEnabled(type.Demote);
                            break;
                        case Model.Clans.Credentials.MEMBER:
                            setButtonEnabled(type.Promote);
                            setButtonEnabled(type.Kick);
                            break;
                    }
                }
            }
            else if (Model.Clans.hasCapacity(ClanManager.Instance.clan))
            {
                if (ClanManager.Instance.isPlayerRequestingJoining(profile))
                    setButtonEnabled(type.AcceptRequest);
                else if(Model.Clans.CanSendInvites(PlayerProfile.Instance.data, ClanManager.Instance.clan.info.access))
                    setButtonEnabled(type.Invite);
            }
        }
        else
        {
            // A player with no clan can accept an invitation only from the panels controller's
            // clan. That clan must exist, must have invited them, and must have room.
            if (DynamicPanelsController.Instance.playerClan != null &&
                ClanManager.Instance.playerHasInvitation(DynamicPanelsController.Instance.playerClan) &&
                Model.Clans.hasCapacity(DynamicPanelsController.Instance.playerClan))
            {
                setButtonEnabled(type.AcceptInvitation);
            }
        }

        // reposiciona los botones
        gridButtons.repositionNow = true;

        // si no hay botones no los muestra
        if(gridButtons.GetChildList().Count == 0)
            gridButtons.gameObject.SetActive(false);

        // reposicionar la información del clan
        grid.repositionNow = true;
    }

    private void showClanInfo(ServiceMessages.Clan clan, ServiceMessages.PublicProfile profile)
    {
        clan_name.text = clan.info.name;
        clan_banner.init(clan.info.banner, ClanBannerButton.Action.LOAD_CLAN, clan.info.id);
        Model.Clans.Credentials roleCredential = Model.Clans.getUserCredentials(clan, profile);
        clan_role.text = InGame.Utils.LocUtils.Localize(Model.Clans.Role(roleCredential));
    }

    private void setButtonEnabled(type t)
    {
        switch(t)
        {
            case type.Invite:
                this.buttons[0].gameObject.SetActive(true);
                // Invite stays visible but greyed out while a recent invite to this profile is
                // recorded. The record is keyed as "invite" plus the profile id.
                this.buttons[0].isEnabled = !ClanManager.Instance.recentActiviy("invite" + friendProfile.id);
                break;
            case type.AcceptRequest:
                this.buttons[(int)type.AcceptRequest].gameObject.SetActive(true);
                this.buttons[(int)type.AcceptRequest].isEnabled = true;
                break;
            case type.AcceptInvitation:
                this.buttons[(int)type.AcceptInvitation].gameObject.SetActive(true);
                this.buttons[(int)type.AcceptInvitation].isEnabled = true;
                break;
            // Promote and Demote change only visibility, so the button keeps whatever enabled
            // state it already had.
            case type.Promote:
                this.buttons[1].gameObject.SetActive(true);
                break;
            case type.Demote:
                this.buttons[2].gameObject.SetActive(true);
                break;
            case type.Kick:
                this.buttons[(int)type.Kick].gameObject.SetActive(true);
                this.buttons[(int)type.Kick].isEnabled = true;
                break;
        }
    }

    private void setButtonsDisabled()
    {
        for (int i = 0; i < this.buttons.Length; i++)
        {
            this.buttons[i].gameObject.SetActive(false);
        }
    }

    public void Invite()
    {
        // Disabled at once, so further clicks on this view do nothing.
        this.buttons[0].isEnabled = false;
        Debug.Log("Inviting an user profileID " + friendProfile.id);
        Messenger<string>.Broadcast(MessengerEventsEnum.CLAN_INVITE, friendProfile.id);
    }

    public void Promote()
    {
        // init re-runs only when the local model change succeeds, so the buttons follow the new
        // role. The event is broadcast in either case.
        if (Model.Clans.promote(ClanManager.Instance.clan, friendProfile))
            init(friendProfile);

        Debug.Log("Promoting an user profileID " + friendProfile.id);
        Messenger<string>.Broadcast(MessengerEventsEnum.CLAN_PROMOTE, friendProfile.id);
    }

    public void Demote()
    {
        if (Model.Clans.demote(ClanManager.Instance.clan, friendProfile))
            init(friendProfile);

        Debug.Log("Demoting an user profileID " + friendProfile.id);
        Messenger<string>.Broadcast(MessengerEventsEnum.CLAN_DEMOTE, friendProfile.id);
    }

    public void Kick()
    {
        // Kick goes through a confirmation popup that carries the event and the profile, instead
        // of broadcasting directly.
        DynamicPanelsController.Instance.showConfirmationPopup(MessengerEventsEnum.CLAN_KICK, friendProfile);
    }

    /// <summary>
    /// Clearing the profile's clan summary makes init use the clan data held by the managers or the
    /// no-clan view. It then closes the loading indicator.
    /// </summary>
    private void clanDataLoaded()
    {
        friendProfile.clan = null;
        init(friendProfile);
        DynamicPanelsController.Instance.hideLoading();
    }

    public void AcceptRequest()
    {
        this.buttons[(int)type.AcceptRequest].isEnabled = false;
        Debug.Log("accepting request of user profileID " + friendProfile.id);
        Messenger<ServiceMessages.PublicProfile>.Broadcast(MessengerEventsEnum.CLAN_ACCEPT_REQUEST, friendProfile);
    }

    public void AcceptInvitation()
    {
        this.buttons[(int)type.AcceptInvitation].isEnabled = false;
        Debug.Log("accepting invitation of user profileID " + friendProfile.id);
        // Sends the clan the invitation came from, not the viewed profile.
        Messenger<ServiceMessages.Clan>.Broadcast(MessengerEventsEnum.CLAN_ACCEPT_INVITATION, DynamicPanelsController.Instance.playerClan);
    }
}

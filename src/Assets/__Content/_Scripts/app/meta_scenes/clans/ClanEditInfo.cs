/*
 * Drives the clan create/edit form. One of the two init methods fills the labels, sets the working
 * banner, flag and access type, and chooses whether the create or the update button is shown. The
 * player can then switch to the banner or flag picker; the choice comes back through Messenger
 * events, which are registered while this object is enabled. createClan and updateClan both build
 * the outgoing clan info from those working values plus the on-screen name and description. Each
 * then sends it as a packet and hides the form.
 */
using UnityEngine;
using System.Linq;
using System;
using Model;

public class ClanEditInfo : MonoBehaviour {

    public UILabel clan_name;
    public GameObject clan_description;
    public UILabel create_cost;
    public UIButton button_create;
    public UIButton button_update;

    public GameObject containerBanners;
    public GameObject containerEdit;
    public GameObject containerFlags;

    public ClanBanner clan_banner;
    public CountryFlag clan_flag;

    /// <summary>
    /// Working values edited on this form. They reach the server only when createClan or updateClan
    /// runs.
    /// </summary>
    private string current_banner;
    private string current_flag;

    private Model.Clans.Access currentTypeOfClan;
    /// <summary>
    /// Indexed by the integer value of the access type, so the array order must follow the enum
    /// order. activateTypeOfClan shows only the matching entry.
    /// </summary>
    public GameObject[] typeOfClan;

    private string clanID;

    /// <summary>
    /// Set only by initEditClan, so it stays null on the create path. clanInfo checks it to tell
    /// the create path from the edit path.
    /// </summary>
    ServiceMessages.Clan clan;

    #region listeners
    /// <summary>
    /// Each time the form opens it resets to the edit container and subscribes to the picker
    /// results. OnDisable removes the same two listeners, so a hidden form does not react to them.
    /// </summary>
    private void OnEnable()
    {
        containerEdit.SetActive(true);
        containerBanners.SetActive(false);
        containerFlags.SetActive(false);
        Messenger<string>.AddListener(MessengerEventsEnum.CLAN_BANNER_SELECTED, bannerSelected);
        Messenger<string>.AddListener(MessengerEventsEnum.COUNTRY_FLAG_SELECTED, flagSelected);
    }
    private void OnDisable()
    {
        Messenger<string>.RemoveListener(MessengerEventsEnum.CLAN_BANNER_SELECTED, bannerSelected);
        Messenger<string>.RemoveListener(MessengerEventsEnum.COUNTRY_FLAG_SELECTED, flagSelected);
        
    }
    #endregion

    public void initEditClan(ServiceMessages.Clan clan){

        this.clan = clan;

        clanID = clan.info.id;
        clan_name.text = clan.info.name;

        // The same GameObject holds a label for display here and an input whose value clanInfo
        // reads back. An empty description shows a localized placeholder instead.
        clan_description.GetComponent<UILabel>().text = !String.IsNullOrEmpty(clan.info.desc) ? clan.info.desc : InGame.Utils.LocUtils.Localize("TID_DESC_CLAN");

        current_banner = clan.info.banner;
        clan_banner.GetComponent<ClanBanner>().init(current_banner);

        current_flag = clan.info.countryflag;
        clan_flag.GetComponent<CountryFlag>().init(current_flag, true, CountryFlag.textPos.Side);

        currentTypeOfClan = clan.info.access;
        activateTypeOfClan(currentTypeOfClan);

        button_create.gameObject.SetActive(false);
        button_update.gameObject.SetActive(true);
    }

    public void initCreateClan(string clanName){
        clan_name.text = clanName;

        current_banner = getTemporalBanner();
        clan_banner.GetComponent<ClanBanner>().init(current_banner);

        current_flag = PlayerProfile.Instance.data.pub.flag;
        clan_flag.GetComponent<CountryFlag>().init(current_flag, true, CountryFlag.textPos.Side);

        currentTypeOfClan = Model.Clans.Access.PUBLIC;
        activateTypeOfClan(currentTypeOfClan);

        button_create.gameObject.SetActive(true);
        button_update.gameObject.SetActive(false);

        create_cost.text = Lanes.Content.Parser.Globals.GetInt("COST_CREATE_CLAN").ToString();
    }


    /// <summary>
    /// Draws three random numbers and joins them with dashes into a banner string. Next's upper
    /// bound is exclusive, so Next(1, 3) yields 1 or 2.
    /// </summary>
    private string getTemporalBanner()
    {
        System.Random r = new System.Random();
        int bg = r.Next(1, 3);
        int frame = r.Next(1, 7);
        int icon = r.Next(1, 13);
        return icon + "-" + bg + "-" + frame;
    }

    /// <summary>
    /// On the create path clan is null, so id, maxCapacity and points keep their defaults.
    /// Everything else comes from the form and the working fields, and the language comes from the
    /// current localization.
    /// </summary>
    private ServiceMessages.ClanInfo clanInfo()
    {
        ServiceMessages.ClanInfo info = new ServiceMessages.ClanInfo();
        if(clan != null)
        {
            info.id = clan.info.id;
            info.maxCapacity = clan.info.maxCapacity;
            info.points = clan.info.points;
        }
            
        info.name = clan_name.text;
        info.desc = clan_description.GetComponent<UIInput>().value;
        info.banner = current_banner;
        info.countryflag = current_flag;
        info.language = InGame.Utils.LocUtils.GetLanguage();
        info.access = currentTypeOfClan;
        return info;
    }

    public void createClan()
    {
        // An empty name does nothing and leaves the form open. Otherwise the cost is checked
        // against the local gem count. With too few gems the no-gems panel is shown. With enough,
        // the cost is deducted locally before the create packet is sent. The form closes in both
        // cases.
        if (!String.IsNullOrEmpty(clan_name.text))
        {
            if (PlayerProfile.Instance.data.gems < Lanes.Content.Parser.Globals.GetInt("COST_CREATE_CLAN"))
            {
                DynamicPanelsController.Instance.showPanelNoGems();
            }
            else
            {
                PlayerProfile.Instance.data.gems -= Lanes.Content.Parser.Globals.GetInt("COST_CREATE_CLAN");
                DynamicPanelsController.Instance.showLoading();
                var packet = ServiceMessages.Message.Create("ClanCreate");
                clanInfo().Serialize(packet);
                Lanes.ClientSession.instance.Send(packet);
            }
            gameObject.SetActive(false);
        }
    }
    public void updateClan()
    {
        // Proceeds only when the player is listed among this clan's members and their credentials
        // allow editing. It needs initEditClan to have set clan first.
        if (clan.members.Any(p => p.id == PlayerProfile.Instance.data.pub.id) && 
            CredentialsUtils.CanEditClan(PlayerProfile.Instance.data.pub.clan.credentials)
          )
        {
            var packet = ServiceMessages.Message.Create("ClanUpdateInfo");
            // Each changed field adds one flag, and if nothing differs the packet still goes out
            // with Nothing. For example, a new banner plus a new description gives Banner |
            // Description.
            Model.Clans.UpdateInfo updateInfoFlags = Model.Clans.UpdateInfo.Nothing;

            // calculo las banderas para saber que actualizar
            ServiceMessages.ClanInfo clanInfo = this.clanInfo();
            if (clan.info.access != clanInfo.access)
                updateInfoFlags |= Model.Clans.UpdateInfo.Visibility;
            if (clan.info.banner != clanInfo.banner)
                updateInfoFlags |= Model.Clans.UpdateInfo.Banner;
            if (clan.info.desc != clanInfo.desc)
                updateInfoFlags |= Model.Clans.UpdateInfo.Description;
            if (clan.info.name != clanInfo.name)
                updateInfoFlags |= Model.Clans.UpdateInfo.Name;
            if (clan.info.countryflag != clanInfo.countryflag)
                updateInfoFlags |= Model.Clans.UpdateInfo.Flag;

            //informacion actualizada del clan.
            new ServiceMessages.ClanInfoUpdate { info = clanInfo, flags = updateInfoFlags }.Serialize(packet);

            // envio la actualización.
            Lanes.ClientSession.instance.Send(packet);

            Debug.Log("clan info update by admin ");

            // reemplazo la informacion en la memoria para que podamos ver los cambios.
            ClanManager.Instance.clan.info = clanInfo;
            // The broadcast happens before ClanLoad is sent, so listeners see the locally replaced
            // info first.
            Messenger.Broadcast(MessengerEventsEnum.CLAN_INFO_UPDATED);
            
            if(!String.IsNullOrEmpty(clanID))
            {
                Lanes.ClientSession.instance.Send("ClanLoad", clanID);
            }
                 

            gameObject.SetActive(false);

            // Tracking reads ClanManager's info after the replacement above, so it reports the
            // edited access type.
            TrackingClient.trackClans(
                "clan_update",
                clanID,
                ClanManager.Instance.clan.info.access,
                ClanManager.Instance.clan.info.currentCapacity,
                ClanManager.Instance.clan.info.maxCapacity
                );
        }
    }

    public void TerminateClan()
    {
        // Only the clan's admin sends the terminate request. For anyone else the call does
        // nothing.
        if (clan.admin == PlayerProfile.Instance.data.pub.id)
        {
            Lanes.ClientSession.instance.Send("ClanTerminate");
        }
    }

    /// <summary>
    /// The picker starts from the current working banner. Its saveBanner result comes back through
    /// bannerSelected.
    /// </summary>
    public void onClickChangeClanBanner(){
        containerBanners.SetActive(true);
        containerBanners.GetComponent<ClanEditBanner>().init(current_banner);

        containerEdit.SetActive(false);
    }

    private void bannerSelected(string id){
        current_banner = id;
        clan_banner.GetComponent<ClanBanner>().init(current_banner);
        containerBanners.SetActive(false);

        containerEdit.SetActive(true);
    }

    public void onClickChangeFlag(){
        containerEdit.SetActive(false);
        containerFlags.SetActive(true);
        containerFlags.GetComponent<SelectCountryFlag>().currentFlag(current_flag);
    }

    /// <summary>
    /// Stores the working flag and updates the preview, then switches from the flag picker back to
    /// the edit container.
    /// </summary>
    private void flagSelected(string id){
        current_flag = id;
        clan_flag.GetComponent<CountryFlag>().init(id, true, CountryFlag.textPos.Side);
        containerFlags.SetActive(false);
        containerEdit.SetActive(true);
    }

    private void activateTypeOfClan(Model.Clans.Access type)
    {
        for (int i = 0; i < typeOfClan.Length; i++)
        {
            typeOfClan[i].SetActive((type == (Model.Clans.Access)i));
        }
    }

    /// <summary>
    /// Steps through access types by integer value and wraps past the last array entry to PUBLIC.
    /// The backward version wraps from below zero to the last entry.
    /// </summary>
    public void changeTypeOfClanForward()
    {
        currentTypeOfClan++;

        if (currentTypeOfClan >= (Model.Clans.Access)typeOfClan.Length)
            currentTypeOfClan = Model.Clans.Access.PUBLIC;

        activateTypeOfClan(currentTypeOfClan);
    }

    public void changeTypeOfClanReward()
    {
        currentTypeOfClan--;
        if (currentTypeOfClan < 0)
            currentTypeOfClan = (Model.Clans.Access)(typeOfClan.Length-1);

        activateTypeOfClan(currentTypeOfClan);
    }


    /// <summary>
    /// CLAN_CANCEL_EDIT is broadcast only when ClanManager holds no clan. In either case the form
    /// hides.
    /// </summary>
    public void buttonCancel(){
        if (ClanManager.Instance.clan == null)
        {
            Messenger.Broadcast(MessengerEventsEnum.CLAN_CANCEL_EDIT);
        }
            

        this.gameObject.SetActive(false);
    }

}

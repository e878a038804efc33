/*
 * Builds the war lobby's co-op panel in code under the lobby object. The panel and the finder are
 * both built inactive. The finder, whose team lobby client holds the panel's CoopManager, is
 * activated at once, while the panel stays hidden for the Coop button's ButtonController to
 * target. Each panel button routes its click by method name to CoopManager, and both teams' grids
 * get one slot per army member from CoopSlots.
 */
using UnityEngine;
using WarLobby;

using static Host.SceneObjects;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The war lobby's co-op panel, opened by its Coop button: the team mate finder (TeamMateFinderClient and its
        /// Photon connection), the buttons that look for a random mate or a friend (with the friends online), this
        /// player's team (PanelSelectTeamManager) and its arrows, the mate's name, team and ready state, the ready
        /// button and the chat (CoopManager).
        /// </summary>
        static void BuildCoop(GameObject lobby)
        {
            GameObject panel = Inactive("PanelCoop", lobby);
            CoopManager coop = panel.AddComponent<CoopManager>();
            // The finder sits beside the panel rather than inside it, so it stays awake while the
            // panel is hidden.
            GameObject finder = Inactive("TeamMateFinder", lobby);
            finder.AddComponent<TeamMateFinderClient>();
            finder.AddComponent<TeamLobbyClient>().coop = coop;
            finder.SetActive(true);

            coop.label_waiting_random = Widget<UILabel>("LabelWaitingRandom", panel);
            coop.label_waiting_friends = Widget<UILabel>("LabelWaitingFriends", panel);
            coop.label_friend_joined = Widget<UILabel>("LabelFriendJoined", panel);
            coop.label_team_mate_username = Widget<UILabel>("LabelMateName", panel);
            coop.sprite_team_mate = Widget<UI2DSprite>("SpriteMate", panel);
            coop.label_ready = Widget<UILabel>("LabelReady", panel);
            coop.label_not_ready = Widget<UILabel>("LabelNotReady", panel);
            coop.button_ready = Button("Button Ready", panel, coop, "OnButtonReady").gameObject;
            Button("Button Coop Random", panel, coop, "OnButtonCoopRandom");
            // The friends-online count label sits inside the Coop Friend button.
            Widget<UILabel>("LabelFriendsOnline", Button("Button Coop Friend", panel, coop, "OnButtonCoopFriend").gameObject).gameObject.AddComponent<NumFriendsOnLine>();
            Button("Button Cancel", panel, coop, "OnButtonCancel");
            // Prev carries direction -1, while Next keeps ChangeTeamButton's default direction.
            Button("Button Prev Team", panel, coop, "OnPrevTeamPressed").gameObject.AddComponent<ChangeTeamButton>().direction = -1;
            Button("Button Next Team", panel, coop, "OnNextTeamPressed").gameObject.AddComponent<ChangeTeamButton>();
            coop.textList = Widget<UITextList>("CoopChat", panel);
            Widget<UILabel>("Label", coop.textList.gameObject);
            coop.uiInput = Widget<UIInput>("CoopChatInput", panel);
            Button("Button Send", panel, coop, "OnSubmit");

            PanelSelectTeamManager team = Child("Team", panel).AddComponent<PanelSelectTeamManager>();
            team.slots = CoopSlots(team.gameObject);
            team.mana_value = Widget<UILabel>("Mana", team.gameObject);
            team.dps_value = Widget<UILabel>("Dps", team.gameObject);
            team.hp_value = Widget<UILabel>("Hp", team.gameObject);
            coop.grid_other_team = Child("MateTeam", panel);
            // The mate's grid only gets the slot objects; the returned controllers are not kept.
            CoopSlots(coop.grid_other_team);

            // Closing calls OnButtonClose, and the close-type ButtonController targets this panel.
            UIButton close = Button("Button Close", panel, coop, "OnButtonClose");
            ButtonController closer = close.gameObject.AddComponent<ButtonController>();
            closer.buttonType = ButtonController.ButtonType.CLOSE_BUTTON;
            closer.targetPanel = panel;
            close.gameObject.AddComponent<CloseWarLobbyPanel>();

            // The Coop button is a child of the lobby with no click handler of its own. Its
            // ButtonController targets the panel, and its notification component gets a badge
            // label and a missions label.
            GameObject open = Button("Button Coop", lobby, null, null).gameObject;
            open.AddComponent<ButtonController>().targetPanel = panel;
            WarLobbyNotifications badge = open.AddComponent<WarLobbyNotifications>();
            badge.value = Widget<UILabel>("Badge", open);
            badge.target_value = Widget<UILabel>("Missions", open);
        }

        static WarLobbySlotController[] CoopSlots(GameObject grid)
        {
            // Builds one slot per army member, Model.Army.ARMY_SIZE in all, each with an icon, a
            // level label named Name, and an empty colours array.
            WarLobbySlotController[] slots = new WarLobbySlotController[Model.Army.ARMY_SIZE];
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i] = Child("Slot" + i, grid).AddComponent<WarLobbySlotController>();
                slots[i].heroIcon = Widget<UI2DSprite>("Icon", slots[i].gameObject);
                slots[i].level_value = Widget<UILabel>("Name", slots[i].gameObject);
                slots[i].colors = new GameObject[0];
            }
            return slots;
        }
    }
}

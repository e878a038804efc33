/*
 * Steps the selected army by direction and wraps around. It sends the choice to the server,
 * applies the same selection locally and broadcasts TEAM_CHANGED.
 */
using ServiceMessages;
using UnityEngine;

public class ChangeTeamButton : MonoBehaviour
{
    public int direction = 1;

    void OnClick()
    {
        if (!enabled)
            return;

        var profile = PlayerProfile.Instance.data;
        // Adding MAX_ARMIES keeps the sum non-negative: with 3 armies, army 0 and direction -1
        // gives (0 - 1 + 3) % 3 = 2.
        int index = (profile.currentArmy + direction + Model.Army.MAX_ARMIES) % Model.Army.MAX_ARMIES;
        var m = Message.Create(Model.Army.SELECT, index);
        Lanes.ClientSession.instance.Send(m);
        Model.Army.OnArmySelect(m, profile);
        Messenger.Broadcast(MessengerEventsEnum.TEAM_CHANGED);
    }
}

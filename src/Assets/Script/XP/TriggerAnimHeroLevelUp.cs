/*
 * On disable, broadcasts that the hero level-up animation should play, but only when no level-ups
 * remain pending.
 */
using UnityEngine;

public class TriggerAnimHeroLevelUp : MonoBehaviour
{

    private void OnDisable()
    {
        if (PlayerProfile.Instance.data.xp_level_up_nlevels == 0)
        {
            Messenger.Broadcast(MessengerEventsEnum.PLAY_ANIM_HERO_LEVEL_UP);
        }
    }

}

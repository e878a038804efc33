/*
 * Fills a grid with one mission entry per configured quest and reveals the entries one after
 * another. It also sends skip requests through a confirmation popup. Enabling the panel rebuilds
 * the grid, subscribes to the skip and new-mission messages, and broadcasts false for the header
 * avatar notification. Disabling unsubscribes and broadcasts true. A skip request stores the
 * mission id until ProceedSkip broadcasts it again as confirmed.
 */
using UnityEngine;
using System.Collections;
using Lanes;
using System.Collections.Generic;
using ServiceMessages;
using InGame.Utils;
using Model;

public class PanelMissions : MonoBehaviour
{
    public UIGrid grid;
    public GameObject mission_prefab;
    public GameObject popupSkipMission;
    public GameObject newMissionLabel;
    public GameObject barXP;

    /// <summary>
    /// Holds the id between skipMissionConfirmation and ProceedSkip, so ProceedSkip confirms
    /// whichever request arrived last.
    /// </summary>
    int missionToSkip;

    void OnEnable()
    {
        barXP.SetActive (true);
        initialize ();

        Messenger<int>.AddListener(MessengerEventsEnum.SKIP_MISSION, skipMissionConfirmation);
        Messenger.AddListener(MessengerEventsEnum.LOAD_NEW_MISSION, loadingNewMission);
        Messenger<bool>.Broadcast(MessengerEventsEnum.HEADER_AVATAR_NOTIFICATION, false);
    }

    void OnDisable()
    {
        Messenger<int>.RemoveListener(MessengerEventsEnum.SKIP_MISSION, skipMissionConfirmation);
        Messenger.RemoveListener(MessengerEventsEnum.LOAD_NEW_MISSION, loadingNewMission);
        Messenger<bool>.Broadcast(MessengerEventsEnum.HEADER_AVATAR_NOTIFICATION, true);
    }

    void initialize ()
    {
        // Clears the entries from the last enable so the grid is not filled twice.
        NGUITools.DestroyChildren(grid.transform);

        newMissionLabel.SetActive (false);
        PlayTweens.ResetTweens(newMissionLabel, (int)TweenID.NewMissionText);

        for (int i = 0; i < Content.Parser.Globals.GetInt("NUM_QUESTS"); i++)
        {
            GameObject missionGO = NGUITools.AddChild(grid.gameObject, mission_prefab);
            missionGO.GetComponent<ContainerMissionController>().initialize(i);
            // Entries start hidden, and showMission activates each one and marks it as seen.
            missionGO.SetActive(false);
            // Staggers the reveals by a quarter second each: entry 0 appears at 0 s and entry 3 at
            // 0.75 s.
            StartCoroutine(showMission(missionGO, i*0.25f));
        }
        grid.repositionNow = true;
    }

    void skipMissionConfirmation(int missionID)
    {
        missionToSkip = missionID;
        popupSkipMission.SetActive(true);
    }

    public void ProceedSkip()
    {
        popupSkipMission.SetActive(false);
        Messenger<int>.Broadcast(MessengerEventsEnum.SKIP_MISSION_CONFIRMATED, missionToSkip);
    }
    IEnumerator showMission(GameObject mission, float delay)
    {
        yield return new WaitForSeconds(delay);
        mission.SetActive(true);
        mission.GetComponent<ContainerMissionController>().verifyMissionIsSeen();
        PlayTweens.ResetAndPlay(mission, (int)TweenID.MissionInPanel);
    }

    void loadingNewMission ()
    {
        newMissionLabel.SetActive(true);
        PlayTweens.ResetAndPlay(newMissionLabel, (int)TweenID.NewMissionText);
    }
}

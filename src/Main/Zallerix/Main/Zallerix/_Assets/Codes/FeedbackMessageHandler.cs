/*
 * Responds to lane clicks with on-screen feedback. While the component is enabled it listens for
 * LANE_CLICK, then checks whether a unit is selected in the deploy HUD and whether that unit
 * already has a game object. Depending on the result it replays the heroes hint, spawns a feedback
 * effect at the click point, or replays the powerup hint.
 */
using InGame;
using InGame.Utils;
using Lanes;
using UnityEngine;

public class FeedbackMessageHandler : MonoBehaviour
{
    public GameObject HeroesHint;
    public GameObject PowerupHint;
    public GameObject heroSpawnFeedbackPrefab;
    private Camera uiCam;

    private void Awake()
    {
        // Camera that renders the "Ui menus" layer, used to turn the click's screen position into
        // a world position.
        uiCam = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("Ui menus"));
    }

    void OnEnable()
    {
        Messenger<int>.AddListener(MessengerEventsEnum.LANE_CLICK, OnClickLane);
    }

    void OnDisable()
    {
        Messenger<int>.RemoveListener(MessengerEventsEnum.LANE_CLICK, OnClickLane);
    }

    void OnClickLane(int laneId)
    {
        var unitType = Hud_HeroDeploy.UnitSelected;
        if (unitType == Common.UnitType.None)
        {
            // Turning the hint off and straight back on runs its disable and enable again, so the
            // hint restarts even if it was already showing.
            if (HeroesHint)
            {
                HeroesHint.SetActive(false);
            }
            if (HeroesHint)
            {
                HeroesHint.SetActive(true);
            }
        }
        else
        {
            var playerChar = GameManager.Instance.FindGameObject(unitType);
            // The selected unit has no object yet, so the spawn effect is placed where the click
            // happened.
            if (playerChar == null)
            {
                if (heroSpawnFeedbackPrefab)
                {
                    var position = UICamera.lastEventPosition;
                    GameObject obj = NGUITools.AddChild(gameObject, heroSpawnFeedbackPrefab);
                    obj.transform.position = uiCam.ScreenToWorldPoint(position);
                    // Shifts the effect's z by the UI camera's z; for example, a converted z of 5
                    // with the camera at -10 gives 15.
                    obj.transform.position = UnityUtils.WithZ(obj.transform.position, obj.transform.position.z - uiCam.transform.position.z);
                }
            }
            else
            {
                if (PowerupHint)
                {
                    PowerupHint.SetActive(false);
                }
                if (PowerupHint)
                {
                    PowerupHint.SetActive(true);
                }
            }
        }
    }
}

/*
 * Sets up the leaderboard tutorial screen. When the screen wakes, the advisor is hidden, and a
 * banner is shown only to players whose rank is above 0, meaning not elite. The first time the
 * screen starts, the tutorial is marked complete and saved. The advisor then shows two localized
 * messages, and the player must click past each one. ChangeAdvisor switches between the advisor
 * poses or hides the advisor.
 */
using UnityEngine;
using System.Collections;
using InGame.Utils;

public class RankingEliteTutorial : MonoBehaviour
{
    public GameObject prefab_advisor;
    public GameObject advisor;

    public GameObject advisor_hello;
    public GameObject advisor_talk;
    public GameObject advisor_celebrate;

    public UIPlayTween advisor_playtween;

    public UILabel advisor_label;
    public TypewriterEffect write_effect;
    public UILabel label_non_elite;

    /// <summary>
    /// Set by Start before each wait and cleared by the advisor click handler; the Start coroutine
    /// checks it every frame.
    /// </summary>
    private bool waitForClick;

    void Awake()
    {
        advisor.SetActive(false);
        SetLabelNonElite();
    }

    private void SetLabelNonElite()
    {
        if (PlayerProfile.Instance.data.pub.rank > 0)
        {
            label_non_elite.transform.parent.gameObject.SetActive(true);
            label_non_elite.text = LocUtils.Localize("TID_TUTO_LEADERBOARD_BANNER");
        }
        else
        {
            label_non_elite.transform.parent.gameObject.SetActive(false);
        }

    }

    IEnumerator Start()
    {
        if (!PlayerProfile.Instance.data.completed_tutorials.Contains("LeaderBoardTutorial"))
        {

            // The tutorial is recorded and saved before anything is shown, so leaving partway
            // through still counts it as seen.
            PlayerProfile.Instance.data.completed_tutorials.Add("LeaderBoardTutorial");
            PlayerProfile.Instance.Save();

            yield return new WaitForSeconds(0.5f);

            ChangeAdvisor(advisor_hello);
            advisor_label.text = LocUtils.Localize("TID_TUTO_LEADERBOARD_1");
            // The tween stays off for two seconds, and only then is the click handler attached.
            advisor_playtween.enabled = false;

            yield return new WaitForSeconds(2f);
            advisor_playtween.enabled = true;

            UIEventListener.Get(advisor).onClick += OnClickAdvisor;
            waitForClick = true;

            while (waitForClick)
            {
                yield return null;
            }

            ChangeAdvisor(advisor_talk);
            advisor_label.text = LocUtils.Localize("TID_TUTO_LEADERBOARD_2");
            write_effect.ResetToBeginning();
            advisor_playtween.enabled = false;

            // The handler is removed for the two-second pause, so clicks during the second
            // message's start are ignored.
            UIEventListener.Get(advisor).onClick -= OnClickAdvisor;
            yield return new WaitForSeconds(2f);
            UIEventListener.Get(advisor).onClick += OnClickAdvisor;
            advisor_playtween.enabled = true;
            waitForClick = true;

            while (waitForClick)
            {
                yield return null;
            }

            ChangeAdvisor(null);


        }


    }

    private void OnClickAdvisor(GameObject sender)
    {
        waitForClick = false;
    }

    private void ChangeAdvisor(GameObject target)
    {
        // A pose switches off all three poses and then shows only the target. Passing null hides
        // the whole advisor.
        if (target != null)
        {
            advisor_hello.SetActive(false);
            advisor_talk.SetActive(false);
            advisor_celebrate.SetActive(false);

            target.SetActive(true);
            advisor.SetActive(true);
        }
        else
        {
            advisor.SetActive(false);
        }
    }
}

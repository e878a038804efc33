/*
 * Drives the end-of-match UI as a chain of coroutines started when the GAME_ON_FINISHED message
 * arrives. FinishSequence shows the victory, defeat or draw banner and waits for a tap, which
 * OnContinueClick signals by clearing the shared waitForClick flag. For ranked modes it then
 * compares the stored local profile with the profile carried in the game result. A rank of 0 after
 * the match takes the elite path, which animates a score change; any other rank rebuilds the badge
 * grid and animates stars being won, burned, or carried across a rank change. After a second tap
 * it hands control back to GameManager and loads the GameFlow scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common;
using Lanes;
using Model;
using UnityEngine;
using UnityEngine.SceneManagement;
using GameObject = UnityEngine.GameObject;

public class ResultScreen : MonoBehaviour
{
    /// <summary>
    /// Seconds between showing the match banner and reward panel and revealing resultContainer,
    /// after which the first tap is awaited.
    /// </summary>
    public float resultContainerDelay = 5.0f;

    public GameObject HUD_Game;
    public GameObject panel_tooltips;
    public GameObject tap_to_continue;
    public GameObject messages_parent;
    public GameObject panel_reward;

    [Tooltip("The badges you already had")]
    public GameObject badgePrefab;

    [Tooltip("The earned badges that fly to the rank badge or the badges grid")]
    public GameObject badgePrefabFlying;

    public UIGrid gridBadges;
    public UIGrid gridWaitingBadges;


    /// <summary>
    /// Groups the rank-page message objects so that at most one of them is visible at a time.
    /// </summary>
    [Serializable]
    public class BadgePageMessages
    {
        [Tooltip("The 'Rank Up' message")]
        public GameObject rankUp;

        [Tooltip("The 'Rank Down' message")]
        public GameObject rankDown;

        [Tooltip("The 'Trophy Won' message")]
        public GameObject winRegular;
        

        [Tooltip("The 'Streak bonus' message")]
        public GameObject winStreak;

        [Tooltip("The 'Trophy Lost' message")]
        public GameObject lost;

        [Tooltip("The 'You Cannot lose badges at this rank' message")]
        public GameObject lostNoTrophies;

        [Tooltip("The 'Draw' message")]
        public GameObject draw;

        /// <summary>
        /// Activates only the given message and deactivates the other six; passing null hides all
        /// seven, as Awake does. Every field must be assigned, since each one gets SetActive
        /// without a null check.
        /// </summary>
        public void Set(GameObject which)
        {
            GameObject[] all = new []
            {
                rankUp,
                rankDown,
                winRegular,
                winStreak,
                lost,
                lostNoTrophies,
                draw
            };

            foreach (GameObject go in all)
            {
                if (go != which)
                {
                    go.SetActive(false);
                }
            }

            if (which != null)
            {
                which.SetActive(true);
            }
        }
    }
    public BadgePageMessages badgePageMessage;

    public RankFlagsCtrl rankFlagsCtrl;

    /// <summary>
    /// Delays in seconds, used with WaitForSeconds during the badge sequence; glow is how long a
    /// new badge glows before FlyTrophy launches it, and waitBeforeWin is the pause between
    /// spawning it and starting the glow.
    /// </summary>
    [Serializable]
    public class BadgePageTimes
    {
        public float glow = 1.5f;

        public float delayBetweenFlights = 0.05f;


        public float sparkle = 0.1f;

        public float waitBeforeWin = 0.1f;

        public float waitAfterWin = 0.15f;

        public float waitBeforeLose = 0.5f;

        public float waitAfterLose = 0.15f;

        public float waitDraw = 0.25f;


        public float waitLoseRank = 0.15f;

        public float waitRankDownAnim = 0.5f;

        public float waitRankDownReloadGrid = 0.01f;


        public float waitRankUpAnim = 0.1f;
    }

    public BadgePageTimes badgePageTimes;

    /// <summary>
    /// Delays in seconds for the elite page, which is shown when the rank after the match is 0.
    /// </summary>
    [Serializable]
    public class ElitePageTimes
    {
        public float glow = 1.5f;

        public float flightTime = 0.1f;
        
        public float sparkle = 0.2f;

        public float burn = 0.05f;

        public float waitAfterWin = 0.15f;

        public float waitAfterLose = 0.15f;
        
        public float waitWelcome = 0.25f;

        public float waitDraw = 0.25f;

    }

    public ElitePageTimes elitePageTimes;
    
    public UIPlayTween playTweensOnGameEnd;
    public UIPlayTween playTweensOnRankUp;
    public UIPlayTween playTweensOnRankDown;

    public GameObject rankContainer;
    public GameObject badgesContainer;

    public GameObject eliteContainer;
    public GameObject eliteWelcome;
    public GameObject eliteWin;
    public GameObject eliteLose;
    public GameObject eliteDraw;
    
    /// <summary>
    /// Every label in each array receives the same text, so several copies of the score and its
    /// change can be shown at once.
    /// </summary>
    public UILabel[] eloDifference;
    public UILabel[] eloCurrent;

    [Serializable]
    public class MatchResult
    {
        public GameObject victory;
        public GameObject draw;
        public GameObject defeat;
    }

    
    public MatchResult matchResult;
    public GameObject resultContainer;


    public AddFriend addFriend;

    /// <summary>
    /// Set by FinishSequence before each of its two tap waits and cleared by OnContinueClick.
    /// </summary>
    private bool waitForClick = false;
    /// <summary>
    /// Set while ShowElite waits for OnSignal before it shows the new score.
    /// </summary>
    private bool waitForSignal = false;

    private void Awake()
    {
        // Paired with the RemoveListener in OnDestroy so a destroyed screen is no longer called
        // back.
        Messenger.AddListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);

        badgePageMessage.Set(null);
        tap_to_continue.SetActive(false);
    }

    /// <summary>
    /// Hides every optional container that is assigned and empties both badge grids, so nothing
    /// from the result flow is visible until FinishSequence runs.
    /// </summary>
    void Start()
    {
        if (panel_reward)
        {
            panel_reward.SetActive(false);
        }

        if (resultContainer)
        {
            resultContainer.SetActive(false);
        }

        if (rankContainer)
        {
            rankContainer.SetActive(false);
        }

        if (badgesContainer)
        {
            badgesContainer.SetActive(false);
        }

        if (eliteContainer)
        {
            eliteContainer.SetActive(false);
        }

        if (eliteWelcome)
        {
            eliteWelcome.SetActive(false);
        }

        if (eliteLose)
        {
            eliteLose.SetActive(false);
        }

        if (eliteWin)
        {
            eliteWin.SetActive(false);
        }

        if (eliteDraw)
        {
            eliteDraw.SetActive(false);
        }

        ClearBadgesGrid();
    }

    void OnDestroy()
    {
        Messenger.RemoveListener(MessengerEventsEnum.GAME_ON_FINISHED, OnGameFinished);
    }

    void OnGameFinished()
    {
        StartCoroutine(FinishSequence());
    }

    public void HideHUD()
    {
        if (HUD_Game)
        {
            HUD_Game.SetActive(false);
        }
    }

    IEnumerator FinishSequence()
    {
        DataProvider dataProvider = DataProvider.Instance;

        if (addFriend != null && dataProvider != null)
        {
            addFriend.SetFriend(dataProvider.EnemyPublicId, "battle");
        }

        if (panel_tooltips)
        {
            panel_tooltips.SetActive(false);
        }

        if (playTweensOnGameEnd)
        {
            playTweensOnGameEnd.Play(true);
        }

        // GameOver Screen
        GameManager manager = GameManager.Instance;
        Common.PlayerTeam winner = manager.GameResult.winner;

        Messenger.Broadcast(MessengerEventsEnum.HUD_CLOSE_POPUPS);

        // The winner is compared with each team, so exactly one banner ends up active as long as
        // the winner is the player's team, the enemy team or None.
        matchResult.victory.SetActive(winner == manager.GetPlayerTeam());
        matchResult.defeat.SetActive(winner == manager.GetEnemyTeam());
        matchResult.draw.SetActive(winner == PlayerTeam.None);

        panel_reward.SetActive(true);

        yield return new WaitForSeconds(resultContainerDelay);

        resultContainer.SetActive(true);

        // Suspends the coroutine one frame at a time until OnContinueClick clears the flag.
        waitForClick = true;
        while (waitForClick)
        {
            yield return null;
        }

        HideHUD();
        resultContainer.SetActive(false);

        
        // Only ranked modes get the rank page; other modes go straight to the scene change.
        if (EGameModeUtils.HasAnyFlag(GameManager.NextGameMode, EGameModeUtils.Flags.Ranked))
        {
            rankContainer.SetActive(true);
            
            ServiceMessages.PlayerProfileData after = GameManager.Instance.GameResult.profile;
            // before comes from the locally stored profile and after from the game result; their
            // ranks and stars drive every animation below.
            ServiceMessages.PlayerProfileData before = PlayerProfile.Instance.data.Copy();

            // Rank 0 is handled as the elite tier, which shows a score instead of badges; the
            // previous rank is passed so ShowElite can tell a newly arrived player from one
            // already there.
            if (after.pub.rank == 0)
            {
                badgesContainer.SetActive(false);
                eliteContainer.SetActive(true);
                
                yield return StartCoroutine(ShowElite(
                    Profile.getPlayerScore(before.pub),
                    Profile.getPlayerScore(after.pub), 
                    winner == PlayerTeam.None,
                    before.pub.rank));
            }
            else
            {
                badgesContainer.SetActive(true);
                eliteContainer.SetActive(false);
                
                yield return StartCoroutine(ShowTrophys(before, after, winner == PlayerTeam.None));
            }

            tap_to_continue.SetActive(true);
            waitForClick = true;
            while (waitForClick)
            {
                yield return null;
            }
        }
        
        manager.OnGameResultFinished();

        PanelHeaderManager.forcePanelToLoad = PanelHeaderManager.PanelTypes.WARLOBBY;
        // Any mode whose name contains "Tutorial" does not load GameFlow here and stays in the
        // current scene after OnGameResultFinished.
        if (!GameManager.NextGameMode.ToString().Contains("Tutorial"))
        {
            SceneManager.LoadSceneAsync("GameFlow");
        }
    }

    /// <summary>
    /// For a player coming from a nonzero rank, shows the welcome page and waits. Otherwise it
    /// picks the win, lose or draw page by comparing the two scores and writes the old score and
    /// the signed change. When the scores differ, it waits for OnSignal before writing the new
    /// score.
    /// </summary>
    IEnumerator ShowElite(int before, int after, bool draw, int rank)
    {
        if (rank != 0 && eliteWelcome)
        {
            eliteWelcome.SetActive(true);
            eliteWin.SetActive(false);
            eliteDraw.SetActive(false);
            eliteLose.SetActive(false);

            yield return new WaitForSeconds(elitePageTimes.waitWelcome);
        }
        else
        {
            if (eliteWelcome)
            {
                eliteWelcome.SetActive(false);
            }

            eliteLose.SetActive(before > after);
            eliteWin.SetActive(before < after);
            eliteDraw.SetActive(before == after); 

            foreach (UILabel label in eloCurrent)
            {
                label.text = before.ToString();
            }

            foreach (UILabel label in eloDifference)
            {
                // The format "+#;-#" adds an explicit sign: a score going from 1500 to 1520 shows
                // "+20", and one going from 1500 to 1485 shows "-15".
                label.text = (after - before).ToString("+#;-#");
            }

            // CompareTo is negative when the score rose, so in the non-zero branch victory <= 0
            // selects the win delay.
            int victory = before.CompareTo(after);
            if (victory == 0)
            {
                yield return new WaitForSeconds(elitePageTimes.waitDraw);
            }
            else
            {

                waitForSignal = true;
                while (waitForSignal)
                {
                    yield return null;
                }

                foreach (UILabel label in eloCurrent)
                {
                    label.text = after.ToString();
                }
                yield return new WaitForSeconds(victory <= 0 ? elitePageTimes.waitAfterWin : elitePageTimes.waitAfterLose); 
            }
        }
    }

    private void ClearBadgesGrid()
    {

        NGUITools.DestroyChildren(gridBadges.transform);
        NGUITools.DestroyChildren(gridWaitingBadges.transform);
    }

    /// <summary>
    /// Picks one of three animations by comparing ranks: the same rank animates the star change
    /// inside the current grid, the Smaller case plays the demotion, and the Greater case hands off
    /// to UpgradeRank. The flag control is initialized with the old rank so that Downgrade or
    /// Upgrade animate from it.
    /// </summary>
    IEnumerator ShowTrophys(ServiceMessages.PlayerProfileData before, ServiceMessages.PlayerProfileData after, bool draw)
    {
        rankFlagsCtrl.Initialize(before.pub.rank);

        ClearBadgesGrid();

        // Star capacity of the old and new rank, looked up by the rank number written as a string.
        int maxStarsBefore = Content.RankStars[before.pub.rank.ToString()].stars;
        int maxStarsAfter = Content.RankStars[after.pub.rank.ToString()].stars;

        int comp = before.pub.rank.CompareTo(after.pub.rank);
        switch((Common.CompareResult) comp)
        {
            case CompareResult.Equals:
                List<global::BadgeRanking> badges = CreateStars(maxStarsBefore, before.stars, after.stars);
                // Won badges are the slots between the old and new star counts, so wonBadges[0] is
                // the first newly earned slot.
                BadgeRanking[] wonBadges = badges.Where(b => b.Type == BadgeRanking.TypeEnum.Won).ToArray();

                int equal = before.stars.CompareTo(after.stars);
                switch ((Common.CompareResult)equal)
                {
                    case CompareResult.Equals:

                        // No change in stars: a draw shows the draw message, and otherwise this is
                        // a loss at a rank where stars can't drop.
                        GameObject messageGO = draw ? badgePageMessage.draw : badgePageMessage.lostNoTrophies;

                        yield return StartCoroutine(SetText(messageGO));
                        yield return new WaitForSeconds(badgePageTimes.waitDraw);
                        break;

                    case CompareResult.Greater:

                        yield return StartCoroutine(SetText(badgePageMessage.lost));
                        yield return new WaitForSeconds(badgePageTimes.waitBeforeLose);

                        foreach (BadgeRanking b in badges.Where(b => b.Type == BadgeRanking.TypeEnum.Lost))
                        {
                            b.Burn();
                        }

                        yield return new WaitForSeconds(badgePageTimes.waitAfterLose);
                        break;

                    case CompareResult.Smaller:

                        // Only the first two earned stars are animated; the second flight is
                        // labeled as a streak bonus.
                        int earnedStars = after.stars - before.stars;

                        yield return StartCoroutine(SetText(badgePageMessage.winRegular));
                        yield return StartCoroutine(ShowTrophy());

                        SetCurrentTrophyFlyTarget(wonBadges[0] ); 
                        yield return StartCoroutine(FlyTrophy());

                        if (earnedStars > 1)
                        {
                            yield return StartCoroutine(SetText(badgePageMessage.winStreak));
                            yield return StartCoroutine(ShowTrophy());

                            SetCurrentTrophyFlyTarget(wonBadges[1]);
                            yield return StartCoroutine(FlyTrophy());
                        }

                        break;
                } 
                break;


            case CompareResult.Smaller:

                // With after set to 0, every star held at the old rank is marked Lost and burned
                // before the flags drop.
                badges = CreateStars(maxStarsBefore, before.stars, 0);
                yield return StartCoroutine(SetText(badgePageMessage.rankDown));

                IEnumerable<BadgeRanking> burned = badges.Where(b => b.Type == BadgeRanking.TypeEnum.Lost);
                if (burned.Any())
                {
                    yield return new WaitForSeconds(badgePageTimes.waitBeforeLose);

                    foreach (BadgeRanking b in burned)
                    {
                        b.Burn();
                    }
                }
                    
                yield return new WaitForSeconds(badgePageTimes.waitLoseRank);

                rankFlagsCtrl.Downgrade();
                yield return new WaitForSeconds(badgePageTimes.waitRankDownAnim);

                // Rebuilding with before equal to maxStarsAfter marks every slot Current, then
                // slots from after.stars upward are marked Lost: a new rank with 5 slots and 3
                // stars burns slots 3 and 4, leaving 3.
                badges = CreateStars(maxStarsAfter, maxStarsAfter, after.stars);  // create all as current 

                if (playTweensOnRankDown)
                {
                    playTweensOnRankDown.Play(true);
                }

                yield return new WaitForSeconds(badgePageTimes.waitRankDownReloadGrid);

                burned = badges.Where(b => b.Type == BadgeRanking.TypeEnum.Lost);
                if (burned.Any())
                {
                    yield return new WaitForSeconds(badgePageTimes.waitBeforeLose);

                    foreach (BadgeRanking b in burned)
                    {
                        b.Burn();
                    }
                }
                break;
            

            case CompareResult.Greater:

                yield return StartCoroutine(UpgradeRank(maxStarsBefore, maxStarsAfter, before.stars, after.stars));
                break;
        }
    }


    /// <summary>
    /// currentRemainingStars is what was still needed to fill the old rank, and earnedStars is the
    /// total gained. Example: an old rank with 5 slots, 4 stars before and 1 after gives remaining
    /// 1 and earned 2, so one badge flies into slot 4 of the old grid, the rank-up plays, and a
    /// streak badge flies into slot 0 of the new grid. If the old rank was already full, the first
    /// badge waits through the rank-up and lands in the new grid.
    /// </summary>
    IEnumerator UpgradeRank(int maxStarsBefore, int maxStarsAfter, int beforeStars, int afterStars)
    {
        int currentRemainingStars = (maxStarsBefore - beforeStars);
        int earnedStars = currentRemainingStars + afterStars;

        // Every empty slot of the old rank is marked Won, so wonBadges lists them in order.
        List<BadgeRanking> badges = CreateStars(maxStarsBefore, beforeStars, maxStarsBefore);
        BadgeRanking[] wonBadges = badges.Where(b => b.Type == BadgeRanking.TypeEnum.Won).ToArray();

        if (currentRemainingStars > 0)
        {
            // we show first the remaining stars

            yield return StartCoroutine(SetText(badgePageMessage.winRegular));
            yield return StartCoroutine(ShowTrophy());

            SetCurrentTrophyFlyTarget(wonBadges[0]);
            yield return StartCoroutine(FlyTrophy());

            if (currentRemainingStars > 1)
            {
                yield return StartCoroutine(SetText(badgePageMessage.winStreak));
                yield return StartCoroutine(ShowTrophy());

                SetCurrentTrophyFlyTarget(wonBadges[1]);
                yield return StartCoroutine(FlyTrophy());
            }

            yield return StartCoroutine(SetText(badgePageMessage.rankUp));
            yield return StartCoroutine(rankFlagsCtrl.Upgrade());

            // The new grid has no Current stars and its first afterStars slots marked Won, so
            // badges[0] is the first star of the new rank.
            badges = CreateStars(maxStarsAfter, 0, afterStars);

            // The streak badge lands in the new rank only when it did not already fly into the old
            // one.
            if (currentRemainingStars <= 1 && earnedStars > 1)
            {
                yield return StartCoroutine(SetText(badgePageMessage.winStreak));
                yield return StartCoroutine(ShowTrophy());

                SetCurrentTrophyFlyTarget(badges[0]);
                yield return StartCoroutine(FlyTrophy());
            }
        }
        else
        {
            yield return StartCoroutine(SetText(badgePageMessage.winRegular)); 
            yield return StartCoroutine(ShowTrophy());

            yield return StartCoroutine(SetText(badgePageMessage.rankUp));
            yield return StartCoroutine(rankFlagsCtrl.Upgrade());

            badges = CreateStars(maxStarsAfter, 0, afterStars);


            SetCurrentTrophyFlyTarget(badges[0]);
            yield return StartCoroutine(FlyTrophy());

            if (earnedStars > 1)
            {
                yield return StartCoroutine(SetText(badgePageMessage.winStreak));
                yield return StartCoroutine(ShowTrophy());

                SetCurrentTrophyFlyTarget(badges[1]);
                yield return StartCoroutine(FlyTrophy());
            }
        }
    }

    /// <summary>
    /// Set by ShowTrophy and read by SetCurrentTrophyFlyTarget and FlyTrophy, so every flight must
    /// call them in that order.
    /// </summary>
    BadgeRankingFlying currentBadge;

    /// <summary>
    /// Spawns a flying badge under badgesContainer at the waiting grid's position and starts its
    /// glow.
    /// </summary>
    IEnumerator ShowTrophy()
    {
        yield return new WaitForSeconds(0.5f);

        GameObject flyingBadge = NGUITools.AddChild(badgesContainer, badgePrefabFlying);
        flyingBadge.transform.position = gridWaitingBadges.transform.position;
        currentBadge = flyingBadge.GetComponent<BadgeRankingFlying>();

        yield return new WaitForSeconds(badgePageTimes.waitBeforeWin);
        currentBadge.Glow();
    }

    void SetCurrentTrophyFlyTarget(BadgeRanking badgeRanking)
    {
        currentBadge.SetFlightPosition(badgeRanking.transform);
        currentBadge.SetBadge(badgeRanking);
    }

    /// <summary>
    /// Lets the badge glow for badgePageTimes.glow seconds, then launches it toward the target set
    /// beforehand.
    /// </summary>
    IEnumerator FlyTrophy()
    {
        yield return new WaitForSeconds(badgePageTimes.glow);

        currentBadge.Fly(null);
    }

    /// <summary>
    /// After a fixed 1.5 second pause, switches the visible message and replays the scale tween on
    /// messages_parent from its start.
    /// </summary>
    IEnumerator SetText(GameObject target)
    {
        yield return new WaitForSeconds(1.5f);

        badgePageMessage.Set(target);

        messages_parent.GetComponent<TweenScale>().ResetToBeginning();
        messages_parent.GetComponent<TweenScale>().PlayForward();
        
    }

    /// <summary>
    /// Replaces the badge grid with maxStars badges typed by position: slots below before are
    /// Current, slots from before up to after are Won, slots from after up to before are Lost, and
    /// the rest stay Shadow, with counts beyond maxStars cut off. Example: maxStars 5, before 2,
    /// after 4 gives Current, Current, Won, Won, Shadow; before 4, after 2 gives Current, Current,
    /// Lost, Lost, Shadow.
    /// </summary>
    private List<BadgeRanking> CreateStars(int maxStars, int before, int after)
    {

        NGUITools.DestroyChildren(gridBadges.transform);

        List<BadgeRanking> res = new List<BadgeRanking>();

        for (int i = 0; i < maxStars; ++i)
        {
            GameObject go = NGUITools.AddChild(gridBadges.gameObject, badgePrefab);
            
            BadgeRanking badge= go.GetComponent<BadgeRanking>();
            badge.Type = BadgeRanking.TypeEnum.Shadow;
            res.Add(badge);
            // Each badge's name records its index and type; the later loops rename the badges they
            // retype.
            go.name = badgePrefab.name + i + "_" + BadgeRanking.TypeEnum.Shadow;
        }

        for (int i = 0; i < before && i < maxStars; ++i)
        {
            res[i].Type = BadgeRanking.TypeEnum.Current;
            res[i].name = badgePrefab.name + i + "_" + BadgeRanking.TypeEnum.Current;
        }

        for (int i = before; i < after && i < maxStars; ++i)
        {
            res[i].Type = BadgeRanking.TypeEnum.Won;
            res[i].name = badgePrefab.name + i + "_" + BadgeRanking.TypeEnum.Won;
        }

        for (int i = after; i < before && i < maxStars; ++i)
        {
            res[i].Type = BadgeRanking.TypeEnum.Lost;
            res[i].name = badgePrefab.name + i + "_" + BadgeRanking.TypeEnum.Lost;


        }

        gridBadges.Reposition();

        return res;
    }

    /// <summary>
    /// Activates the object and plays every UITweener beneath it forward, including those on
    /// inactive children.
    /// </summary>
    private void ActivateTweenUI(GameObject obj)
    {
        
        obj.SetActive(true);
        UITweener[] tweeners = obj.GetComponentsInChildren<UITweener>(true);
        foreach (UITweener tween in tweeners)
        {
            tween.PlayForward();
        }
    }

    /// <summary>
    /// Releases whichever tap wait FinishSequence is in and hides the Label_EnemySurrendered object
    /// found under the UI root.
    /// </summary>
    public void OnContinueClick()
    {
        waitForClick = false;
        NGUITools.GetRoot(this.gameObject).transform.FindChild("Label_EnemySurrendered").gameObject.SetActive(false);
    }

    /// <summary>
    /// Releases the wait in ShowElite that holds back the new score.
    /// </summary>
    public void OnSignal()
    {
        waitForSignal = false;
    }

    /// <summary>
    /// Records the active scene's name in GameFlow.NextScene before loading the GameFlow scene.
    /// </summary>
    public void OnRematchClick()
    {
        GameFlow.NextScene = SceneManager.GetActiveScene().name;
        SceneManager.LoadSceneAsync("GameFlow");

    }
}

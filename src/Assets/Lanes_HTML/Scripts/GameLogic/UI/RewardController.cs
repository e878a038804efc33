/*
 * Animates the post-match reward bar. The score earned this match is moved one point at a time
 * into the stored accumulated score, and when the total reaches the threshold from the game
 * globals a reward is requested from the server. OnEnable sets the starting state and launches the
 * fillBar and skullParticles loops, which both run until fillBar sets bFinish. The server's answer
 * arrives through getReward, which fills in the token or gem display, applies the bundle to the
 * profile and opens the box. In the tutorial, the bar stops at once and a new hero is revealed
 * instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common;
using InGame.Utils;
using Lanes;
using Model;
using UnityEngine;
using GameObject = UnityEngine.GameObject;

public class RewardController : MonoBehaviour
{
    public GameObject tap_to_continue;
    public UISprite reward_fill_bar;
    public UISprite reward_fill_bar2;
    public GameObject hud_game;
    public GameObject particles_opening;
    public GameObject box;
    public GameObject token;
    public UISprite token_sprite;
    public UISprite gem_sprite;
    public UILabel reward_quantity;
    public GameObject tutorial_hero3d;
    public GameObject panelNewTitanLabel;
    public GameObject bg_Titan3d;
    public GameObject particles_skull;

    /// <summary>
    /// accumulated_score grows and current_score shrinks by one on each fillBar tick.
    /// </summary>
    private int accumulated_score;
    private int current_score;
    private int max_score; 
    private bool bFinish;
    /// <summary>
    /// True from sending the reward request until the answer or the timeout.
    /// </summary>
    private bool serverWorking; 

    void OnEnable()
    {
        tap_to_continue.SetActive(false);
        hud_game.SetActive(false);
        box.SetActive(true);
        token.SetActive(false);
        particles_opening.SetActive(false);
        panelNewTitanLabel.SetActive(false);
        bg_Titan3d.SetActive(false);

        // Score of this match, the stored running total, and the threshold for opening a reward.
        current_score = GameManager.Instance.GetPlayerInvoker().ScoreComponent.GetScore();
        accumulated_score = PlayerProfile.Instance.data.accumulatedScore.score;
        max_score = Content.Parser.Globals.GetInt("RESULT_SCREEN_REWARD_COST_OPEN_REWARD");
        reward_fill_bar.fillDirection = UIBasicSprite.FillDirection.Vertical;
        reward_fill_bar.fillAmount = (float)accumulated_score / (float)max_score;
        reward_fill_bar2.fillDirection = UIBasicSprite.FillDirection.Vertical;
        reward_fill_bar2.fillAmount = (float)accumulated_score / (float)max_score;
        // A match with no score outside the tutorial has nothing to animate, so the continue
        // prompt appears at once.
        if (current_score != 0 || isTutorial())
        {
            StartCoroutine(skullParticles(0, current_score));
            StartCoroutine(fillBar(1));
        }
        else
        {
            tap_to_continue.SetActive(true);
        }
    }

    void OnDisable()
    {
        ClientSession.instance.OnMessage -= getReward;
    }

    /// <summary>
    /// Each call handles one tick and starts the next 0.2 s later until a stop condition holds; the
    /// check runs before the update, so the bar's final value includes every point. Example: with
    /// accumulated 3, current 2 and max 10, the bar shows 0.3, then 0.4, then stops at 0.5 with the
    /// continue prompt; starting from accumulated 9, it reaches 1.0 on the tick that sends the
    /// reward request.
    /// </summary>
    private IEnumerator fillBar(float delay)
    {
        yield return new WaitForSeconds(delay);
        bFinish = false;
        bool tutorial = isTutorial();
        if (accumulated_score >= max_score || current_score == 0 || tutorial)
        {
            bFinish = true;
            if (tutorial)
            {
                ShowTutorialTitan();
            }
            else
            {
                // The prompt appears here only when no reward is due; otherwise it waits for
                // rewardObtained or the timeout.
                tap_to_continue.SetActive(accumulated_score < max_score);
                if (accumulated_score >= max_score)
                {
                    // getReward is subscribed before the request is sent, and
                    // continueWithoutServer gives the server five seconds before letting the
                    // player continue anyway.
                    ClientSession.instance.OnMessage += getReward;
                    ClientSession.instance.Send("getReward");
                    serverWorking = true;
                    StartCoroutine(continueWithoutServer(5));
                }
            }
        }
        reward_fill_bar.fillAmount = (float)accumulated_score / (float)max_score;
        reward_fill_bar2.fillAmount = (float)accumulated_score / (float)max_score;
        accumulated_score++;
        current_score--;
        if (!bFinish)
        {
            StartCoroutine(fillBar(0.2f));
        }
    }

    /// <summary>
    /// Fires one particle burst per tick every 0.1 s while q is above zero, and keeps ticking until
    /// fillBar sets bFinish.
    /// </summary>
    private IEnumerator skullParticles(float delay, int q)
    {
        yield return new WaitForSeconds(delay);
        if(q > 0)
        {
            Debug.Log("particle: " + q);
            particles_skull.GetComponent<ParticleBurst>().enabled = true;
            q--;
        }
        if(!bFinish) StartCoroutine(skullParticles(0.1f, q));
    }

    /// <summary>
    /// Ignores every message except "resultReward". When both a token and gems are present, the gem
    /// display wins because it is applied second, while the tracking call reports the token.
    /// </summary>
    private void getReward(ServiceMessages.Message m)
    {
        if (m.Type == "resultReward")
        {
            serverWorking = false;
            ClientSession.instance.OnMessage -= getReward;
            ServiceMessages.Bundle bundle = new ServiceMessages.Bundle();
            bundle.ParseFromMessage(m);
            if(bundle.tokens.Count != 0)
            {
                token_sprite.spriteName = bundle.tokens[0].id + "_token2d";
                reward_quantity.text = bundle.tokens[0].quantity.ToString();
                gem_sprite.gameObject.SetActive(false);
                token_sprite.gameObject.SetActive(true);
            }
            if(bundle.gems != 0)
            {
                reward_quantity.text = bundle.gems.ToString();
                gem_sprite.gameObject.SetActive(true);
                token_sprite.gameObject.SetActive(false);
            }

            Profile.Reward(bundle, PlayerProfile.Instance.data, Content.Parser);

            PlayTweens.ResetAndPlay(box, 75);
            particles_opening.SetActive(true);

            string token_id = bundle.tokens.Count == 0 ? "gems" : "token_" + bundle.tokens[0].id;
            int quantity = bundle.tokens.Count == 0 ? bundle.gems : bundle.tokens[0].quantity;
            TrackingClient.trackGetCurrency(token_id, quantity, "instant_reward", PlayerProfile.Instance.data.accumulatedScore.last_box.ToString());
        }
    }

    public void boxOpened()
    {
        box.SetActive(false);
        token.SetActive(true);
    }

    public void rewardObtained()
    {
        tap_to_continue.SetActive(true);
    }

    /// <summary>
    /// Does nothing if getReward has already cleared serverWorking.
    /// </summary>
    private IEnumerator continueWithoutServer(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (serverWorking)
        {
            tap_to_continue.SetActive(true);
            serverWorking = false;
            Debug.Log("error when getting reward from server after a battle");
        }
    }


    /// <summary>
    /// Shows the new-hero label and lets the player continue after five seconds.
    /// </summary>
    private void ShowTutorialTitan()
    {
        panelNewTitanLabel.SetActive(true);
        PlayTweens.ResetAndPlay(panelNewTitanLabel, 81);

        StartCoroutine(showTapToContinue());
    }

    private IEnumerator showTapToContinue()
    {
        yield return new WaitForSeconds(5);
        tap_to_continue.SetActive(true);
    }

    public void showTitan3D()
    {
        StopCoroutine(showTapToContinue());

        panelNewTitanLabel.SetActive(false);
        bg_Titan3d.SetActive(true);
        String heroId = tutorialGetTitan();
        // The hero model is loaded under HeroContainer and moved to the "Ui menus" layer.
        GameObject prefab = MainMenuCamera.LoadPrefab(heroId, MainMenuCamera.PrefabLoadContext.BattleUnlock, tutorial_hero3d.GetChildByName("HeroContainer").transform);
        prefab.SetLayerRecursively(LayerMask.NameToLayer("Ui menus"));
        tutorial_hero3d.SetActive(true);
        tap_to_continue.SetActive(true);
        box.SetActive(false);
    }

    private bool isTutorial()
    {
        return 
            Tutorial.Running &&
            GameManager.NextGameMode == EGameMode.Tutorial0;
    }

    /// <summary>
    /// Prefers the hero in slot 4 of the current army; if that slot is null, falls back to the last
    /// entry of the unlock order whose throws is 0, taking its token at the profile's unlock_preset
    /// index.
    /// </summary>
    private string tutorialGetTitan()
    {
        var data = PlayerProfile.Instance.data;

        // gets the currently selected titan on his army
        if(data.armies[data.currentArmy].heroes[4] != null)
        {
            return data.armies[data.currentArmy].heroes[4];
        }

        //otherwise gets the last one unlocked
        return 
            Content.Parser.unlockOrder 
            .Where(r => r.throws == 0)
            .Select(r => r.tokens.ElementAtChecked(PlayerProfile.Instance.data.unlock_preset))
            .LastOrDefault();
    }





}

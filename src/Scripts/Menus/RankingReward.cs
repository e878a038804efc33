/*
 * Fills a rank's reward panel from the content table keyed by the rank number and runs the claim
 * flow. The panel has one instant gacha box and up to three season reward slots. show must run
 * before ClaimOnClick, because show stores the rank, the profile and the box name that the claim
 * uses. A claim updates the local model, sends a "Claim" message with the rank, broadcasts a
 * counter update and tracks the box. Two coroutines stage the visual feedback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanes;
using InGame.Utils;
using ServiceMessages;
using UnityEngine;

public class RankingReward : MonoBehaviour {
  public GameObject rewards;
  public GameObject grid;
  public GameObject instant_reward_panel;
  public GameObject season_reward_panel;

  public GameObject claimed_notification;
  public UILabel instant_reward_label;
  public UILabel season_reward_label;

  public GameObject box_icon;
  public UISprite box_icon_sprite;
  public UIButton claim_button;
  public GameObject collectable_box;

  public GameObject item_1;
  public GameObject item_2;
  public GameObject item_3;

  public UIGrid grid_season_reward;

  public UIAtlas gemAtlas;
  public UIAtlas Atlas;
  public UILabel globalNotification;
  public GameObject containerHUDFooter;
  public GameObject gemsFX;

  int rank;
  PlayerProfile profile;

  string boxName;

  /// <summary>
  /// Each opening starts with both panels and the footer hidden, so show alone decides what is
  /// revealed.
  /// </summary>
  void OnEnable() {
    instant_reward_panel.SetActive(false);
    season_reward_panel.SetActive(false);
    containerHUDFooter.SetActive(false);
  }

  public void show(int currentBadge, PlayerProfile profile) {
    rank = currentBadge;
    this.profile = profile;
    Bundle instant_reward = Content.RankStars[rank.ToString()].instant_reward;
    if (instant_reward == null) {
      instant_reward_panel.SetActive(false);
      season_reward_panel.SetActive(false);
      Debug.LogWarning("RankingReward.show : missing reward for rank: " + rank);
      return;
    }
    // The first gacha type of the instant reward is kept for the tracking call in ClaimOnClick.
    boxName = instant_reward.gachas[0].type;

    Bundle season_reward = Content.RankStars[rank.ToString()].season_reward;
    // The early return has already settled the null check, so only the rank matters: rank 3 with
    // initial_season_rank 5 shows the panel, and rank 5 hides it.
    instant_reward_panel.SetActive(instant_reward != null && rank < profile.data.initial_season_rank);
    season_reward_panel.SetActive(season_reward != null);

    grid.GetComponent<UIGrid>().repositionNow = true;
    setInstantReward(instant_reward);
    setSeasonRewards(season_reward);    
    updateStateClaimButton(currentBadge, profile);
  }

  /// <summary>
  /// Fills up to three slots in a fixed order: gems, then materials, then gacha types. Each filled
  /// slot is taken off the front of the list, so later kinds only get what is left. Example: 50
  /// gems and three materials put gems in slot 1 and two materials in slots 2 and 3; the third
  /// material and all gachas are not shown.
  /// </summary>
  void setSeasonRewards(Bundle reward) {
    if (reward == null) {
      return;
    }

    // All slots start hidden, so slots this reward does not use keep no earlier contents on
    // screen.
    List<GameObject> items = new List<GameObject>(3);
    item_1.SetActive(false);
    item_2.SetActive(false);
    item_3.SetActive(false);
    items.Add(item_1);
    items.Add(item_2);
    items.Add(item_3);

    if (reward.gems != 0) {
      items[0].GetChildByName("amount").GetComponent<UILabel>().text = reward.gems.ToString();
      items[0].GetChildByName("icon").GetComponent<UISprite>().atlas = gemAtlas;
      items[0].GetChildByName("icon").GetComponent<UISprite>().spriteName = "icon_currency";
      items[0].SetActive(true);
      items.RemoveAt(0);
    }

    if (reward.materials.Count != 0 && items.Count != 0) {
      for (int i = 0; i < reward.materials.Count; i++) {
        items[0].GetChildByName("amount").GetComponent<UILabel>().text = reward.materials[i].quantity.ToString();
        items[0].GetChildByName("icon").GetComponent<UISprite>().atlas = Atlas;
        items[0].GetChildByName("icon").GetComponent<UISprite>().spriteName = Content.Materials[reward.materials[i].id].icon;
        items[0].SetActive(true);
        items.RemoveAt(0);
        if (items.Count == 0) {
          break;
        }
      }
    }

    if (reward.gachas.Count != 0 && items.Count != 0) {
      // Gachas are grouped by type and each slot shows the count of that type, e.g. types A, A, B
      // show A with 2 and B with 1.
      IEnumerable<string> gachasTypes = reward.gachas.Select(x => x.type).Distinct();

      foreach (string oneType in gachasTypes) {
        int count = reward.gachas.Where(x => x.type == oneType).Count();
        items[0].GetChildByName("amount").GetComponent<UILabel>().text = count.ToString();
        items[0].GetChildByName("icon").GetComponent<UISprite>().atlas = Atlas;
        items[0].GetChildByName("icon").GetComponent<UISprite>().spriteName = Content.Boxes[oneType].image;
        items[0].SetActive(true);
        items.RemoveAt(0);
        if (items.Count == 0) {
          break;
        }
      }
    }
    // Lays out again after slots were switched on or off, so the grid spaces only the active ones.
    grid_season_reward.Reposition();

    season_reward_label.text = LocUtils.Localize("TID_RANKING_SEASON_REWARD");
  }

  /// <summary>
  /// The static icon and the animated collectable both take the first gacha's image, and the
  /// collectable is aimed at the altar position.
  /// </summary>
  void setInstantReward(Bundle reward) {
    if (reward == null) {
      return;
    }

    box_icon_sprite.spriteName = Content.Boxes[reward.gachas[0].type.ToString()].image;
    collectable_box.GetComponent<GachaBoxCollecting>().box_sprite.spriteName = Content.Boxes[reward.gachas[0].type.ToString()].image;
    collectable_box.GetComponent<GachaBoxCollecting>().init(GetWorldPosition.Objects.Altar);
    instant_reward_label.text = LocUtils.Localize("TID_RANKING_INSTANT_REWARD");
  }

  /// <summary>
  /// Unclaimed rewards show the button and box icon; claimed ones show only the notification. The
  /// button can be pressed only once the reward is unlocked, and its colour state is set and
  /// applied at once to match. The collectable box is reset and hidden so a later claim can replay
  /// its animation.
  /// </summary>
  void updateStateClaimButton(int badge, PlayerProfile profile) {
    claim_button.gameObject.SetActive(!profile.data.ranking_rewards[badge].claimed);
    box_icon.SetActive(!profile.data.ranking_rewards[badge].claimed);
    claimed_notification.SetActive(profile.data.ranking_rewards[badge].claimed);
    claim_button.isEnabled = profile.data.ranking_rewards[badge].unlocked;
    claim_button.state = claim_button.isEnabled ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled;
    claim_button.UpdateColor(true);
    PlayTweens.ResetTweens(collectable_box, 0);
    collectable_box.SetActive(false);
  }

  public void ClaimOnClick() {
    box_icon.SetActive(false);
    collectable_box.SetActive(true);
    claim_button.gameObject.SetActive(false);
    StartCoroutine(displayClaimed());

    containerHUDFooter.SetActive(true);
    StartCoroutine(playGemsFX());
    // The count is read before ClaimReward runs, so it shows the earlier total until
    // displayClaimed reads it again.
    globalNotification.text = PlayerProfile.Instance.data.gachas.Count.ToString();
    globalNotification.gameObject.SetActive(PlayerProfile.Instance.data.gachas.Count > 0);
    PlayTweens.ResetAndPlay(containerHUDFooter, 6);
    // The local profile is updated before the backend message is sent.
    Model.Rank.ClaimReward(profile.data, Content.Parser, rank);

    // send call to the backend
    ClientSession.instance.Send("Claim", rank);
    Messenger.Broadcast(MessengerEventsEnum.GATCHA_BOX_UPDATE_COUNTER);
    TrackingClient.trackGetCurrency(boxName, 1, "rank_reward", rank.ToString());
  }

  IEnumerator playGemsFX() {
    gemsFX.SetActive(false);   // Force a re-spawn of the particle effect
    yield return new WaitForEndOfFrame();
    gemsFX.SetActive(true);    // Display the result
  }

  /// <summary>
  /// Waits one second before showing the claimed notification and refreshing the gacha count.
  /// Unlike ClaimOnClick, it shows the badge even when the count is zero.
  /// </summary>
  IEnumerator displayClaimed() {
    yield return new WaitForSeconds(1);
    PlayTweens.ResetAndPlay(claimed_notification, 10);
    claimed_notification.SetActive(true);
    globalNotification.text = PlayerProfile.Instance.data.gachas.Count.ToString();
    globalNotification.gameObject.SetActive(true);
  }
}

/*
 * Displays one row of a ranking list. It shows an entry, reports when the row scrolls out of view,
 * and wires its button either to that player's profile or, for the player's own row, to the
 * player's ranks. Clear returns the row to a loading state with ranking -1, and InitWithProfile
 * fills it from a RankingEntry. For the player's own row, mainController must be set first,
 * because its playerRankVariation is read.
 */
using ServiceMessages;
using UnityEngine;

public class RankingSlot : MonoBehaviour {
  internal UIWidget widget;
  public FillProfileFields profile;

  public UILabel position;
  public UILabel prevPosition;
  public UnityEngine.GameObject highlight;
  public UnityEngine.GameObject loading;
  public UnityEngine.GameObject[] hideOnLoading;
  public UIButton button;
  internal TopRanking mainController;

  public GameObject rankUp;
  public GameObject rankSame;
  public GameObject rankDown;

  public bool isPlayer { get; private set; }
  /// <summary>
  /// True after Clear and before InitWithProfile, while ranking is negative.
  /// </summary>
  public bool Cleared { get { return ranking < 0L; } }

  internal long ranking = -1;

  internal bool Visible { get {
      return mainController != null && mainController.scroll.panel.IsVisible(widget);
    } }
  bool prevVisible = false;

  PublicProfile publicProfile;

  void Awake() {
    // Falls back to the first child widget, including inactive ones.
    widget = GetComponent<UIWidget>() ?? GetComponentInChildren<UIWidget>(true);
    Clear();
  }

  /// <summary>
  /// Only filled rows are tracked, and OnHidden fires once on each change from visible to hidden.
  /// </summary>
  void Update () {
    if(ranking >= 0) {
      if(mainController) {
        var visible = Visible;
        if(prevVisible && !visible) {
          mainController.OnHidden(ranking);
        }
        prevVisible = visible;
      }
    }
  }

  internal void InitWithProfile(RankingEntry entry, bool isPlayer) {
    this.isPlayer = isPlayer;
    this.publicProfile = entry.pub;
    ranking = entry.ranking;
    foreach(var go in hideOnLoading) {
      go.SetActive(true);
    }
    if(loading) loading.SetActive(false);
    if(profile) profile.UpdateProfile(entry.pub);
    if(position) position.text = entry.ranking.ToString();
    if(prevPosition) prevPosition.text = entry.last_season_ranking.ToString();
    if(highlight) highlight.SetActive(isPlayer);

    // GoToPlayerRanks enables the button and returns early. DisableButton and any other variation
    // reach the line after the switch, which disables the button.
    if(isPlayer) {
      switch(mainController.playerRankVariation) {
        case TopRanking.PlayerRankVariation.DisableButton:
          // by default this is used
          // see below
          break;
        case TopRanking.PlayerRankVariation.GoToPlayerRanks:
          if(button) {
            button.isEnabled = true;
            EventDelegate.Add(button.onClick, mainController.GoToPlayerRanks);
          }
          return;
      }
      if(button) button.isEnabled = false;
    } else {
      if(button) button.isEnabled = true;
      if(button) EventDelegate.Add(button.onClick, GoToProfile);
    }
  }

  internal void Clear() {
    isPlayer = false;
    ranking = -1L;
    foreach(var go in hideOnLoading) {
      go.SetActive(false);
    }
    if(button) button.isEnabled = false;
    if(button) EventDelegate.Remove(button.onClick, GoToProfile);
    // The controller check is needed because its delegate cannot be named without it; Awake calls
    // Clear, and the controller may not be assigned yet then.
    if(button && mainController) EventDelegate.Remove(button.onClick, mainController.GoToPlayerRanks);
    if(profile) profile.Clear();
    if(position) position.text = string.Empty;
    if(highlight) highlight.SetActive(false);
    if(rankUp) rankUp.SetActive(false);
    if(rankSame) rankSame.SetActive(false);
    if(rankDown) rankDown.SetActive(false);
    if(loading) loading.SetActive(true);
  }

  public void GoToProfile() {
    DynamicPanelsController.Instance.showPlayerProfile(publicProfile);
  }
}

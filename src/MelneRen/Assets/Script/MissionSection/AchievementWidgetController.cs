/*
 * Fills one achievement row from its content and the player's entry at the given index, then sets
 * the info, claim, completed and reward elements. Newly claimable entries are marked seen, both
 * locally and on the server. Claim checks the model, tracks the event, sends the claim, applies it
 * locally and asks the parent list to reload. Several UI references are checked for null before
 * use.
 */
using Common;
using ServiceMessages;
using Lanes;
using InGame.Utils;
using System.Collections.Generic;

public class AchievementWidgetController : UnityEngine.MonoBehaviour
{
    public const string DEFAULT_ACHIEVEMENT_NAME = "TID_ACHIEVEMENT_DEFAULT_NAME";
    public const string DEFAULT_ACHIEVEMENT_OBJECTIVE = "TID_QUEST_DEFAULT_OBJECTIVE";

    public const string ICON_CURRENCY = "icon_currency";
    public const string ICON_TOKEN_FORMAT = "{0}_token";
    
    public UISprite image;
    public UILabel nameLabel;
    public UILabel conditionLabel;
    public UILabel progressLabel;
    public UISprite progressBar;
    public UISprite rewardType;
    public UILabel rewardAmount;
    public UnityEngine.GameObject avatar;

    public UnityEngine.GameObject inProgress;
    public UnityEngine.GameObject claimButton;
    public UnityEngine.GameObject completed;
    public UnityEngine.GameObject info;
    public UnityEngine.GameObject reward;

    public UnityEngine.GameObject claimableUnseen;

    public UIAtlas gemAtlas;
    public UIAtlas tokenAtlas;
    public UIAtlas materialAtlas;
    public UIAtlas gachaAtlas;
    ServiceMessages.PlayerProfileData playerProfile;
    int achievementIndex;
    FillAchievements fillAchievements;

    /// <summary>
    /// Stores the profile, index and list so that Claim can act later; Claim depends on Setup
    /// having run.
    /// </summary>
    public void Setup(FillAchievements filler, ServiceMessages.PlayerProfileData profile, int index, Model.Achievement achievement)
    {
        playerProfile = profile;
        achievementIndex = index;
        fillAchievements = filler;

        ServiceMessages.Achievement playerAchievement = profile.achievements[index];

        if (image)
        {
            image.spriteName = achievement.image;
        }

        if (nameLabel)
        {
            string achievementName = LocUtils.Localize(achievement.name);
            // An empty localized name falls back to the default achievement name.
            nameLabel.text = string.IsNullOrEmpty(achievementName) ? LocUtils.Localize(DEFAULT_ACHIEVEMENT_NAME) : achievementName;
        }

        if (conditionLabel)
        {
			conditionLabel.text = QuestUtils.BakeConditionText(achievement.text, achievement.textArgs);
        }

        int goal = Model.Achievements.GetGoal(achievement, Content.Parser);
        if (progressLabel)
        {
            progressLabel.text = playerAchievement.value.ToString() + '/' + goal.ToString();
        }

        if (progressBar)
        {
            progressBar.fillAmount = (float)(playerAchievement.value) / (float)goal;
        }

        // Info shows only while progress has started and the achievement is not yet completed.
        info.SetActive(playerAchievement.value > 0 && !playerAchievement.completed);

        bool canClaim = Model.Achievements.CanClaim(playerAchievement);
        claimButton.SetActive(canClaim);

        if (claimableUnseen)
        {
            claimableUnseen.SetActive(canClaim && !playerAchievement.seen);
        }

        // The badge above is set before marking, so it shows on this Setup; later Setups find the
        // entry seen and hide it.
        if (canClaim && !playerAchievement.seen)
        {
			Model.Achievements.MarkAsSeen(profile, index, true);
			Lanes.ClientSession.instance.Send("AchievementsMarkSeen", index, true);			
        }

        // Completed shows only when the achievement is both completed and claimed; the reward
        // hides once claimed.
        completed.SetActive(playerAchievement.completed && playerAchievement.claimed);
        reward.SetActive(!playerAchievement.claimed);
        avatar.SetActive(false);

        SetReward(achievement);
    }

    /// <summary>
    /// Only one reward kind is shown, chosen in this order: gacha, tokens, materials, avatar, and
    /// otherwise gems. Only the first entry of the chosen list is used.
    /// </summary>
    private void SetReward(Model.Achievement achievement )
    {

		if (achievement == null || achievement.reward == null) {
			return;
		}

		if (achievement.reward.gachas.Count > 0) {
			if (rewardType) {
				rewardType.atlas = gachaAtlas;
				// A gacha reward shows the box image with no amount.
				rewardType.spriteName = Content.Boxes[achievement.reward.gachas[0].type.ToString()].image;
			}
			if (rewardAmount) {
				rewardAmount.text = string.Empty;
			}
		} 
		else if (achievement.reward.tokens.Count > 0) {
			if (rewardType) {
				rewardType.atlas = tokenAtlas;
				// The sprite name is the token's name followed by "_token".
				rewardType.spriteName = string.Format (ICON_TOKEN_FORMAT, Content.Tokens [achievement.reward.tokens [0].id].name);
			}
			if (rewardAmount) {
				rewardAmount.text = achievement.reward.tokens [0].quantity.ToString ();
			}
		} 
		else if (achievement.reward.materials.Count > 0) {
			if (rewardType) {
				rewardType.atlas = materialAtlas;
				rewardType.spriteName = Content.Materials [achievement.reward.materials [0].id].icon;
			}
			if (rewardAmount) {
				rewardAmount.text = achievement.reward.materials [0].quantity.ToString ();
			}
		} 
		else if (achievement.reward.avatars.Count > 0) {
			// An avatar reward hides the amount and the type icon and shows the avatar sprite
			// instead.
			rewardAmount.gameObject.SetActive(false);
			if (rewardType) {
				rewardType.gameObject.SetActive(false);
			}
			if (avatar) {
				avatar.SetActive(true);
				AvatarManager.Instance.Show(avatar, achievement.reward.avatars[0], AvatarManager.Type.sprite);
			}
			
		} 
		else {
			if (rewardType) {
				rewardType.atlas = gemAtlas;
				rewardType.spriteName = ICON_CURRENCY;
			}
			if (rewardAmount) {
				rewardAmount.text = achievement.reward.gems.ToString ();
			}
		}

    }

    /// <summary>
    /// Claiming is a no-op unless the model allows it. The server request goes out before the local
    /// claim, and the list is reloaded afterwards so every row reflects the new state.
    /// </summary>
    public void Claim()
    {
        if (!Model.Achievements.CanClaim(playerProfile, Content.Parser, achievementIndex))
        {
            return;
        }

        TrackClaim();

        ClientSession.instance.Send("AchievementsClaim", achievementIndex);
        Model.Achievements.Claim(playerProfile, Content.Parser, achievementIndex);
        fillAchievements.Reload();
    }

    /// <summary>
    /// The reward reported is the one in the achievement's content, looked up by its ID.
    /// </summary>
    void TrackClaim()
    {
        ServiceMessages.Achievement playerAchievement = playerProfile.achievements[achievementIndex];

        string action = "complete_achievement";

        Dictionary<string, string> parameters = new Dictionary<string, string>
        {
            { "achievement_id", playerAchievement.id },
            { "user_level", Model.Profile.GetLevel(playerProfile,Content.Parser).ToString() }
        };


        TrackingClient.trackCustomEvent(action, parameters);

        TrackingClient.trackReward(Content.Achievements[playerAchievement.id].reward, "achievement_claim", playerAchievement.id);
    }
}

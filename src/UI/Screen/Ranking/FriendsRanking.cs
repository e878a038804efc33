/*
 * Builds one rank row for each value from FriendsRankingRanges.MIN to MAX and centers the grid on
 * the row matching the player's rank. Each FriendRankingRow shows its number and a tier icon
 * picked by rank. A row is highlighted when its rank is the player's. Start waits for the end of
 * the frame after creating the rows, then repositions the grid before centering.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Menus.PanelControllers;
using ServiceMessages;
using UnityEngine;
using Message = ServiceMessages.Message;

namespace Assets.Scripts.Menus.PanelControllers.Ranking
{
    public class FriendRankingRow : MonoBehaviour
    {
        public UILabel rank;
        public UISprite rankSprite;
        public GameObject highlight;

        public void InitWithRank(int rank)
        {
            // A rank of 0 or less shows no number.
            this.rank.text = rank <= 0 ? string.Empty : rank.ToString();
            ChangeSprite(rank);

            PlayerProfileData profile = PlayerProfile.Instance.data;
            highlight.SetActive(profile.pub.rank == rank);
        }

        void ChangeSprite(int rank)
        {
            // The array order must match the FriendsRankingRarity values, because the enum value
            // is cast to the index.
            string[] spriteNames = { "icon_elite", "icon_high", "icon_medium", "icon_low" };

            // Example: 0 gives the elite icon, 7 high, 15 medium and 25 low; negative ranks fall
            // into the high branch.
            if (rank == 0)
            {
                rankSprite.spriteName = spriteNames[(int)FriendsRankingRarity.ELITE];
            }
            else if (rank <= 10)
            {
                rankSprite.spriteName = spriteNames[(int)FriendsRankingRarity.HIGH];
            }
            else if (rank <= 20)
            {
                rankSprite.spriteName = spriteNames[(int)FriendsRankingRarity.MEDIUM];
            }
            else
            {
                rankSprite.spriteName = spriteNames[(int)FriendsRankingRarity.LOW];
            }

        }
    }
    public class FriendsRanking : MonoBehaviour
    {
        public GameObject rowPrefab;
        public GameObject friendAvatarPrefab;
        public GameObject grid;

        List<GameObject> rows = new List<GameObject>();

        IEnumerator Start()
        {
            Transform playerRow = null;
            PlayerProfileData profile = PlayerProfile.Instance.data;

            for (int i = (int)FriendsRankingRanges.MIN;
                i <= (int)FriendsRankingRanges.MAX;
                i++)
            {
                GameObject row = NGUITools.AddChild(grid, rowPrefab);
                row.GetComponent<FriendRankingRow>().InitWithRank(i);
                if (profile.pub.rank == i) playerRow = row.transform;
                rows.Add(row);
            }

            // Waiting until the end of the frame lets the new rows exist before Reposition lays
            // them out, and CenterOn then uses the laid-out positions.
            yield return new WaitForEndOfFrame();

            grid.GetComponent<UIGrid>().Reposition();
            // playerRow stays null when the player's rank lies outside the MIN–MAX range.
            grid.GetComponent<UICenterOnChild>().CenterOn(playerRow);
        }


        private void OnMessage(Message m)
        {
            switch (m.Type)
            {
                case "FriendsListAnswer":
                    break;
            }
        }
    }
}

/*
 * Each frame, re-fetches the player's or the opponent's invoker and writes its score into
 * starCount. Frames where the invoker or the label is missing are skipped.
 */
using UnityEngine;

public class ScoreController : MonoBehaviour
{
    public enum Side
    {
        Player = 0,
        Opponent = 1,
    }

    public Side side;
    public UILabel starCount;

    private Common.GameObject invoker;

    void Update ()
    {
        invoker = (side == Side.Player ? GameManager.Instance.GetPlayerInvoker() : GameManager.Instance.GetEnemyInvoker());

        if (invoker != null && starCount)
        {
            starCount.text = invoker.ScoreComponent.GetScore().ToString();
        }
    }
}

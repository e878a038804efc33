/*
 * A guaranteed box prefab's token renderer and one frame per rarity.
 */
using UnityEngine;

public class GuaranteedGachaBoxPrefab : MonoBehaviour
{
    public Renderer token;
    public GameObject frameCommon;
    public GameObject frameRare;
    public GameObject frameEpic;
    public GameObject frameLegendary;
}

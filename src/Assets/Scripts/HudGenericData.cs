/*
 * Attaches a lane ID to a game object as a public field.
 */
using UnityEngine;

public class HudGenericData : MonoBehaviour
{
    public int laneID;
}

/*
 * Declares a MonoBehaviour with no members, so it can be attached but adds no behaviour.
 */
using UnityEngine;
using Lanes;

public class PanelAbility : MonoBehaviour
{
}

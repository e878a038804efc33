using UnityEngine;
using Lanes;

/// <summary>
/// Has no members, so adding it to a GameObject adds no behavior of its own.
/// </summary>
public class PanelTotemUnitsMaxLevel : MonoBehaviour
{
}

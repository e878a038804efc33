/*
 * Component offering EnableSpotlight, with a target object and color, and DisableSpotlight, both
 * with empty bodies.
 */
using UnityEngine;

public class SpotlightController : MonoBehaviour
{
    public void EnableSpotlight(GameObject targetObj, Color _color)
    {
    }

    public void DisableSpotlight()
    {
    }
}

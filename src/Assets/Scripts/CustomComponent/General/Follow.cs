/*
 * After each frame's updates, snaps this object to the followed transform's position.
 */
using UnityEngine;

public class Follow : MonoBehaviour
{
    public Transform follow;

    void LateUpdate()
    {
        if (follow != null)
        {
            transform.position = follow.position;
        }
    }
}

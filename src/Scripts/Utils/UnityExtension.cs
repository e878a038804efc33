/*
 * Finds a descendant by name anywhere below a transform, or returns null. Each level checks its
 * direct children first, then searches each child's subtree in order, so a direct child wins over
 * a deeper match.
 */
using UnityEngine;

public static class UnityExtension
{
    public static Transform FindDeepChild(this Transform parent, string name)
    {
        Transform found = parent.Find(name);
        if (found != null)
        {
            return found;
        }
        foreach (Transform child in parent)
        {
            found = child.FindDeepChild(name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    public static GameObject GetChildByName(this GameObject go, string name)
    {
        Transform child = go.transform.FindDeepChild(name);
        return child == null ? null : child.gameObject;
    }
}

/*
 * On click, destroys every object in the shared static garbage list that still exists, then
 * empties the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuButtonController : MonoBehaviour
{
    public static List<GameObject> garbage = new List<GameObject>();

    void OnClick()
    {
        foreach (GameObject g in garbage)
        {
            if (g)
            {
                Destroy(g);
            }
        }
        garbage.Clear();
    }
}

/*
 * Holds a list of string tags attached to a game object.
 */
using System.Collections.Generic;
using UnityEngine;

public class Tags : MonoBehaviour {
    public List<string> tags = new List<string>();
}

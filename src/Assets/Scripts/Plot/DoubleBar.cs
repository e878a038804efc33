/*
 * Holds references to a paired blue and red GenericBar.
 */
using UnityEngine;

public class DoubleBar : MonoBehaviour {

    public GenericBar blueBar;
    public GenericBar redBar;
}

/*
 * Runs the onClick delegates when NGUI delivers OnClick, but only if the object's collider is
 * enabled and no trigger is already running its handlers. The static current exposes the firing
 * trigger during that call.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventTriggerSmall : MonoBehaviour
{
    public static EventTriggerSmall current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    public bool isColliderEnabled
    {
        get
        {
            Collider c = GetComponent<Collider>();
            if (c != null) return c.enabled;
            Collider2D c2 = GetComponent<Collider2D>();
            return c2 != null && c2.enabled;
        }
    }

    void OnClick()
    {
        if (current != null || !isColliderEnabled) return;
        current = this;
        EventDelegate.Execute(onClick);
        current = null;
    }
}

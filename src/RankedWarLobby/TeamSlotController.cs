/*
 * A UIDragDropItem subclass that adds no members of its own.
 */
using UnityEngine;

public class TeamSlotController : UIDragDropItem {
}

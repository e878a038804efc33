/*
 * Marks a scene position with a unit type, team and radius.
 */
using UnityEngine;
using Common;

public class UnitSlot : MonoBehaviour {

	public GameObjectType type;
	public PlayerTeam team;
	public float radius;
	
}

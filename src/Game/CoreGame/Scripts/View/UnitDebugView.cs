/*
 * A debug view for a unit that plugs into the view event interface. Start records the starting
 * position and gets the NavMeshAgent, and OnViewStart stores the unit's model. Charge and attack
 * events store the current target, while idle, walk and destroyed clear it. The speed and velocity
 * fields are marked ReadOnly for showing in the inspector.
 */
using UnityEngine;
using UnityEngine.AI;
using Common;
using Lanes;

namespace CoreGame
{
	public class UnitDebugView : MonoBehaviour, ViewInterface {
		
		Common.GameObject target;
		
		NavMeshAgent agent;
		
		[ReadOnly]
		public float modelSpeed;
		[ReadOnly]
		public float viewSpeed;
		[ReadOnly]
		public float agentSpeed;
		[ReadOnly]
		public Vector3 agentVelocity;
		[ReadOnly]
		public float agentVelocityMagnitude;
		[ReadOnly]
		public float logicSpeed;
		
		[ReadOnly]
		public float objectSpeed;
		
		Vector3 prevViewPosition;
		Vector3 prevLogPosition;
		
		Common.GameObject model;
	
		// Use this for initialization
		void Start () {
			prevViewPosition = transform.position;
			prevLogPosition = transform.position;
			
			agent = GetComponent<NavMeshAgent>();
			
			
			
		}

		
		// ViewInterface implementation
		public void OnViewStart (ViewEventArgs args)
		{
			// The model from view start is kept apart from target, which later events overwrite or
			// clear.
			model = args.target;
		}
		
		public void OnViewIdle (ViewEventArgs args)
		{
			target = null;
		}
		
		public void OnViewCharge (ViewEventArgs args)
		{
			// A target is held only while the unit charges or attacks.
			target = args.target;
		}
		
		public void OnViewAttack (ViewEventArgs args)
		{
			target = args.target;
		}
		
		public void OnViewWalk (ViewEventArgs args)
		{
			target = null;
		}
		
		public void OnViewDestroyed (ViewEventArgs args)
		{
			target = null;
		}
		

		public void OnViewStunnedBegin (ViewEventArgs args)
		{
		}

		public void OnViewStunnedEnd (ViewEventArgs args)
		{
		}

		public void OnViewTeleport (ViewEventArgs args)
		{
		}
		public void OnViewDeploy (ViewEventArgs args)
		{
		}

		public void OnViewShovedBegin (ViewEventArgs args)
		{
		}
		
		public void OnViewShovedEnd (ViewEventArgs args)
		{
		}
		
		public void OnViewProjectile (ViewEventArgs args)
		{
		}
		
		public void OnViewAttackIdle (ViewEventArgs args)
		{
		}
		
		public void OnViewRideEnd (ViewEventArgs args)
		{
		}
		
		public void OnViewEvadeBegin (ViewEventArgs args)
		{
		}
		
		public void OnViewEvadeEnd (ViewEventArgs args)
		{
		}

		public void OnViewBonusActivate (ViewEventArgs args)
		{
		}

		public void OnViewStatModifierEnd (ViewEventArgs args)
		{
		}
		public void OnRemoved ()
		{
		}
	}
}

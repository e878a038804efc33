/*
 * Logs the animator object's name and this behaviour's tag whenever an animator state it is
 * attached to is entered or exited.
 */
using UnityEngine;

public class LogStateMachine : StateMachineBehaviour {

	public string tag = "<untagged>";
	
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Debug.LogFormat("{0}.OnStateEnter({1})", animator.gameObject.name, tag);		
	}
		
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Debug.LogFormat("{0}.OnStateExit({1})", animator.gameObject.name, tag);
	}
}

using Lanes;
using UnityEngine;

/// <summary>
/// Will call Entername and Exitname method in any script on GameObject
/// </summary>
public class CallMethod : StateMachineBehaviour {
	[Comment("Calls Method EnterName and ExitName when entering and exiting the state")]
	public string _name;
	
	/// <summary>
	/// With _name "Jump", entering the state broadcasts EnterJump and exiting broadcasts ExitJump
	/// to this object and its children. Missing receivers are ignored.
	/// </summary>
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.gameObject.BroadcastMessage("Enter"+_name, SendMessageOptions.DontRequireReceiver);
	}
	
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.gameObject.BroadcastMessage("Exit"+_name, SendMessageOptions.DontRequireReceiver);
	}
}

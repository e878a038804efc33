/*
 * Animates a pickup model in response to view events. OnViewStart places it on its lane in
 * Waiting, OnViewBonusActivate records the claiming unit and moves to Charged, OnViewDeploy moves
 * to Deployed, and OnViewDestroyed moves to Dead and deactivates it after timeToDestroy. Update
 * spins the object about the up axis at a rate set by the state. Once claimed, Update also eases
 * it toward, or snaps it onto, the claimer's hit anchor, falling back to the claimer's own
 * transform. The remaining ViewInterface callbacks have empty bodies.
 */
using UnityEngine;

using Common;
using CoreGame;
using System.Collections;
using GameUtils = CoreGame.GameUtils;

public class PickupView : MonoBehaviour, ViewInterface
{
    public float timeToDestroy;

	private enum State { Waiting, Charged, Deployed, Dead }

	private Common.GameObject model;
	private GameManager gameManager;
	private UnityEngine.GameObject claimer;
	private CharacterEffects claimerFx;
	private State state;

    Globals Globals
	{
		get
		{
            return gameManager.Globals;
		}
	}

	public void OnViewStart(ViewEventArgs args)
	{
		// Looked up once and reused by the Globals property.
		if (gameManager == null)
			gameManager = FindObjectOfType<GameManager>();

		model = args.target;

		transform.position = GameUtils.GetPosition(Globals, model.posx, model.lane);

		state = State.Waiting;
	}

	/// <summary>
	/// Deactivates rather than destroys the object once timeToDestroy seconds have passed.
	/// </summary>
	IEnumerator RemoveFromScene()
    {
        yield return new WaitForSeconds(timeToDestroy);
        gameObject.SetActive(false);
    }

    public void OnViewDestroyed(ViewEventArgs args)
	{
        state = State.Dead;
        StartCoroutine(RemoveFromScene());
	}

	public void OnViewBonusActivate(ViewEventArgs args)
	{
		state = State.Charged;

		claimer = GameUtils.FindUnityGameObject(args.target.gameObjectId);
		// claimerFx is null when the claimer is not found or has no CharacterEffects; Update then
		// follows the claimer's own transform.
		claimerFx = !claimer ? null : claimer.GetComponent<CharacterEffects>();
	}

	public void OnViewDeploy(ViewEventArgs args)
	{
		state = State.Deployed;
	}

	public void OnViewCharge(ViewEventArgs args)
    {
		Debug.Log(string.Format("{0} deploys {1}", name, model.PowerupComponent.GetActivePowerup().id));
	}

	public void OnViewIdle(ViewEventArgs args) {}
	public void OnViewAttack(ViewEventArgs args) {}
	public void OnViewWalk(ViewEventArgs args) {}
	public void OnViewStunnedBegin(ViewEventArgs args) {}
	public void OnViewStunnedEnd(ViewEventArgs args) {}
	public void OnViewTeleport(ViewEventArgs args) {}
	public void OnViewShovedBegin(ViewEventArgs args) {}
	public void OnViewShovedEnd(ViewEventArgs args) {}
	public void OnViewProjectile(ViewEventArgs args) {}
	public void OnViewAttackIdle(ViewEventArgs args) {}
	public void OnViewRideEnd(ViewEventArgs args) {}
	public void OnViewEvadeBegin(ViewEventArgs args) {}
	public void OnViewEvadeEnd(ViewEventArgs args) {}
	public void OnViewStatModifierEnd(ViewEventArgs args) {}
	public void OnRemoved() {}

	void Update()
	{
		// Degrees per second; a negative value spins the other way.
		var deltaAngle = 0f;

		switch (state)
		{
			case State.Waiting:
				deltaAngle = 90;
				break;

			case State.Charged:
				// 450 degrees per second is 1.25 turns per second.
				deltaAngle = 450;

				if (claimer)
                    transform.position = NGUIMath.SpringLerp(transform.position, 
                        !claimerFx ? claimer.transform.position : claimerFx.anchorTargetHit.position, 10, Time.deltaTime);
				break;
			
			case State.Deployed:
				deltaAngle = -90;

				if (claimer)
                    transform.position = !claimerFx ? claimer.transform.position : claimerFx.anchorTargetHit.position;
				break;

			case State.Dead:
				deltaAngle = -90;
				break;
		}

		// For example, 90 degrees per second at a deltaTime of 0.02 adds 1.8 degrees this frame.
		transform.rotation *= Quaternion.AngleAxis(Time.deltaTime * deltaAngle, Vector3.up);
	}
}

/*
 * Plays the end-of-match sequence on the camera object. Start hides both crater objects and
 * disables the component, so Update does not run until Trigger. Trigger shakes the camera,
 * spotlights the losing team's first Invoker slot, spawns the finish prefab there and follows it,
 * then starts the crater timer. When the timer runs out, Update swaps the losing base for its
 * crater.
 */
using UnityEngine;
using Common;
using CoreGame;
using GameObject = UnityEngine.GameObject;
using GameUtils = CoreGame.GameUtils;

public class GameOverSequence : MonoBehaviour 
{
	public GameObject InvokerFinishFX;
	public GameObject PlayerCraterFX;
	public GameObject EnemyCraterFX;
	public GameObject PlayerBase;
	public GameObject EnemyBase;
	/// <summary>
	/// Seconds from Trigger until the crater appears. A value of zero or less never passes the
	/// craterTimer &gt; 0 check, so no crater is shown.
	/// </summary>
	public float CraterDelayTime;
	public float ExplosionDestroyTime = 5f;

	private CameraController cameraControl;
	private Common.PlayerTeam winner;
	private float craterTimer;

	// Use this for initialization
	void Start () 
	{
		if(PlayerCraterFX)
			PlayerCraterFX.SetActive(false);
		if(EnemyCraterFX)
			EnemyCraterFX.SetActive(false);
		enabled = false;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(craterTimer > 0)
		{
			craterTimer -= Time.deltaTime;
			if(craterTimer <= 0)
			{
				// Which side lost is judged from the local player's team, so the crater lands on
				// the enemy base when the local player wins.
				if(winner == GameUtils.GetPlayerTeam())
				{
					if(EnemyCraterFX)
						EnemyCraterFX.SetActive(true);
					if(EnemyBase)
						EnemyBase.SetActive(false);
				}
				else
				{
					if(PlayerCraterFX)
						PlayerCraterFX.SetActive(true);
					if(PlayerBase)
						PlayerBase.SetActive(false);
				}
			}
		}
	}

	public void Trigger(Common.PlayerTeam winner)
	{
		// A winner of None means no sequence, and the component stays disabled.
		if(winner == Common.PlayerTeam.None)
			return;
		
		cameraControl = GetComponent<CameraController>();
		this.winner = winner;
		enabled = true;
		cameraControl.Shake(1f, 1f);

		var losingTeam = winner == GameUtils.GetPlayerTeam() ? GameUtils.GetEnemyTeam() : GameUtils.GetPlayerTeam();

		var slots = FindObjectsOfType<UnitSlot>();
		foreach(var slot in slots)
		{
			if(slot.type == GameObjectType.Invoker && slot.team == losingTeam)
			{
				// spawn fx at hero
				SpawnInvokerEffect(slot.transform);
				cameraControl.StartFollow(slot.gameObject, false);

				// Only the first matching Invoker slot found gets the effect and the camera.
				break;
			}
		}

		craterTimer = CraterDelayTime;
	}

	void SpawnInvokerEffect(Transform parent)
	{
		HintViewer.EnableSpotlight(parent.gameObject, Color.white);

		if(InvokerFinishFX != null)
		{
			var obj = GameObject.Instantiate(InvokerFinishFX, parent.position, Quaternion.identity) as GameObject;
			// The spawned finish effect is destroyed after ExplosionDestroyTime seconds.
			Destroy (obj, ExplosionDestroyTime);
		}
	}
}

/*
 * Exposes a static handle that forwards connecting and cancelling to the TeamLobbyClient on the
 * same object.
 */
using UnityEngine;
using ServiceMessages;
using ExitGames.Client.Photon;
using Lanes;

namespace WarLobby
{
	public class TeamMateFinderClient : MonoBehaviour
	{

		public static TeamMateFinderClient instance;
		public string MateId;
		
		void Awake()
		{
			instance = this;
		}
		
		void OnDestroy()
		{
			// Cleared on destroy so the static field doesn't keep a destroyed object.
			instance = null;
		}
		
		public void Connect()
		{
			GetComponent<TeamLobbyClient>().Connect();
		}
		
		public void Cancel()
		{
			GetComponent<TeamLobbyClient>().Leave();
		}
	}
}

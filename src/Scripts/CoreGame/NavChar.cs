using UnityEngine;


public class NavChar : MonoBehaviour {

	private UnityEngine.AI.NavMeshAgent agent;

	// Use this for initialization
	void Start () {
		agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
	}
	
	// Update is called once per frame
	void Update () {
		if( Input.GetMouseButtonDown( 0 ) ) {
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			// Only hits within 100 units of the main camera move the agent, and clicks on nothing
			// are ignored.
			if( Physics.Raycast( ray, out hit, 100 ) ) {
				agent.SetDestination( hit.point );
			}
		}
	}
}

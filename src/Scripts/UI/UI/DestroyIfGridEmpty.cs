using UnityEngine;

/// <summary>
/// Destroys this object in the first frame in which the referenced grid has no child transforms.
/// </summary>
public class DestroyIfGridEmpty : MonoBehaviour {

	public UIGrid grid;

	void Update () {
		if( grid.transform.childCount == 0 ) {
			Destroy( gameObject );
		}
	}
}

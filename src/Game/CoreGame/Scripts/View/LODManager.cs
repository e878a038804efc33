using UnityEngine;

public class LODManager : MonoBehaviour {

	private LODGroup lodGroup = null;
	// Use this for initialization
	void Awake ()
	{
		lodGroup = GetComponent<LODGroup>();
	}

	// Update is called once per frame
	void Update ()
	{
		if(lodGroup != null)
		{
			// Children of a renderer stay active only while it is visible and no renderer earlier
			// in LOD order is visible.
			bool higherLODsInvisible = true;
			//loop through the individual closest LOD first
			LOD[] lods = lodGroup.GetLODs();
			for(int i = 0; i < lods.GetLength(0); i++)
			{
				LOD lod = lods[i];
				foreach(Renderer r in lod.renderers)
				{
					foreach(Transform child in r.gameObject.transform)
					{
						child.gameObject.SetActive(higherLODsInvisible && r.isVisible);
					}
					higherLODsInvisible &= !r.isVisible;
				}
			}
		}
	}
}

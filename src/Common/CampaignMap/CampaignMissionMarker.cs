/*
 * Pins a 2D map widget, and an optional extra prefab, to this 3D point on the campaign map. The
 * mission number can come from this object's sibling index. Setup runs once, on the
 * CAMPAIGN_MAP_ENABLED broadcast from CampaignContainerPVE, and after it LateUpdate reprojects
 * every frame. Projection goes from the 3D "Interactive Scenary" camera's viewport into the "Ui
 * menus" camera's world space.
 */
using Lanes;
using ServiceMessages;
using UnityEngine;

public class CampaignMissionMarker : MonoBehaviour
{
	[Comment("Only valid if >= 0 and overwritten if missionNumberFromChildNum")]
	public int missionNumber = 0;
	
	[Comment("Optional. Could be used to place something else other than the mission object")]
	public GameObject prefab;

	public bool missionNumberFromChildNum = true;

	static Camera	mCamera3D;
    static Camera	mCameraUI;

    /// <summary>
    /// The cameras are looked up once and cached statically; they are looked up again if the cached
    /// camera has been destroyed.
    /// </summary>
    private static Camera camera3D
    {
        get
        {
            if (!mCamera3D)
            {
                mCamera3D = InGame.Utils.UnityUtils.FindCameraInLayer (LayerMask.NameToLayer ("Interactive Scenary"));
            }
            return mCamera3D;
        }        
    }

    private static Camera cameraUI
    {
        get
        {
            if (!mCameraUI)
            {
                mCameraUI = NGUITools.FindCameraForLayer (LayerMask.NameToLayer ("Ui menus"));
            }
            return mCameraUI;
        }        
    }
	
    [SerializeField]
	[ReadOnly]
	GameObject ui;
	
    [ReadOnly]
	[SerializeField]
	GameObject placedPrefab;
	
    private bool setup = false;

    private void Awake()
	{

		if (camera3D && cameraUI)
		{            
			//Awake called after CampaignContainerPVE.Awake
		}

        if (missionNumberFromChildNum)
        {
            // Takes the sibling index, so marker order under the parent defines the mission
            // number.
            for (int i = 0; i < transform.parent.childCount; i++)
            {
                if (transform.parent.GetChild(i) == transform)
                {
                    missionNumber = i;
                }
            }
        }
	}
	
	void OnEnable()
	{
		if (!setup)
		{
			// Listens only until Setup has run once; Setup removes the listener itself.
			Messenger.AddListener(MessengerEventsEnum.CAMPAIGN_MAP_ENABLED, Setup);
		}
	}
	
	void OnDisable()
	{
		if (!setup)
		{
			Messenger.RemoveListener(MessengerEventsEnum.CAMPAIGN_MAP_ENABLED, Setup);
		}
	}
	
	void Setup()
	{
		if (prefab && !placedPrefab)
		{
			// The prefab is parented under the PVE container rather than this marker, so OnDestroy
			// must destroy it explicitly.
			placedPrefab = NGUITools.AddChild(CampaignContainerPVE.Instance.gameObject, prefab);
		}

        PlaceUI();
		
		setup = true;
		
		Messenger.RemoveListener(MessengerEventsEnum.CAMPAIGN_MAP_ENABLED, Setup);
	}
	
	void OnDestroy()
	{
		if (placedPrefab)
		{
			Destroy(placedPrefab);
		}
	}
	
	void LateUpdate()
	{
		if (setup)
		{
			PlaceUI();
		}
	}
	
	void PlaceUI()
	{
        // GetMissionObject returns null until the map has finished building, so the lookup is
        // retried on each call until it succeeds; the widget is then activated because CreateSlot
        // leaves it hidden.
        if (missionNumber >= 0 && ui == null)
        {
            ui = CampaignContainerPVE.Instance.GetMissionObject(missionNumber);
			
			if (ui)
			{
				ui.SetActive(true);
			}
		}
		
		if ((ui != null && ui.activeInHierarchy) || (placedPrefab != null && placedPrefab.activeInHierarchy))
		{
			if (camera3D && cameraUI)
			{
				Vector3 position3D = transform.position;
				
				Vector3 moved = camera3D.WorldToViewportPoint(position3D);
				// Uses minus the UI camera's z as the depth, which puts the result on the z = 0
				// plane when that camera faces along +z.
				moved.z = -cameraUI.transform.position.z;
				
				Rect r = camera3D.rect;
				
				// Viewport coordinates are relative to the 3D camera's rect; this remaps them to
				// the full screen. Example: rect x 0, width 0.5, viewport x 0.5 gives 0.25.
				moved.x = r.x + moved.x * r.width;
				moved.y = r.y + moved.y * r.height;
				
				if (ui != null && ui.activeInHierarchy)
				{
					ui.transform.position = cameraUI.ViewportToWorldPoint(moved);
				}
				
				if (placedPrefab != null && placedPrefab.activeInHierarchy)
				{
					placedPrefab.transform.position = cameraUI.ViewportToWorldPoint(moved);
				}
			}
		}
	}
}

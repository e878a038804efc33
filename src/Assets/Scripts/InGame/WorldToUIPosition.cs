/*
 * Keeps this UI object over a world object. Each frame while a parent is set, the parent's
 * position is projected through the camera rendering its layer and then converted by the camera
 * rendering this object's layer.
 */
using UnityEngine;

public class WorldToUIPosition : MonoBehaviour {

	private Transform parentTransform;
	private Camera mGameCamera;
	private Camera mUICamera;
	private Transform prevTargetObject;

	void Start () {

	}

	void Update () {
		if(parentTransform == null) return;

		UpdatePosition();
	}

	public void SetParent(GameObject parentObj)
	{
		if(parentObj != null)
		{
			parentTransform = parentObj.transform;	
			UpdatePosition();
		}
		else
		{
			parentTransform = null;
		}
	}

	public void UpdatePosition()
	{
		//// FIND INITIAL GAME CAMERA
		if(prevTargetObject != parentTransform)
		{
			mGameCamera = NGUITools.FindCameraForLayer(parentTransform.gameObject.layer);
			mUICamera = NGUITools.FindCameraForLayer(gameObject.layer);			
		}				

		// TRANSFORM POSITION
		Vector3 pos = mGameCamera.WorldToViewportPoint(parentTransform.position);
		// Centring maps viewport 0.5 to 0, so the result is a pixel offset from the screen centre.
		// For example, x 0.75 on a 1920-pixel-wide screen gives 480.
		pos.x -= 0.5f;
		pos.y -= 0.5f;
		Vector3 p1 = mUICamera.ViewportToScreenPoint(pos);
		p1.z = -mUICamera.transform.position.z;

		transform.localPosition = p1;
	}
}

/*
 * Moves this object along local z so the camera distance follows the screen aspect ratio, from
 * -740 at 4:3 (1.333) to -554 at 16:9 (1.775). In play mode it adjusts once in Awake and then
 * disables itself, so Update keeps adjusting only in the editor.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class CameraRoot : MonoBehaviour
{
	Vector2 oldScreen = Vector2.one;
	
	void Awake()
	{

		SetNewPosition();
		
		if( Application.isPlaying )
		{
			enabled = false;
		}
	}
	
	void SetNewPosition()
	{
		Vector2 screen = NGUITools.screenSize;
		
		if( oldScreen != screen ) {
			
			float ratio = screen.x / screen.y;
			

			// InverseLerp clamps, so narrower or wider screens use the end values. For example, a
			// ratio of 1.6 gives about 0.604, then -627.7, which the int cast truncates to -627.
			float percent = Mathf.InverseLerp( 1.333f, 1.775f, ratio );

			float camPos = Mathf.Lerp( -740, -554, percent );
			
			Vector3 pos = transform.localPosition;
			pos.z = (int)camPos;
			transform.localPosition = pos;
			
			oldScreen = screen;	
		}
	}
	
	void Update()
	{
		SetNewPosition();
	}

	float InverseLerp(float from, float to, float result) {
		return (result - from) / (to - from);
	}
}

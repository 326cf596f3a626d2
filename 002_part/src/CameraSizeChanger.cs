/*
 * Sets the attached camera's orthographic size to 384 on Awake and on ResetCamera.
 */
using UnityEngine;

public class CameraSizeChanger : MonoBehaviour
{
	Camera myCamera;
	
	void Awake () 
	{
		myCamera = camera;
		if(myCamera != null) 
		{
			myCamera.orthographicSize = 384;
		}
	}
	
	public void ResetCamera()
	{
		myCamera.orthographicSize = 384;
	}
}

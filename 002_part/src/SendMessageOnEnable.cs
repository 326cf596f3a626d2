/*
 * On every enable, calls the named method on this object and its ancestors.
 */
using UnityEngine;

public class SendMessageOnEnable : MonoBehaviour
{
	public string messageToSend;
	
	public void OnEnable()
	{
		SendMessageUpwards(messageToSend);
	}
}

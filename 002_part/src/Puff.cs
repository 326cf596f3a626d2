/*
 * Each click grows the object by 25 percent while its x scale is below 2. The first click also
 * starts a timer that resets the scale to one after 5 seconds.
 */
using System.Collections;

using UnityEngine;

public class Puff : MonoBehaviour 
{
	private bool beenTouched; // Just don't grow beyond a certain point. Keep last state.

	void Start () 
	{
		beenTouched = false;
	}

	void Update () 
	{
	}

	void OnMouseDown()
	{
		// Starting from 1, scale runs 1.25, 1.5625, 1.953 and then 2.44, after which clicks have
		// no effect.
		if( gameObject.transform.localScale.x < 2 ) 
		{
			gameObject.transform.localScale *= 1.25f;
			
			// The flag stops extra timers from stacking while one is pending.
			if( !beenTouched ) 
			{
				StartCoroutine ( goBackToBefore() );
			}
		}
	}
	
	private IEnumerator goBackToBefore()
	{
		beenTouched = true;
		
		yield return new WaitForSeconds(5);
		
		gameObject.transform.localScale = Vector3.one;
		
		beenTouched = false;
	}
}

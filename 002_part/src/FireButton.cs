/*
 * Turns touches on this object's collider into press and release messages sent up the hierarchy,
 * and swaps between the "up", "press" and "grey" child graphics. Each frame, Update claims a
 * finger whose touch begins on the collider, and drops it when that touch ends or slides off. A
 * message is sent only on frames where that ownership changes, or once when all touches are gone.
 * OnSetDisabled can grey the button out and block the whole cycle.
 */
using UnityEngine;

public class FireButton : MonoBehaviour
{
	public Camera myCamera;
	
	public string pressedMessageName = "OnFirePressed";
	public string releasedMessageName = "OnFireReleased";
	
	
	/// <summary>
	/// Id of the finger holding the button. -2 means none; real finger ids are zero or above, so
	/// the press test is myFinger &gt; -1.
	/// </summary>
	private int myFinger = -2;
	
	private GameObject pressObj;
	private GameObject upObj;
	private GameObject greyObj;
	
	private bool isDisabled;
	/// <summary>
	/// Tracks whether the up graphic is shown. The disabled state also clears it.
	/// </summary>
	private bool isUp = true;

	protected virtual void Start()
	{
		// Find the graphic objects.
		if( pressObj == null )
		{
			// The first child whose name starts with each prefix is used. A missing child leaves
			// its field null, and the state methods then skip it.
			foreach( Transform child in transform )
			{
				if( child.name.StartsWith( "press" ) )
				{
					pressObj = child.gameObject;
					break;
				}
			}
		}
		
		if( upObj == null )
		{
			foreach( Transform child in transform )
			{
				if( child.name.StartsWith( "up" ) )
				{
					upObj = child.gameObject;
					break;
				}
			}
		}
		
		if( greyObj == null )
		{
			foreach( Transform child in transform )
			{
				if( child.name.StartsWith( "grey" ) )
				{
					greyObj = child.gameObject;
					break;
				}
			}
		}
	}
	
	protected virtual void Update()
	{
		if(PopupManager.Instance == null)
			Debug.Log("PopupManager.Instance = " + PopupManager.Instance);
		if(TutorialManager.Instance == null)
			Debug.Log("TutorialManager.Instance = " + TutorialManager.Instance);
		// Input is ignored only when paused after the tutorial is complete, so the button still
		// works over popups during the tutorial.
		if(PopupManager.Instance.isPaused() && TutorialManager.Instance.hasSeenTutorial(TutorialManager.TUTORIAL_STEPS.TUTORIAL_COMPLETE)){
			return;
		}
		if( myCamera == null )
		{
			return;
		}
		
		// Despite the name, this is set to false whenever finger ownership changes this frame, and
		// only then does the press/release block below run.
		bool touchesEnded = true;
		
		if(Input.touchCount > 0){
			// Logging here happens only for objects whose hierarchy path contains btn_shoot.
			if(this.GetHierarchyName().Contains("btn_shoot"))
				Debug.Log("FireButton on: " + this.GetHierarchyName() + " sees there are touches to process");
			foreach(Touch touch in Input.touches){
				if(this.GetHierarchyName().Contains("btn_shoot"))
					Debug.Log("processing touch: " + touch.fingerId + " at location: " + touch.position + " in phase: " + touch.phase);
				//Touch ended
				if( touch.phase == TouchPhase.Ended )
				{	
					//Just in case I was the one holding the touch, then unhighlight
					if(myFinger == touch.fingerId){
						myFinger = -2;
						touchesEnded = false;
						if(this.GetHierarchyName().Contains("btn_shoot"))
							Debug.Log("Touch ended, oh well");
					}
				}
				//Already being observed by us
				else if(myFinger == touch.fingerId){
					if(this.GetHierarchyName().Contains("btn_shoot"))
						Debug.Log("Oh, its the finger that was touching us before");
					//Still over button?
					Ray ray = myCamera.ScreenPointToRay( (Vector3)touch.position );
					RaycastHit hitInfo;
					// The raycast tests only this object's collider, so other colliders in front
					// of it do not block the check.
					if(!collider.Raycast( ray, out hitInfo, myCamera.farClipPlane ))
					{
						myFinger = -2;
						touchesEnded = false;
						if(this.GetHierarchyName().Contains("btn_shoot")){
							Debug.Log("Oh it moved off of us.");
							if(hitInfo.collider != null)
								Debug.Log("hitInfo.collider.GetHierarchyName() = " + hitInfo.collider.GetHierarchyName());
						}
					} else if(this.GetHierarchyName().Contains("btn_shoot")){
						Debug.Log("Its still on us.");
					}
				} //Wasn't being observed by us before, let's check if it should
				else if(touch.phase == TouchPhase.Began){
					if(this.GetHierarchyName().Contains("btn_shoot"))
						Debug.Log("Oh, new touch");
					Ray ray = myCamera.ScreenPointToRay( (Vector3)touch.position );
					RaycastHit hitInfo;
					//Did you really touch me?
					if(collider.Raycast( ray, out hitInfo, myCamera.farClipPlane ))
					{	
						myFinger = touch.fingerId;
						touchesEnded = false;
						if(this.GetHierarchyName().Contains("btn_shoot"))
							Debug.Log("ooh, its hitting us!");
					}
					else
					{
						if(this.GetHierarchyName().Contains("btn_shoot")){
							Debug.Log("Oh, not hitting us, never mind");
							if(hitInfo.collider != null)
								Debug.Log("hitInfo.collider.GetHierarchyName() = " + hitInfo.collider.GetHierarchyName());
						}
					}
				}
			}
		}
		else if(!isUp && ! isDisabled) //while up insures it only runs this once
		{ 
			myFinger = -2;
			ButtonReleased();
			GoUpState();
			if(this.GetHierarchyName().Contains("btn_shoot"))
				Debug.Log("There are no fingers, so we can't be pressed");
		}	
		if( !isDisabled && !touchesEnded)
		{
			// With no player instance the button still works. While the player is dead, ownership
			// changes are tracked but no message or graphic change happens.
			if(PlayerCharacter.Instance == null || !PlayerCharacter.Instance.isDead){
				if(myFinger > -1 )
				{
					ButtonPressed();
					GoPressedState();
				}
				else
				{
					ButtonReleased();
					GoUpState();
				}
			}
		}
	}

	protected virtual void ButtonPressed()
	{
		// SendMessageUpwards reaches this object and its ancestors. It requires a receiver, so a
		// name nobody handles will log an error.
		if(pressedMessageName != "" && pressedMessageName != null)
		{
			SendMessageUpwards(pressedMessageName);
		}		
	}

	protected virtual void ButtonReleased()
	{
		if( releasedMessageName != "" && releasedMessageName != null )
		{
			SendMessageUpwards( releasedMessageName );
		}
	}
	
	private void OnSetDisabled( bool disabled )
	{
		// Repeated calls with the same value do nothing. Disabling sends a release first so a held
		// fire does not stay active.
		if( isDisabled != disabled )
		{
			isDisabled = disabled;
			if( isDisabled )
			{
				ButtonReleased();
				GoDisabledState();
			}
			else
			{
				GoUpState();
			}
		}
	}

	private void GoPressedState()
	{
		if( upObj != null ) upObj.SetActive( false );
		if( pressObj != null ) pressObj.SetActive( true );
		if( greyObj != null ) greyObj.SetActive( false );
		isUp = false;
	}

	private void GoUpState()
	{
		if( upObj != null ) upObj.SetActive( true );
		if( pressObj != null ) pressObj.SetActive( false );
		if( greyObj != null ) greyObj.SetActive( false );
		isUp = true;
	}
	
	private void GoDisabledState()
	{
		if( upObj != null ) upObj.SetActive( false );
		if( pressObj != null ) pressObj.SetActive( false );
		if( greyObj != null ) greyObj.SetActive( true );
		isUp = false;
	}
}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class PopupAnimation
{
	public string name;
	public Animation animation;
}

public partial class Popup : MonoBehaviour {
	public bool disableFader;
	public bool allowCameraMovingWhileThisPopupIsActive;
	public bool allowHUDElementsToStayVisible;
	public List<PopupAnimation> popupCloseAnimation;
	public bool setAnimationsInChildrenToInverseOfTimeScale = true;

	/// <summary>
	/// Instantiated copies carry "(Clone)" in their name; stripping it leaves the prefab's name.
	/// </summary>
	private string popupName() {
		return gameObject.name.Replace("(Clone)", string.Empty);
	}

	void Start () {
		StartCoroutine(delayedAdd());
	}
	
	private IEnumerator delayedAdd()
	{
		// Registers with the manager at the end of the first frame. The speed change waits three
		// further end-of-frame yields.
		yield return new WaitForEndOfFrame();
		PopupManager.Instance.OnAddPopup(gameObject, disableFader);
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		if(setAnimationsInChildrenToInverseOfTimeScale)
		{
			// Overwrites the speed of every state on every child Animation, discarding any speed
			// set before.
			foreach(Animation anim in GetComponentsInChildren<Animation>())
			{
				foreach(AnimationState state in anim)
				{
					state.speed = PopupManager.Instance.getInverseOfTimeScale();
				}
			}
		}
	}
		
	private void ClosePopup()
	{
		StartCoroutine(WaitToBeDestroyed());
	}
	
	// Plays the close animations, waits (in real time, the clips running at the inverse time scale) for the longest, then destroys the popup.
	private IEnumerator WaitToBeDestroyed()
	{
		float longest = 0f;
		foreach(PopupAnimation closeAnimation in popupCloseAnimation)
			longest = Mathf.Max(longest, ComplexGuiUtilities.PlayAnimationForwards(closeAnimation.animation, closeAnimation.name));
		yield return new WaitForSeconds(longest * PopupManager.Instance.getTimeScale());
		Destroy(gameObject);
	}
	
	/// <summary>
	/// Removal from the manager happens on every destroy, not only through ClosePopup.
	/// </summary>
	private void OnDestroy()
	{
		// Tell the popup manager that we don't have a popup anymore
		PopupManager.Instance.OnRemovePopup(gameObject);
	}
}

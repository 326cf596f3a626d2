/*
 * Shows a fill amount from 0 to 1 by sliding the material's texture horizontally between minOffset
 * and maxOffset.
 */
using UnityEngine;

public class GUIStatusBar : MonoBehaviour {
	private Renderer ourRenderer;
	private bool isInitialized;
	public float maxOffset = 0.5f;
	public float minOffset;
	public float initialAmount;
	public float currentAmount;
	
	void Awake() {
		isInitialized = true;
		ourRenderer = renderer;
		updateCompletionStatus(initialAmount);
	}
	
	public float Value {
		get { return currentAmount; }
		set { updateCompletionStatus(value); }
	}
	
	public float MaxValue {
		get { return initialAmount; }
		set { 
			initialAmount = value;
			isInitialized = true;
		}
	}
	
	public void updateCompletionStatus(float newAmount) {
		if (newAmount < 0f || newAmount > 1f) {
			Debug.LogError("GUISliderBar given illegal amount: " + newAmount + " should be between 0.0f and 1.0f");
			// Out-of-range amounts are logged and then clamped, so -0.3 becomes 0 and 1.7 becomes
			// 1.
			newAmount = newAmount < 0f ? 0f : 1f;
		}
		if (!isInitialized) {
			initialAmount = newAmount;
			return;
		}
		currentAmount = newAmount;

		// The x offset is interpolated linearly: with minOffset 0, maxOffset 0.5 and amount 0.4, x
		// becomes 0.2.
		ourRenderer.material.mainTextureOffset = Vector2.zero + 
			Vector2.Lerp(Vector2.right * minOffset, Vector2.right * maxOffset, newAmount);
	}
}

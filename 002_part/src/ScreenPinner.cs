/*
 * Places nine named child anchors at the corners, the edge midpoints and the centre of a camera's
 * view, all at one depth, and then tells each child LerpPinner to update. Awake finds the anchors,
 * sorts the LerpPinners by object name and places everything once. Later placements happen on the
 * next Update after updateRightNow is set. With no camera, placement is retried every frame until
 * one is assigned.
 */
using System;
using System.Linq;
using UnityEngine;

public class ScreenPinner : MonoBehaviour
{
	/// <summary>
	/// These are the child object names looked up in Awake; renaming a child unhooks its anchor.
	/// </summary>
	protected string TOP_LEFT = "TopL";

	protected string TOP_MIDDLE = "TopM";

	protected string TOP_RIGHT = "TopR";

	protected string MID_RIGHT = "MidR";

	protected string BOT_RIGHT = "BotR";

	protected string BOT_MIDDLE = "BotM";

	protected string BOT_LEFT = "BotL";

	protected string MID_LEFT = "MidL";

	protected string MID_MIDDLE = "MidM";

	/// <summary>
	/// When true, depth is measured along world y instead of z.
	/// </summary>
	public bool useXZAxis = false;

	/// <summary>
	/// Set by ResetPinner, or by massAssignment when it has no camera; Update clears it and places
	/// the anchors once.
	/// </summary>
	public bool updateRightNow = false;

	protected Transform topLeft;

	protected Transform topMiddle;

	protected Transform topRight;

	protected Transform midRight;

	protected Transform bottomRight;

	protected Transform bottomMiddle;

	protected Transform bottomLeft;

	protected Transform midLeft;

	protected Transform midMiddle;

	protected LerpPinner[] lerpPinners;

	protected Transform myTransform;

	public Camera myCamera;

	private void Awake()
	{
		myTransform = base.transform;
		// An object with a Popup component keeps a null camera unless one is assigned, so it waits
		// in Update until one is.
		if (myCamera == null && base.GetComponent<Popup>() == null)
		{
			myCamera = Camera.mainCamera;
		}
		topLeft = myTransform.Find(TOP_LEFT);
		topMiddle = myTransform.Find(TOP_MIDDLE);
		topRight = myTransform.Find(TOP_RIGHT);
		midRight = myTransform.Find(MID_RIGHT);
		bottomRight = myTransform.Find(BOT_RIGHT);
		bottomMiddle = myTransform.Find(BOT_MIDDLE);
		bottomLeft = myTransform.Find(BOT_LEFT);
		midLeft = myTransform.Find(MID_LEFT);
		midMiddle = myTransform.Find(MID_MIDDLE);
		// MidL gets no warning here; instead, its absence is logged as an error each time the
		// anchors are placed.
		if (topLeft == null)
		{
			Debug.LogWarning("Scene is missing pinning point " + TOP_LEFT);
		}
		if (topMiddle == null)
		{
			Debug.LogWarning("Scene is missing pinning point " + TOP_MIDDLE);
		}
		if (topRight == null)
		{
			Debug.LogWarning("Scene is missing pinning point " + TOP_RIGHT);
		}
		if (midRight == null)
		{
			Debug.LogWarning("Scene is missing pinning point " + MID_RIGHT);
		}
		if (bottomRight == null)
		{
			Debug.LogWarning("Scene is missing pinning point " + BOT_RIGHT);
		}
		if (bottomMiddle == null)
		{
			Debug.LogWarning("Scene is missing pinning point " + BOT_MIDDLE);
		}
		if (bottomLeft == null)
		{
			Debug.LogWarning("Scene is missing pinning point " + BOT_LEFT);
		}
		if (midMiddle == null)
		{
			Debug.LogWarning("Scene is missing pinning point " + MID_MIDDLE);
		}
		lerpPinners = GetComponentsInChildren<LerpPinner>();
		// Sorts the pinners by their object names, moving keys and items together, so they are
		// notified in name order.
		Array.Sort(lerpPinners.Select((LerpPinner x) => x.name).ToArray(), lerpPinners);
		massAssignment();
	}

	private void ResetPinner()
	{
		updateRightNow = true;
	}

	private void Update()
	{
		if (updateRightNow)
		{
			updateRightNow = false;
			massAssignment();
		}
	}

	protected void massAssignment()
	{
		float depth = 0f;
		if (myCamera == null)
		{
			updateRightNow = true;
			return;
		}
		if (midLeft == null)
		{
			Debug.LogError("Scene is missing pinning point " + MID_LEFT);
		}
		else if (useXZAxis)
		{
			// FlipAxes swaps y and z, so this is the camera's y minus MidL's y; for example, a
			// camera at y=50 above MidL at y=0 gives a depth of 50.
			depth = FlipAxes(myCamera.transform.position).z - FlipAxes(midLeft.position).z;
		}
		else
		{
			depth = midLeft.position.z - myCamera.transform.position.z;
		}
		// If the anchor is behind the camera, or MidL is missing, a depth of 100 is used instead.
		// For example, a camera at z=-10 with MidL at z=0 gives 10, which is used as it is.
		if (depth < 0f)
		{
			depth = 100f;
		}
		// Screen points have their origin at the bottom left, so in a 1024 by 768 view TopM goes
		// to (512, 768) and BotL to (0, 0).
		float screenWidth = myCamera.pixelWidth;
		float screenHeight = myCamera.pixelHeight;
		if (topLeft != null)
		{
			topLeft.position = myCamera.ScreenToWorldPoint(new Vector3(0f, screenHeight, depth));
		}
		if (topMiddle != null)
		{
			topMiddle.position = myCamera.ScreenToWorldPoint(new Vector3(screenWidth / 2f, screenHeight, depth));
		}
		if (topRight != null)
		{
			topRight.position = myCamera.ScreenToWorldPoint(new Vector3(screenWidth, screenHeight, depth));
		}
		if (midRight != null)
		{
			midRight.position = myCamera.ScreenToWorldPoint(new Vector3(screenWidth, screenHeight / 2f, depth));
		}
		if (bottomRight != null)
		{
			bottomRight.position = myCamera.ScreenToWorldPoint(new Vector3(screenWidth, 0f, depth));
		}
		if (bottomMiddle != null)
		{
			bottomMiddle.position = myCamera.ScreenToWorldPoint(new Vector3(screenWidth / 2f, 0f, depth));
		}
		if (bottomLeft != null)
		{
			bottomLeft.position = myCamera.ScreenToWorldPoint(new Vector3(0f, 0f, depth));
		}
		if (midLeft != null)
		{
			midLeft.position = myCamera.ScreenToWorldPoint(new Vector3(0f, screenHeight / 2f, depth));
		}
		if (midMiddle != null)
		{
			midMiddle.position = myCamera.ScreenToWorldPoint(new Vector3(screenWidth / 2f, screenHeight / 2f, depth));
		}
		// Pinners are notified only after every anchor has been placed.
		foreach (LerpPinner lerpPinner in lerpPinners)
		{
			lerpPinner.OnUpdatePinners();
		}
	}

	protected Vector3 FlipAxes(Vector3 source)
	{
		return new Vector3(source.x, source.z, source.y);
	}
}

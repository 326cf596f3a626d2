using UnityEngine;

/// <summary>
/// Snaps to the player's position every frame; needs a player to exist.
/// </summary>
public class FollowPlayerCharacter : MonoBehaviour {

	// Update is called once per frame
	void Update () {
		transform.position = PlayerCharacter.Instance.transform.position;
	}
}

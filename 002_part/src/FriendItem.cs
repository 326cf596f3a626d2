using UnityEngine;

/// <summary>
/// One friend's bar in the friends popup: avatar icon, display name and level.
/// </summary>
public class FriendItem : MonoBehaviour
{
	public Renderer icon;
	public TextProcessor nameText;
	public TextProcessor levelText;

	public void createFriendBar(FriendRecord friend)
	{
		// The friend's icon is an avatar icon identifier, loaded as AvatarIcon does.
		icon.material.mainTexture = ResourceManager.Instance.Load("Icons/Dravotix/" + friend.icon, true) as Texture2D;
		nameText.OnSetTextNoLocalizing(friend.display_name);
		levelText.OnSetTextNoLocalizing(friend.level);
	}
}

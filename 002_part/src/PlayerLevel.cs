/*
 * Writes the account level into the text mesh every frame.
 */
using UnityEngine;

public class PlayerLevel : MonoBehaviour 
{
	public TextMesh levelText;

	void Start () 
	{
	
	}

	void Update () 
	{
		levelText.text = "" + AccountManager.Instance.Level;
	}
}

/*
 * Switches a reward slot between three looks by toggling child objects: hidden only, highlight
 * plus item, or item alone.
 */
using System;
using UnityEngine;

public class PotentialRewardDisplay : MonoBehaviour {

	GameObject hidden;
	GameObject hilight;
	GameObject item;

	// Use this for initialization
	void Start () {
		// Children are matched by lowercase name prefix, so Start must run before Hide, Hilight or
		// Reveal, which use the three fields.
		foreach(Transform child in transform){
			string name = child.name.ToLower();
			if(name.StartsWith("hidden")){
				hidden = child.gameObject;
			} else if(name.StartsWith("hilight")){
				hilight = child.gameObject;
			} else if(name.StartsWith("item")){
				item = child.gameObject;
			}
		}
		Hide();
	}

	public void Initialize(string name){

	}

	public void Hide(){
		hidden.SetActive(true);
		hilight.SetActive(false);
		item.SetActive(false);
	}

	public void Hilight(){
		hidden.SetActive(false);
		hilight.SetActive(true);
		item.SetActive(true);
	}

	public void Reveal(){
		hidden.SetActive(false);
		hilight.SetActive(false);
		item.SetActive(true);
	}
}

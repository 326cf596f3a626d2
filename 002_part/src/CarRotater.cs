using UnityEngine;

/// <summary>
/// Unity calls Start and Update only while enabled; both are empty.
/// </summary>
public class CarRotater : MonoBehaviour {

    /// <summary>
    /// Public field: serialized, so the Inspector value overrides this default.
    /// </summary>
    public Vector3 rotator;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	}
}

/*
 * Holds a payload object and, two seconds after Drop, moves it to the crate's position. It then
 * destroys root 4.5 s later. Root defaults to the crate's own transform when it is not assigned.
 */
using System.Collections;
using UnityEngine;

public class SupplyCrate : MonoBehaviour {

    public Transform root;
    public GameObject contains;

    private void Start() {
        if (root == null) {
            root = transform;
        }
    }

    public void Drop() {
        StartCoroutine("DelayedDrop");
    }

    private IEnumerator DelayedDrop() {
        bool hasDropped = false;
        while (!hasDropped) {
            yield return new WaitForSeconds(2.0f);
            if (contains != null && contains.transform != null) {
                contains.transform.position = transform.position;
            }
            hasDropped = true;
        }
        Destroy(root.gameObject, 4.5f);
    }
}

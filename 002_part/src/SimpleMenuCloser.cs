using UnityEngine;

//attached to anything that should shut down and destroy itself when closed
public class SimpleMenuCloser : MonoBehaviour {
	
    public void OnGUIButtonClicked(GUIButton b) {
       	if(b.name == "btn_close"){
			// Only "btn_close" destroys the whole object.
			Destroy(gameObject);	
		}
    }
}

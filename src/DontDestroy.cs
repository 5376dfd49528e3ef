using UnityEngine;

public class DontDestroy : MonoBehaviour {
    
    // Use this for initialization
    private void Awake() {
        // Keeps this whole GameObject, children included, alive across scene loads.
        DontDestroyOnLoad(gameObject);
    }
	
}

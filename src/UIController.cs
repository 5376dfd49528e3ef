/*
 * On Start, scales this object uniformly by GLOBAL.UI_SCALE_FACTOR. It also sets each UI camera's
 * orthographic size to GLOBAL.FIXED_ORTHO_SIZE, skipping cameras with no cached Camera.
 */
using UnityEngine;

public class UIController : MonoBehaviour {

    virtual public void Awake()
    {

    }

    virtual public void Start() {
        float scaleFactor = GLOBAL.UI_SCALE_FACTOR;
        transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);

        foreach (UICamera camera in UICamera.allUICameras)
        {
            if (camera.cachedCamera)
                camera.cachedCamera.orthographicSize = GLOBAL.FIXED_ORTHO_SIZE;
        }
    }
}

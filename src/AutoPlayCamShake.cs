/*
 * Plays every CameraShakeFx on this object when it is enabled and again at Start, so the shakes
 * run without being triggered.
 */
using UnityEngine;

public class AutoPlayCamShake : MonoBehaviour
{
	void OnEnable()
    {
        CameraShakeFx[] shakes = gameObject.GetComponents<CameraShakeFx>();
        foreach (CameraShakeFx shake in shakes)
            shake.Play();
	}

    void Start ()
    {
        CameraShakeFx[] shakes = gameObject.GetComponents<CameraShakeFx>();
        foreach (CameraShakeFx shake in shakes)
			shake.Play();
    }

}
// End of AutoPlayCamShake.cs

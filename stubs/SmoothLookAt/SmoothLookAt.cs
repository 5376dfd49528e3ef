// Stand-in for the Unity Standard Assets camera script SmoothLookAt (global namespace).
using UnityEngine;

public class SmoothLookAt : MonoBehaviour
{
    public Transform target;
    public float damping = 6.0f;
    public bool smooth = true;

    private void LateUpdate()
    {
        if (target == null)
        {
            return;
        }

        if (smooth)
        {
            Quaternion rotation = Quaternion.LookRotation(target.position - transform.position);
            transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * damping);
        }
        else
        {
            transform.LookAt(target);
        }
    }
}

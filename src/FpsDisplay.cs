/*
 * Holds only a text color, white by default, that can be set in the Inspector.
 */
using UnityEngine;

public class FpsDisplay : MonoBehaviour
{
    public Color textColor = Color.white;
}

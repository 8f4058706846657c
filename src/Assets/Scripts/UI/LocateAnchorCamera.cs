/*
 * On Awake, points this object's tk2dCameraAnchor at Camera.main, or logs a warning when no anchor
 * component is attached.
 */
using UnityEngine;

public class LocateAnchorCamera : MonoBehaviour
{
    private void Awake()
    {
        tk2dCameraAnchor anchor = GetComponent<tk2dCameraAnchor>();
        if (anchor != null)
        {
            anchor.AnchorCamera = Camera.main;
        }
        else
        {
            Debug.LogWarning("No Camera Anchor found in " + name);
        }
    }
}

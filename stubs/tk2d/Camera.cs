// Stand-in for 2D Toolkit (tk2d) cameras: tk2dCamera's extents, the UI camera's raycast mask and camera anchors; they keep their values and move nothing.
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class tk2dCamera : MonoBehaviour
{
    public int nativeResolutionWidth = 720;
    public int nativeResolutionHeight = 1280;

    // In world units, one a pixel, centred on the camera; the screen is taken to be the native resolution.
    public Rect NativeScreenExtents { get { return new Rect(-nativeResolutionWidth * 0.5f, -nativeResolutionHeight * 0.5f, nativeResolutionWidth, nativeResolutionHeight); } }
    public Rect ScreenExtents { get { return NativeScreenExtents; } }
}

[RequireComponent(typeof(Camera))]
public class tk2dUICamera : MonoBehaviour
{
    [SerializeField] LayerMask m_raycastLayerMask = -1;
    public void AssignRaycastLayerMask(LayerMask mask) { m_raycastLayerMask = mask; }
}

public class tk2dCameraAnchor : MonoBehaviour
{
    public Camera AnchorCamera { get; set; }
}

namespace tk2dRuntime.TileMap
{
    // Tile map building; the game imports the namespace and uses none of it.
    public static class BuilderUtil { }
}

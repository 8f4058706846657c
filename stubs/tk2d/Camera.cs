// Stand-in for 2D Toolkit (tk2d) cameras: tk2dCamera's extents, the UI camera's raycast mask and camera anchors; they keep their values and move nothing.
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class tk2dCamera : MonoBehaviour
{
    public int nativeResolutionWidth = 720;
    public int nativeResolutionHeight = 1280;

    // In world units, one a pixel, centred on the camera: the native resolution's area and the screen's.
    public Rect NativeScreenExtents { get { return Centred(nativeResolutionWidth, nativeResolutionHeight); } }
    public Rect ScreenExtents { get { return Centred(Screen.width, Screen.height); } }
    static Rect Centred(float w, float h) { return new Rect(-w * 0.5f, -h * 0.5f, w, h); }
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

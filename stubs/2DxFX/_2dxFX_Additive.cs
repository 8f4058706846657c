// Stand-in for 2DxFX's additive sprite effect (_2dxFX_Additive): keeps its alpha; nothing is drawn.
using UnityEngine;

public class _2dxFX_Additive : MonoBehaviour
{
    public float _Alpha = 1f;
}

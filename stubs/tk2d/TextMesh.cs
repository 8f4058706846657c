// Stand-in for 2D Toolkit (tk2d) tk2dTextMesh: holds its text, color and scale; the Player's `screen` command prints `text`.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class tk2dTextMesh : MonoBehaviour
{
    [SerializeField] string m_text = "";
    [SerializeField] Color m_color = Color.white;
    [SerializeField] Vector3 m_scale = Vector3.one;
    [SerializeField] int m_maxChars = 16;

    public string text { get { return m_text; } set { m_text = value ?? ""; } }
    public Color color { get { return m_color; } set { m_color = value; } }
    public Vector3 scale { get { return m_scale; } set { m_scale = value; } }
    // The mesh has room for this many characters; the text beyond them is not drawn.
    public int maxChars { get { return m_maxChars; } set { m_maxChars = value; } }
    public void Commit() { }

    Renderer Renderer { get { return GetComponent<Renderer>(); } }
    public string SortingLayerName { get { return Renderer.sortingLayerName; } set { Renderer.sortingLayerName = value; } }
}

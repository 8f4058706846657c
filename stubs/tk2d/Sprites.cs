// Stand-in for 2D Toolkit (tk2d) sprites: tk2dBaseSprite and its kinds, sprite collections and definitions. They keep their sprite, color and scale and draw nothing.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteDefinition
{
    public string name;
}

// A collection holds the sprites that were set from it: with no atlas here, a name joins the collection the first time it is set from it.
// Sprite ids are shared by all collections, so that an id read from one sprite sets the same sprite on another whatever their collections.
public class tk2dSpriteCollectionData : MonoBehaviour
{
    static readonly List<tk2dSpriteDefinition> s_definitions = new List<tk2dSpriteDefinition>();
    readonly List<int> m_ids = new List<int>();

    public int GetSpriteIdByName(string name, int defaultValue)
    {
        int id = s_definitions.FindIndex(d => d.name == name);
        return m_ids.Contains(id) ? id : defaultValue;
    }

    internal void Hold(int id) { if (!m_ids.Contains(id)) m_ids.Add(id); }

    internal static int Id(string name)
    {
        int id = s_definitions.FindIndex(d => d.name == name);
        if (id != -1) return id;
        s_definitions.Add(new tk2dSpriteDefinition { name = name });
        return s_definitions.Count - 1;
    }

    internal static tk2dSpriteDefinition Definition(int id) { return id >= 0 && id < s_definitions.Count ? s_definitions[id] : null; }
}

[RequireComponent(typeof(MeshRenderer))]
public class tk2dBaseSprite : MonoBehaviour
{
    public enum Anchor { LowerLeft, LowerCenter, LowerRight, MiddleLeft, MiddleCenter, MiddleRight, UpperLeft, UpperCenter, UpperRight }

    [SerializeField] tk2dSpriteCollectionData m_collection;
    [SerializeField] int m_spriteId = -1;
    [SerializeField] Color m_color = Color.white;
    [SerializeField] Vector3 m_scale = Vector3.one;

    public tk2dSpriteCollectionData Collection { get { return m_collection; } set { m_collection = value; } }
    // A sprite that no scene gave a sprite shows one named after its object until one is set.
    public int spriteId
    {
        get { if (m_spriteId < 0) SetSprite(gameObject.name); return m_spriteId; }
        set { SetSprite(value); }
    }
    public tk2dSpriteDefinition CurrentSprite { get { return tk2dSpriteCollectionData.Definition(spriteId); } }

    public bool SetSprite(string spriteName) { SetSprite(tk2dSpriteCollectionData.Id(spriteName)); return true; }
    public void SetSprite(int newSpriteId)
    {
        if (tk2dSpriteCollectionData.Definition(newSpriteId) == null) { Debug.LogError("SetSprite - Sprite not found in collection: " + newSpriteId); return; }
        m_spriteId = newSpriteId;
        if (m_collection != null) m_collection.Hold(newSpriteId);
    }
    public bool SetSprite(tk2dSpriteCollectionData newCollection, string spriteName) { m_collection = newCollection; return SetSprite(spriteName); }
    public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId) { m_collection = newCollection; SetSprite(newSpriteId); }

    public Color color { get { return m_color; } set { m_color = value; } }
    public Vector3 scale { get { return m_scale; } set { m_scale = value; } }
    public bool FlipX { get { return m_scale.x < 0; } set { if (value != FlipX) m_scale.x = -m_scale.x; } }
    public bool FlipY { get { return m_scale.y < 0; } set { if (value != FlipY) m_scale.y = -m_scale.y; } }

    Renderer Renderer { get { return GetComponent<Renderer>(); } }
    public int SortingOrder { get { return Renderer.sortingOrder; } set { Renderer.sortingOrder = value; } }
    public string SortingLayerName { get { return Renderer.sortingLayerName; } set { Renderer.sortingLayerName = value; } }

    // The size in pixels, one pixel a world unit; a plain sprite has no atlas here to give it one.
    protected virtual Vector2 Size { get { return Vector2.zero; } }
    public Bounds GetBounds()
    {
        Vector2 s = Size;
        return new Bounds(Vector3.zero, new Vector3(Mathf.Abs(s.x * m_scale.x), Mathf.Abs(s.y * m_scale.y), 0f));
    }
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSlicedSprite : tk2dBaseSprite
{
    [SerializeField] Vector2 m_dimensions = new Vector2(50f, 50f);
    public Vector2 dimensions { get { return m_dimensions; } set { m_dimensions = value; } }
    protected override Vector2 Size { get { return m_dimensions; } }
}

public class tk2dTiledSprite : tk2dBaseSprite
{
    [SerializeField] Vector2 m_dimensions = new Vector2(50f, 50f);
    public Vector2 dimensions { get { return m_dimensions; } set { m_dimensions = value; } }
    protected override Vector2 Size { get { return m_dimensions; } }
}

// Shows the part of its sprite inside ClipRect, given in fractions of the sprite (0..1).
public class tk2dClippedSprite : tk2dBaseSprite
{
    [SerializeField] Rect m_clipRect = new Rect(0f, 0f, 1f, 1f);
    public Rect ClipRect { get { return m_clipRect; } set { m_clipRect = value; } }
}

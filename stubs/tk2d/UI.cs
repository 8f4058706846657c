// Stand-in for 2D Toolkit (tk2d) UI: items (touch events, SimulateClick), text input, toggle buttons and groups, scrollable areas, masks and the UI manager.
using System;
using UnityEngine;

public class tk2dUIManager : MonoBehaviour
{
    static tk2dUIManager s_instance;
    bool m_inputEnabled = true;

    // The scene's manager, or a new one when the scene has none.
    public static tk2dUIManager Instance
    {
        get
        {
            if (s_instance == null) s_instance = FindObjectOfType<tk2dUIManager>();
            if (s_instance == null) s_instance = new GameObject("tk2dUIManager").AddComponent<tk2dUIManager>();
            return s_instance;
        }
    }

    // While false, no touch reaches a UI item.
    public bool InputEnabled { get { return m_inputEnabled; } set { m_inputEnabled = value; } }

    internal static bool AcceptsInput { get { tk2dUIManager m = s_instance != null ? s_instance : FindObjectOfType<tk2dUIManager>(); return m == null || m.InputEnabled; } }
}

public class tk2dUIItem : MonoBehaviour
{
    public event Action OnDown, OnUp, OnClick, OnRelease;
    public event Action<tk2dUIItem> OnDownUIItem, OnUpUIItem, OnClickUIItem, OnReleaseUIItem;

    // The scene may name a method to call on each of sendMessageTarget's components, with this item, for each event.
    public GameObject sendMessageTarget;
    public string SendMessageOnDownMethodName = "";
    public string SendMessageOnUpMethodName = "";
    public string SendMessageOnClickMethodName = "";
    public string SendMessageOnReleaseMethodName = "";

    // A touch that goes down on the item and up on it: down, up, click, release. False when the item can't be touched:
    // inactive or disabled, UI input off, or its colliders all disabled (an item with none is taken as scene-wired).
    public bool SimulateClick()
    {
        if (!isActiveAndEnabled || !tk2dUIManager.AcceptsInput) return false;
        Collider2D[] c2 = GetComponents<Collider2D>();
        Collider[] c3 = GetComponents<Collider>();
        if (c2.Length + c3.Length > 0 && !Array.Exists(c2, c => c.enabled) && !Array.Exists(c3, c => c.enabled)) return false;
        Fire(OnDown, OnDownUIItem, SendMessageOnDownMethodName);
        Fire(OnUp, OnUpUIItem, SendMessageOnUpMethodName);
        Fire(OnClick, OnClickUIItem, SendMessageOnClickMethodName);
        Fire(OnRelease, OnReleaseUIItem, SendMessageOnReleaseMethodName);
        return true;
    }

    void Fire(Action e, Action<tk2dUIItem> eItem, string method)
    {
        if (e != null) e();
        if (eItem != null) eItem(this);
        if (sendMessageTarget != null && !string.IsNullOrEmpty(method))
            sendMessageTarget.SendMessage(method, this, SendMessageOptions.RequireReceiver);
    }
}

public class tk2dUITextInput : MonoBehaviour
{
    string m_text = "";
    tk2dTextMesh m_inputLabel;

    public string emptyDisplayText = "";

    // No on-screen keyboard here: text comes in whole through Text.
    public bool IsFocus { get { return false; } }

    // Shows the text, or emptyDisplayText while there is none.
    public tk2dTextMesh inputLabel
    {
        get
        {
            if (m_inputLabel == null)
            {
                GameObject go = new GameObject("inputLabel");
                go.transform.SetParent(transform, false);
                m_inputLabel = go.AddComponent<tk2dTextMesh>();
                RefreshDisplayText();
            }
            return m_inputLabel;
        }
    }

    public string Text
    {
        get { return m_text; }
        set { m_text = value ?? ""; RefreshDisplayText(); }
    }

    public void RefreshDisplayText()
    {
        if (m_inputLabel != null) m_inputLabel.text = m_text.Length > 0 ? m_text : emptyDisplayText;
    }
}

public class tk2dUIBaseItemControl : MonoBehaviour
{
    tk2dUIItem m_uiItem;

    // The item on the control's object, whose clicks drive it.
    public tk2dUIItem uiItem { get { if (m_uiItem == null) m_uiItem = GetComponent<tk2dUIItem>(); return m_uiItem; } set { m_uiItem = value; } }
}

public class tk2dUIToggleButton : tk2dUIBaseItemControl
{
    bool m_isOn;
    internal tk2dUIToggleButtonGroup m_group;

    public event Action<tk2dUIToggleButton> OnToggle;

    public bool IsOn
    {
        get { return m_isOn; }
        set
        {
            if (m_isOn == value) return;
            m_isOn = value;
            if (OnToggle != null) OnToggle(this);
            if (m_isOn && m_group != null) m_group.Select(this);
        }
    }

    void OnEnable() { if (uiItem != null) uiItem.OnClick += Clicked; }
    void OnDisable() { if (uiItem != null) uiItem.OnClick -= Clicked; }

    // A button in a group is turned off only by another one of its group being turned on.
    void Clicked() { if (m_group == null || !m_isOn) IsOn = !m_isOn; }
}

public class tk2dUIToggleButtonGroup : MonoBehaviour
{
    tk2dUIToggleButton[] m_buttons = new tk2dUIToggleButton[0];
    int m_selectedIndex;

    public event Action<tk2dUIToggleButtonGroup> OnChange;

    // The scene may name a method to call on each of sendMessageTarget's components, with this group, when the selection changes.
    public GameObject sendMessageTarget;
    public string SendMessageOnChangeMethodName = "";

    public tk2dUIToggleButton[] ToggleBtns { get { return m_buttons; } }

    public void AddNewToggleButtons(tk2dUIToggleButton[] buttons)
    {
        foreach (tk2dUIToggleButton b in m_buttons) if (b != null) b.m_group = null;
        m_buttons = buttons ?? new tk2dUIToggleButton[0];
        foreach (tk2dUIToggleButton b in m_buttons) if (b != null) b.m_group = this;
        ShowSelected();
    }

    public int SelectedIndex
    {
        get { return m_selectedIndex; }
        set
        {
            if (m_selectedIndex == value) return;
            m_selectedIndex = value;
            ShowSelected();
            if (OnChange != null) OnChange(this);
            if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnChangeMethodName))
                sendMessageTarget.SendMessage(SendMessageOnChangeMethodName, this, SendMessageOptions.RequireReceiver);
        }
    }

    public tk2dUIToggleButton SelectedToggleButton
    {
        get { return m_selectedIndex >= 0 && m_selectedIndex < m_buttons.Length ? m_buttons[m_selectedIndex] : null; }
    }

    internal void Select(tk2dUIToggleButton b) { int i = Array.IndexOf(m_buttons, b); if (i >= 0) SelectedIndex = i; }

    void ShowSelected()
    {
        for (int i = 0; i < m_buttons.Length; i++)
            if (m_buttons[i] != null) m_buttons[i].IsOn = i == m_selectedIndex;
    }
}

// Scrolls its content container over the visible area: Value 0 shows the start of the content, 1 its end.
public class tk2dUIScrollableArea : MonoBehaviour
{
    public enum Axes { XAxis, YAxis }

    public Axes scrollAxes = Axes.YAxis;
    [SerializeField] float m_contentLength = 1f;
    [SerializeField] float m_visibleAreaLength = 1f;
    float m_value;
    GameObject m_content;

    public event Action<tk2dUIScrollableArea> OnScroll;

    public GameObject contentContainer
    {
        get
        {
            if (m_content == null) m_content = new GameObject("contentContainer", gameObject);
            return m_content;
        }
    }

    public float ContentLength { get { return m_contentLength; } set { m_contentLength = value; Value = m_value; } }
    public float VisibleAreaLength { get { return m_visibleAreaLength; } set { m_visibleAreaLength = value; Value = m_value; } }

    public float Value
    {
        get { return m_value; }
        set
        {
            float v = m_contentLength > m_visibleAreaLength ? Mathf.Clamp01(value) : 0f;
            float offset = v * Mathf.Max(0f, m_contentLength - m_visibleAreaLength);
            Transform c = contentContainer.transform;
            Vector3 p = c.localPosition;
            if (scrollAxes == Axes.YAxis) p.y = offset; else p.x = -offset;
            c.localPosition = p;
            if (v == m_value) return;
            m_value = v;
            if (OnScroll != null) OnScroll(this);
        }
    }

    // The extent of the active content along the axis, from the container's origin, in the container's units.
    public float MeasureContentLength()
    {
        Transform c = contentContainer.transform;
        float min = 0f, max = 0f;
        foreach (tk2dBaseSprite s in c.GetComponentsInChildren<tk2dBaseSprite>())
        {
            Bounds b = s.GetBounds();
            Vector3 p = c.InverseTransformPoint(s.transform.position);
            float at = scrollAxes == Axes.YAxis ? p.y : p.x, half = scrollAxes == Axes.YAxis ? b.extents.y : b.extents.x;
            min = Mathf.Min(min, at - half);
            max = Mathf.Max(max, at + half);
        }
        foreach (tk2dTextMesh t in c.GetComponentsInChildren<tk2dTextMesh>())
        {
            Vector3 p = c.InverseTransformPoint(t.transform.position);
            float at = scrollAxes == Axes.YAxis ? p.y : p.x;
            min = Mathf.Min(min, at);
            max = Mathf.Max(max, at);
        }
        return max - min;
    }
}

// Hides what lies behind its rectangle; here it keeps its size and draws nothing.
public class tk2dUIMask : MonoBehaviour
{
    public Vector2 size = new Vector2(1f, 1f);
    public void Build() { }
}

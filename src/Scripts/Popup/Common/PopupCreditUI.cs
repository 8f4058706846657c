/*
 * Builds a scrolling credits list once, on the first show. It stacks title, name and footer labels
 * downward from y = 0 using the inspector offsets, places the logo below them and sizes the scroll
 * area to fit. m_nameList is read in parallel with m_titleList, so entry i holds the names under
 * title i.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupCreditUI : PopupUIBase
{
    public GameObject m_labelPrefab;
    public tk2dUIScrollableArea m_scrollArea;
    public Transform m_labelRoot;
    public tk2dBaseSprite m_teldafenLogo;

    [HideInInspector]
    public List<string> m_titleList = null;
    [HideInInspector]
    public List<ListWrapper> m_nameList = null;
    [HideInInspector]
    public List<string> m_footerList = null;

    public Color m_titleColor = Color.cyan;
    public Color m_nameColor = Color.white;
    public float m_titleOffsetY = -40.0f;
    public float m_nameOffsetY = -30.0f;
    public float m_lastNameOffsetY = -10.0f;

    public float m_footerLabelScale = 0.3f;
    public float m_footerOffsetY = -30.0f;

    private bool m_initialized = false;

    protected override void Awake()
    {
        base.Awake();
    }

    public override void PopupAboutToShow()
    {
        base.PopupAboutToShow();

        // The labels are built only once per instance. Later shows only reset the scroll to the
        // top.
        if(!m_initialized)
        {
            GenerateCredits();
            m_initialized = true;
        }

        m_scrollArea.Value = 0.0f;
    }

    private void GenerateCredits()
    {
        // GetComponentsInChildren includes the root itself, hence the check. DestroyImmediate
        // removes old labels before new ones are made.
        Transform[] children = m_labelRoot.GetComponentsInChildren<Transform>();
        foreach(Transform child in children)
        {
            if(child != m_labelRoot)
                GameObject.DestroyImmediate(child.gameObject);
        }

        // A running Y cursor that only decreases. With the default offsets, a title at 0 followed
        // by two names puts the names at -30 and -60 and the next title at -100.
        float lastPosY = 0.0f;

        // title and name labels
        for(int i = 0; i < m_titleList.Count; ++i)
        {
            tk2dTextMesh mesh = InstantiateLabel(Language.Get(m_titleList[i], "Credits"), lastPosY);
            mesh.color = m_titleColor;

            lastPosY += m_nameOffsetY;

            // name labels
            for(int j = 0; j < m_nameList[i].List.Count; ++j)
            {
                tk2dTextMesh nameMesh = InstantiateLabel(m_nameList[i].List[j], lastPosY);
                nameMesh.color = m_nameColor;

                // No step follows the last name, so the gap before the next title is exactly
                // m_titleOffsetY.
                if(j < m_nameList[i].List.Count - 1)
                    lastPosY += m_nameOffsetY;
            }

            if(i != m_titleList.Count - 1) 
                lastPosY += m_titleOffsetY;
        }
        lastPosY += m_lastNameOffsetY;

        // footer labels
        if(m_footerList != null)
        {
            for(int f = 0; f < m_footerList.Count; ++f)
            {
                InstantiateLabel(Language.Get(m_footerList[f], "Credits"), lastPosY, m_footerLabelScale);
                lastPosY += m_footerOffsetY;
            }
        }

        // teldafen logo
        Vector3 pos = m_teldafenLogo.transform.localPosition;
        // The logo sits 115 units below the cursor's final position.
        pos.y = lastPosY - 115.0f;
        m_teldafenLogo.transform.localPosition = pos;

        // Measured after all labels and the logo are placed, so the scroll range covers all of
        // them.
        m_scrollArea.ContentLength = m_scrollArea.MeasureContentLength();
    }

    private tk2dTextMesh InstantiateLabel(string title, float posY, float scale = -1.0f)
    {
        GameObject obj = Instantiate(m_labelPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        obj.transform.parent = m_labelRoot;


        tk2dTextMesh mesh = obj.GetComponent<tk2dTextMesh>();
        // maxChars is sized to the string so no text is cut off. The -1 scale value means the
        // prefab's own scale is kept.
        mesh.maxChars = title.Length;
        mesh.text = title;
        mesh.Commit();
        if(scale != -1.0f)
            mesh.scale = new Vector3(scale, scale, scale);

        Vector3 pos = Vector3.zero;
        pos.y = posY;
        obj.transform.localPosition = pos;

        return mesh;
    }
}

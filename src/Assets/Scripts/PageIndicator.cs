/*
 * Row of page dots: SetMaxPage lays them out and SetPage colours them, each index having its own
 * selected and deselected colour.
 */
using UnityEngine;

public class PageIndicator : MonoBehaviour
{
    private const float X_GAP = 50;
    public tk2dBaseSprite[] m_pageIndicators;
    public Color[] m_selectedColors;
    public Color[] m_deselectedColors;
    
    private int m_page;
    private int m_maxPage;
    
    public int MaxPage
    {
        get
        {
            return m_maxPage;
        }
    }

    public int CurrentPage
    {
        get
        {
            return m_page;
        }
    }

    public void SetMaxPage(int maxPage)
    {
        m_maxPage = maxPage;
        // Places the first maxPage sprites in a row 50 units apart.
        m_pageIndicators.AlignSpritesHorizontally(maxPage, X_GAP);
    }

    public void SetPage(int page)
    {
        m_page = page;
        // Loops to m_maxPage, so SetMaxPage must run first and both colour arrays need at least
        // that many entries; a page outside 0 to max - 1 leaves every dot deselected.
        for (int i = 0; i < m_maxPage; ++i)
        {
            Color c = Color.black;
            if (i != page)
            {
                c = m_deselectedColors[i];
            }
            else
            {
                c = m_selectedColors[i];
            }
            m_pageIndicators[i].color = c;
        }
    }
}

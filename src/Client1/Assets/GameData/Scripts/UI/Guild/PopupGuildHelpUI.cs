using UnityEngine;

public class PopupGuildHelpUI : PopupUIBase
{
    // derived classes need to fill out variables in inspector via prefab.

    public tk2dUIScrollableArea m_scrollArea;

    protected override void Awake()
    {
        base.Awake();
    }

    public override void PopupAboutToShow()
    {
        base.PopupAboutToShow();
        m_scrollArea.Value = 0.0f;
    }

    /// <summary>
    /// Abs keeps the length positive whatever the sign of the row offset.
    /// </summary>
    private float CalculateScrollerContentLength(int count)
    {
        return Mathf.Abs(count * PopupGuildUI.m_scrollContentOffsetY);
    }
}

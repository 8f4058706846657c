/*
 * Shows a hint icon and its localized text, where index i selects list entry i and text key
 * "hint_" + (i + 1).
 */
using System.Collections.Generic;
using UnityEngine;

public class HintUI : MonoBehaviour
{
    public List<string> m_hintIconList;

    public int m_loseHintIndex;

    public tk2dSprite m_hintIcon;
    public tk2dTextMesh m_hintLabel;

    public void SetRandomHint()
    {
        // The int overload of Random.Range excludes the upper bound, giving 0 to Count - 1.
        SetHint(Random.Range(0, m_hintIconList.Count));
    }

    public void SetLoseHint()
    {
        SetHint(m_loseHintIndex);
    }

    void SetHint(int index)
    {
        // A localized sprite is tried first; the plain sprite name is the fallback.
        if (!m_hintIcon.TryGetLocalizedAsset(m_hintIconList[index], "LocalizedImage"))
        {
            m_hintIcon.SetSprite(m_hintIconList[index]);
        }
        // Index 0 reads key "hint_1".
        m_hintLabel.text = Language.Get(string.Concat("hint_", index+1), "Hint");
    }
}

/*
 * On Awake, sets the placeholder text of the required tk2dUITextInput to Language.Get for m_ID in
 * sheet m_SheetName, then refreshes it so the new text shows.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dUITextInput))]
public class tk2dLocalizedInputEmptyText : MonoBehaviour {

    public string m_ID;
    public string m_SheetName;

    private tk2dUITextInput _textInputComp = null;
    public tk2dUITextInput textInputComp
    {
        get
        {
            if (_textInputComp == null)
            {
                _textInputComp = GetComponent<tk2dUITextInput>();
            }
            return _textInputComp;
        }
    }

    void Awake()
    {
        textInputComp.emptyDisplayText = Language.Get(m_ID, m_SheetName);
        textInputComp.RefreshDisplayText();
    }

}

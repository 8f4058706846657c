/*
 * Copies a tk2dUITextInput's text into a Unity UI Text on any frame where it changed. Unless
 * m_allowMultipleSpaces is set, the input is first passed through FileUtils.TrimMultipleSpaces.
 */
using UnityEngine;

public class tkTextToUIText : MonoBehaviour {

	public UnityEngine.UI.Text				m_uiText;

	private tk2dUITextInput					m_input;

	private string							m_lastText;

	public bool								m_allowMultipleSpaces;

	// Use this for initialization
	void Awake ()
	{
		m_input = GetComponent<tk2dUITextInput>();
	}

	void Update()
	{
		if (m_lastText != m_input.Text)
		{
			if (!m_allowMultipleSpaces)
				m_input.Text		=	FileUtils.TrimMultipleSpaces(m_input.Text);

			m_uiText.text = m_input.Text;

			m_lastText = m_input.Text;
		}
	}
}

/*
 * Persistent singleton that turns an Escape key press, which Unity reports for the Android back
 * button, into the AndroidBackButtonClicked event. Awake keeps the first instance alive across
 * scene loads and destroys any later duplicate, and Instance falls back to searching the scene
 * when Awake has not run yet.
 */
using UnityEngine;

public class AndroidInputHandler : MonoBehaviour
{
    public delegate bool AndroidInputHandlerDelegate();

    private static AndroidInputHandler m_instance;

    public static AndroidInputHandler Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = FindObjectOfType<AndroidInputHandler>();
                if (m_instance != null)
                {
                    DontDestroyOnLoad(m_instance.gameObject);
                }
            }
            return m_instance;
        }
    }

    public event AndroidInputHandlerDelegate AndroidBackButtonClicked;

    private void Awake()
    {
        if (m_instance == null)
        {
            m_instance = this;
            DontDestroyOnLoad(this);
        }
        else if (this != m_instance)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Drops every subscriber at once, so handlers registered by earlier screens stop receiving
    /// back presses.
    /// </summary>
    public void ClearAllListeners()
    {
        AndroidBackButtonClicked = null;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (AndroidBackButtonClicked != null)
            {
                // Every subscribed handler runs, and the bool results they return are discarded
                // here.
                AndroidBackButtonClicked();
            }
        }
    }
}

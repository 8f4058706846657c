/*
 * Base for UI screens that hooks each instance to the Android back-button event between Awake and
 * OnDestroy, and consumes the press while progress UI runs or back is globally disabled.
 */
using System.Collections;
using UnityEngine;

public abstract class UIBaseController : UIBase
{
    [SerializeField]
    public PopupManager m_popupManager;

    private bool m_toastShown = false;
	
	protected UIBaseController(){}
    protected virtual void Awake()
    {
        AndroidInputHandler.Instance.AndroidBackButtonClicked += AndroidBackButtonClicked;
    }

    protected virtual void OnDestroy()
    {
        if (AndroidInputHandler.Instance != null)
        {
            AndroidInputHandler.Instance.AndroidBackButtonClicked -= AndroidBackButtonClicked;
        }
    }

    public void ShowProgressUI()
    {
        LoadingManager.Instance.ShowProgressUI();      
    }

    public void HideProgressUI()
    {
        LoadingManager.Instance.HideProgressUI();
    }

    /// <summary>
    /// Returns true when the press is consumed here, false when it is not.
    /// </summary>
    protected virtual bool AndroidBackButtonClicked()
    {
        if(LoadingManager.Instance.IsProgressing)
            return true;
        
        if (Global.IsBackButtonDisabled)
        {
            if (m_toastShown == false)
            {
                // Setting the flag before the coroutine starts means repeated presses within two
                // seconds show no further toast until ResetToastShown clears it.
                m_toastShown = true;
                PluginAgent.Instance.callToast("Back button is temporary disabled");
                StartCoroutine(ResetToastShown(2f));
                Debug.LogWarning("Back button is temporary disabled");
            }
            return true;
        }

        Debug.Log("Back button pressed");
        return false;
    }

    IEnumerator ResetToastShown(float sec)
    {
        yield return new WaitForSeconds(sec);
        m_toastShown = false;
    }
}

/*
 * Persistent scene loader that stays alive across scene changes. It takes a full scene switch
 * through a fade overlay, an intermediate loading scene, asset and memory cleanup, then the target
 * scene and a music change. LoadScene is the entry point, and LoadSceneCoroutine runs those steps
 * in order, using m_isLoading to drop overlapping requests. The card menu is instead loaded
 * additively on top of the current scene, with its UI camera disabled until UnloadCardMenuScene
 * restores it. It also owns a progress spinner, a lazily created story controller and a quit
 * confirmation dialog.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using DG.Tweening;

public class LoadingManager : MonoBehaviour
{
	public delegate void LoadingManagerDelegate(SCENE_TYPE scene);
	/// <summary>
	/// OnSceneLoadedCallback is raised only after a load through the overlay path, and
	/// OnCardSceneUnloadedCallback after the card menu scene unloads.
	/// </summary>
	public event LoadingManagerDelegate OnSceneLoadedCallback;
	public event LoadingManagerDelegate OnCardSceneUnloadedCallback;

    /// <summary>
    /// Set by Awake or by the first Instance lookup; a second LoadingManager that wakes later
    /// destroys its own object.
    /// </summary>
    private static LoadingManager m_instance;
    private const float AUDIO_FADE_DURATION = 0.6f;

    public GameObject m_progressUIPrefab;
    public GameObject m_storyPrefab;
    /// <summary>
    /// Seconds for each overlay fade, and the minimum time spent in the loading scene.
    /// </summary>
    public float m_overlayDuration = 0.5f;
    public float m_minLoadDuration = 0.5f;

    private ProgressUI m_progressUI;
    private bool m_isProgressing;
    private bool m_isLoading;
    private SCENE_TYPE m_currentScene;
    private tk2dUICamera m_lastUICamera;

    private StoryController m_storyController;

    /// <summary>
    /// When accessed before Awake has run, this searches the scene for an existing manager and
    /// marks the one it finds as persistent.
    /// </summary>
    public static LoadingManager Instance 
	{
		get 
		{
			if (m_instance == null)
			{
				m_instance = FindObjectOfType<LoadingManager>();

				if (m_instance != null)
				{
					DontDestroyOnLoad (m_instance.gameObject);
				}
			}
			return m_instance;
		}
	}
	
    void Awake()
    {
        if (m_instance == null || m_instance == this)
        {
            m_instance = this;
            m_isProgressing = false;
            // The progress UI is parented to this object so it persists with it across loads.
            GameObject obj = (GameObject)Instantiate(m_progressUIPrefab, m_progressUIPrefab.transform.position, Quaternion.identity);
            obj.transform.parent = transform;
            m_progressUI = obj.GetComponent<ProgressUI>();
            m_progressUI.gameObject.SetActive(false);
            m_currentScene = SCENE_TYPE.LOGIN_MENU_SCENE;

            DontDestroyOnLoad(this);
            Debug.Log("LoadingManager initialized");
        }
        else if (this != m_instance)
        {
            Destroy(gameObject);
        }
    }

    public void QuitGame()
    {
        // The prompt text is picked per language here, while the button labels come from
        // Language.Get.
        LanguageCode code = Language.CurrentLanguage();
        string message = string.Empty;
        switch (code)
        {
            case LanguageCode.KO: message = "정말로 나가시겠습니까?"; break;
            case LanguageCode.JA: message = "本当にやめますか？"; break;
            case LanguageCode.ZH_CN: message = "你确定想要退出吗？"; break;
            case LanguageCode.ZH_TW: message = "你確定想要退出嗎?"; break;
            default: message = "Are you sure you want to quit?"; break;
        }
        PluginAgent.Instance.callDialogBox(string.Empty, message, Language.Get("ui_yes", "Common"), Language.Get("ui_no", "Common"), OnDialogBoxResult, true);
    }

    /// <summary>
    /// This assumes SCENE_TYPE values equal build indices, the same mapping the load calls rely on.
    /// </summary>
    public SCENE_TYPE LoadedScene { get { return (SCENE_TYPE)SceneManager.GetActiveScene().buildIndex; } }

    /// <summary>
    /// Creates the story object once and reuses it until OnNewSceneLoaded drops the reference.
    /// </summary>
    public StoryController InitStoryController()
    {
        if (m_storyController == null)
        {
            GameObject storyObj = Instantiate(m_storyPrefab, m_storyPrefab.transform.position, Quaternion.identity) as GameObject;
            m_storyController = storyObj.GetComponent<StoryController>(); 
        }

        return m_storyController;
    }

    /// <summary>
    /// Every load first clears the spinner, the back-button lock, the notification subscribers and
    /// the Android listeners tied to the old scene. With showLoading false the scene loads
    /// directly, with no overlay, cleanup, callback or music change, and m_currentScene is left as
    /// is.
    /// </summary>
    public void LoadScene(SCENE_TYPE scene, bool showLoading = true)
    {
        HideProgressUI();
        Global.IsBackButtonDisabled = false;
        Singleton<NotificationManager>.Instance.Reset();
        AndroidInputHandler.Instance.ClearAllListeners();

        if (showLoading)
        {
            StartCoroutine(LoadSceneCoroutine(scene));
        }
        else
        {
            SceneManager.LoadSceneAsync((int)scene);
        }
    }

    public void LoadCardMenuSceneAdditive()
    {
        // The main camera's tk2dUICamera is disabled while the card menu sits on top and
        // remembered so the unload can re-enable it.
        m_lastUICamera = Camera.main.GetComponent<tk2dUICamera>();

        if (m_lastUICamera != null)
        {
            m_lastUICamera.enabled = false;
            SceneManager.LoadSceneAsync((int)SCENE_TYPE.CARD_MENU_SCENE, LoadSceneMode.Additive);
        }
        else
        {
            Debug.LogWarning("No UI Camera found!");
        }
    }

    public void UnloadCardMenuScene()
    {
        // This only acts after a successful additive load, because that is the only place
        // m_lastUICamera is set.
        if (m_lastUICamera != null)
        {
            StartCoroutine(UnloadSceneCoroutine((int)SCENE_TYPE.CARD_MENU_SCENE));
        }
        else
        {
            Debug.Log("No previous scene found");
        }
    }

    IEnumerator ShowLoadingOverlay()
    {
        // Input stays off for the whole load and comes back in HideLoadingOverlay.
        tk2dUIManager.Instance.InputEnabled = false;

        Camera[] cams = Camera.allCameras;
        for (int i = 0; i < cams.Length; ++i)
        {
            // A camera without the effect gets one; an existing effect is re-enabled, since
            // HideLoadingOverlay disables it after each fade.
            LoadingImageEffect loadingEffect = cams[i].gameObject.GetComponent<LoadingImageEffect>();
            
            if (loadingEffect == null)
            {
                loadingEffect = cams[i].gameObject.AddComponent<LoadingImageEffect>();
            }
            else
            {
                loadingEffect.enabled = true;
            }

            loadingEffect.ShowLoadingEffectOn(m_overlayDuration);
        }

        // Waiting the fade duration lets a caller that yields on this coroutine resume only once
        // the screen is covered.
        yield return new WaitForSeconds(m_overlayDuration);
    }

    IEnumerator HideLoadingOverlay()
    {
        // This runs on the new scene's cameras, adding the effect where it is missing so a fresh
        // camera fades out too. Input returns at the start of the fade.
        tk2dUIManager.Instance.InputEnabled = true;

        Camera[] cams = Camera.allCameras;
        LoadingImageEffect[] loadingEfts = new LoadingImageEffect[cams.Length];
        for (int i = 0; i < cams.Length; ++i)
        {
            loadingEfts[i] = cams[i].gameObject.GetComponent<LoadingImageEffect>();

            if (loadingEfts[i] == null)
            {
                loadingEfts[i] = cams[i].gameObject.AddComponent<LoadingImageEffect>();
            }

            loadingEfts[i].HideLoadingEffect(m_overlayDuration);
        }


        yield return new WaitForSeconds(m_overlayDuration);

        // Disable all comps after effect is done
        for (int i = 0; i < loadingEfts.Length; ++i)
        {
            loadingEfts[i].enabled = false;
        }
    }

    IEnumerator LoadSceneCoroutine(SCENE_TYPE scene)
    {
        // A request made while another is in progress is dropped, not queued.
        if (m_isLoading)
        {
            yield break;
        }

        m_isLoading = true;
        m_currentScene = scene;
        // Tweens are killed here and again after the unload so none keeps running on objects from
        // the scene being left.
        DOTween.KillAll(false);

        yield return StartCoroutine(ShowLoadingOverlay());
        // The loading scene replaces the old one first, so the old scene's assets are no longer
        // referenced when UnloadUnusedAssets and the GC run.
        AsyncOperation loadingLoader = SceneManager.LoadSceneAsync((int)SCENE_TYPE.LOADING_SCENE);
        while (!loadingLoader.isDone)
        {
            yield return null;
        }

        Debug.Log("Loading scene " + scene);
        yield return new WaitForSeconds(m_minLoadDuration);
        Singleton<GameSpriteManager>.Instance.Reset();
        AsyncOperation unloader = Resources.UnloadUnusedAssets();

        while (!unloader.isDone)
        {
            yield return null;
        }
        DOTween.KillAll(false);
        System.GC.Collect();
        
        AsyncOperation sceneLoader = SceneManager.LoadSceneAsync((int)scene);
        while (!sceneLoader.isDone)
        {
            yield return null;
        }

        // Not awaited: the fade-out runs while the callback and the music change proceed.
        StartCoroutine(HideLoadingOverlay());
        OnNewSceneLoaded(m_currentScene);
        m_isLoading = false;

        // Gameplay preloads the boss track before switching to the normal gameplay music; every
        // other scene gets the menu music.
        if (scene == SCENE_TYPE.GAME_SCENE)
        {
            AudioManager.Instance.LoadMusicData(Music.GAMEPLAY_BOSS_1);
            AudioManager.Instance.ChangeBGM(Music.GAMEPLAY_1, AUDIO_FADE_DURATION, AUDIO_FADE_DURATION);
        }
        else
        {
            AudioManager.Instance.ChangeBGM(Music.MAIN_MENU, AUDIO_FADE_DURATION, AUDIO_FADE_DURATION);
        }

        // Unused music is released only after the crossfade has finished.
        yield return new WaitForSeconds(AUDIO_FADE_DURATION);
        AudioManager.Instance.UnloadUnusedMusic();
    }

    IEnumerator UnloadSceneCoroutine(int sceneIndex)
    {
        // The stored camera is restored only after the unload completes, then forgotten, so a
        // second unload call does nothing.
        yield return SceneManager.UnloadSceneAsync(sceneIndex);
        m_lastUICamera.enabled = true;
        m_lastUICamera = null;

        if (OnCardSceneUnloadedCallback != null)
        {
            OnCardSceneUnloadedCallback(SCENE_TYPE.CARD_MENU_SCENE);
        }
    }

    void OnNewSceneLoaded(SCENE_TYPE scene)
    {
        // Loading any scene but the main menu forgets the story controller, so the next
        // InitStoryController call creates a new one.
        if (scene != SCENE_TYPE.MAIN_MENU_SCENE)
        {
            m_storyController = null;
        }

        if (OnSceneLoadedCallback != null)
        {
            OnSceneLoadedCallback(scene);   
        }
    }

    public void ShowProgressUI()
    {
        if (m_progressUI != null)
        {
            // Repeated calls while the spinner is shown do nothing, so the animation is not
            // restarted.
            if (!m_isProgressing)
            {
                m_isProgressing = true;
                m_progressUI.gameObject.SetActive(true);
                m_progressUI.StartAnimation();
            }
        }
        else
        {
            Debug.LogWarning("Progress UI is NULL");
        }
    }

    public void HideProgressUI()
    {
        if (m_isProgressing)
        {
            m_isProgressing = false;
            m_progressUI.StopAnimation();
            m_progressUI.gameObject.SetActive(false);
        }
    }

    public bool IsProgressing { get { return m_isProgressing; } }

    void OnDialogBoxResult(bool confirm)
    {
        if (confirm)
        {
            Application.Quit();
        }
    }
}

/*
 * Waits for audio data to load, then starts the main-menu music and, after m_delay seconds, asks
 * the loading manager to open the login scene. The back button quits unless the base class handles
 * it.
 */
using UnityEngine;
using System.Collections;

public class IntroMenuController : UIBaseController {

	public float m_delay = 0.5f; // 0.5 seconds

	protected override void Awake () {
		AudioManager.Instance.startLoadData(OnAudioLoadedData);
	}
	
	private void OnAudioLoadedData() {
		AudioManager.Instance.ChangeBGM(Music.MAIN_MENU, 0.6f, 0.6f);
		StartCoroutine(LoadGame(m_delay));	
	}

	private IEnumerator LoadGame(float delay) {
		Debug.Log("Loading game...");
		yield return new WaitForSeconds(delay);
		LoadingManager.Instance.LoadScene(SCENE_TYPE.LOGIN_MENU_SCENE);
	}

	protected override bool AndroidBackButtonClicked() {
		if(base.AndroidBackButtonClicked() == false) {
			LoadingManager.Instance.QuitGame();
		}
		
		return true;
	}
}

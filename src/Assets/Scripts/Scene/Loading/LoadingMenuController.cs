/*
 * Fades the sprite and label in over 0.3 seconds and shows a hint only to a signed-in player whose
 * level reaches m_showHintAfterPlayerLevel. A pending game-over flag gives the lose hint once and
 * is then cleared.
 */
using UnityEngine;
using DG.Tweening;

public class LoadingMenuController : MonoBehaviour {

	public tk2dBaseSprite m_sprite;
	public tk2dTextMesh m_label;
	public HintUI m_hintUI;
	public int m_showHintAfterPlayerLevel = 3;

	private void Start () {
		m_sprite.FadeIn(0.3f, false, 1.0f).SetAutoKill(true);
		m_label.FadeIn(0.3f).SetAutoKill(true);

		bool showHint = false;
		if(ParseManager.Instance.HasUser()) {
			// The index is zero-based, so with the default of 3, index 2 is the first to show
			// hints.
			showHint = ((ParseManager.Instance.GetPlayerLevelIndex() + 1) >= m_showHintAfterPlayerLevel);
		}

		m_hintUI.gameObject.SetActive(showHint);

		if(showHint) {
			if(Global.ShowGameOverHint) {
				m_hintUI.SetLoseHint();
				Global.ShowGameOverHint = false;
			}
			else {
				m_hintUI.SetRandomHint();
			}
		}
	}

	private void OnDestroy() {
		Resources.UnloadUnusedAssets();
	}
}

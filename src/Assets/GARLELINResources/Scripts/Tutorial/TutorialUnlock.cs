using UnityEngine;

/// <summary>
/// Hides or greys out this object until the tutorial with m_matchKey is completed.
/// </summary>
public class TutorialUnlock : MonoBehaviour {

	public string m_matchKey;
	public bool m_isHide;

	/// <summary>
	/// Checked only once, in Start. If the tutorial is completed later in the same scene, the
	/// object is not restored.
	/// </summary>
	void Start() {

		if ( !ParseManager.Instance.IsTutorialCompleted( m_matchKey ) ) {
			if ( m_isHide ) {
				gameObject.SetActive( false );
			} else {
				tk2dBaseSprite[] tk2dSprites = GetComponentsInChildren<tk2dBaseSprite>();
				tk2dTextMesh[] tk2dTexts = GetComponentsInChildren<tk2dTextMesh>();
				// A single loop covers both arrays, and each array is index-checked against its
				// own length.
				for ( int i = 0; i < Mathf.Max( tk2dSprites.Length, tk2dTexts.Length ); ++i ) {
					if ( i < tk2dSprites.Length ) {
						tk2dSprites[i].color = Color.gray;
					} // end if
					if ( i < tk2dTexts.Length ) {
						tk2dTexts[i].color = Color.gray;
					} // end if
				} // end for
			} // end if else
		} // end if
	} // end Start

} // end TutorialUnlock

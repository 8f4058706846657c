/*
 * On Awake, swaps the sprite on this object's SpriteRenderer for the logo sprite that
 * MultiLanguageSetting returns; the renderer is looked up on first access and then cached.
 */
using UnityEngine;

public class LocalizedGameLogo : MonoBehaviour {

    private SpriteRenderer _spriteRend = null;
    public SpriteRenderer m_SpriteRend
    {
        get
        {
            if (_spriteRend == null)
            {
                _spriteRend = GetComponent<SpriteRenderer>();
            }
            return _spriteRend;
        }
    }

	void Awake () {
        LocalizedLogoAsset();
	}

    private void LocalizedLogoAsset()
    {
        m_SpriteRend.sprite = MultiLanguageSetting.Instance.getLocalizedGameLogo();
    }
}

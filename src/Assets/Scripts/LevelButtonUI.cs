/*
 * Map level button. It shows a 1-based number or a boss icon, a background sprite for the status,
 * a glow for unlocked levels and a star lit only for best completion. Its 2D collider is enabled
 * only when the status is not locked. forceUnlock turns LOCKED into UNLOCKED before anything uses
 * the status, so the stored status and the collider both reflect it.
 */
using UnityEngine;

public class LevelButtonUI : MonoBehaviour {

    public tk2dBaseSprite m_sprite;
    public tk2dBaseSprite m_bossIcon;
    public tk2dBaseSprite m_glowSprite;
    public tk2dTextMesh m_levelLabel;
    public int m_levelIndex;
    public tk2dBaseSprite m_rewardSprite;

    public LEVEL_BUTTON_TYPE m_type;

    private LEVEL_STATUS m_status;

    public void SetLevelButtonUI(int levelIndex, LEVEL_STATUS status, bool isBoss, bool forceUnlock = false) {

        m_levelIndex = levelIndex;

        if(!isBoss) {
            m_levelLabel.gameObject.SetActive(true);
            m_bossIcon.gameObject.SetActive(false);
            // Stored index 0 shows as "1".
            m_levelLabel.text = (levelIndex + 1).ToString();
        }
        else {
            m_levelLabel.gameObject.SetActive(false);
            m_bossIcon.gameObject.SetActive(true);
        }

        // Only LOCKED is promoted; completed statuses are kept.
        if(forceUnlock && status == LEVEL_STATUS.LOCKED) {
            status = LEVEL_STATUS.UNLOCKED;
        }

        // Reset glow first.
        m_glowSprite.gameObject.SetActive(false);

        m_status = status;
        switch(status) {

            case LEVEL_STATUS.UNLOCKED:
                m_sprite.SetSprite("map_btn_unfinish");
                m_glowSprite.gameObject.SetActive(true);
                break;

            case LEVEL_STATUS.LOCKED:
                m_sprite.SetSprite("map_btn_lock");
                break;

            case LEVEL_STATUS.COMPLETED:
            case LEVEL_STATUS.BEST_COMPLETED:
                m_sprite.SetSprite("map_btn_finish");
                break;
        }

        // Set speed reward.
        m_rewardSprite.gameObject.SetActive(true);

        if(status == LEVEL_STATUS.BEST_COMPLETED) {
            m_rewardSprite.SetSprite("map_btn_star_on");
        }
        else {
            m_rewardSprite.SetSprite("map_btn_star_off");
        }

        SetIsUnlocked(status != LEVEL_STATUS.LOCKED);
    }
    
    public void SetSpeedRewardVisible(bool value) {
        m_rewardSprite.gameObject.SetActive(value);
    }

    public void SetIsUnlocked(bool value) {
        // Looked up on each call; expects a Collider2D on this same object.
        Collider2D collider = GetComponent<Collider2D>();

        if(value) {
            collider.enabled = true;
        }
        else {
            collider.enabled = false;
        }
    }

    public int LevelIndex {
        get { return m_levelIndex; }
    }

    public LEVEL_STATUS LevelStatus {
        get { return m_status; }
    }
}

/*
 * A turn-counter cell that can instead show a lock, a reward icon or a lid plate. SetTurnLabel
 * updates the number, and when animated it pops the scale and plays a warning particle in the
 * final turns. The plate is a clipped sprite: tweening its clip rect height to 0 reveals what is
 * under it, and back to 1 covers it again. Each animation raises OnPlateRevealedCallback or
 * OnPlateClosedCallback when it completes. m_isPlateRevealed changes as soon as an animation
 * starts, not when it ends.
 */
using UnityEngine;
using DG.Tweening;

public class GameTurnUI : MonoBehaviour
{
    public tk2dBaseSprite m_frameSprite;
    public tk2dTextMesh m_turnLabel;
    public Collider2D m_collider;
    public tk2dClippedSprite m_plate;
    public tk2dSprite m_lockedSprite;
    public RewardIcon m_rewardIcon;
    public ParticleSystem m_particle;
    public ParticleSystem m_warningParticle;
    /// <summary>
    /// Highest turn count that plays the warning. With 3, turns 3, 2 and 1 warn, while 0 and 4 do
    /// not.
    /// </summary>
    public int m_minTurnToShowSignal = 3;

    public delegate void GameTurnUIDelegate(GameTurnUI ui);
    public event GameTurnUIDelegate OnPlateRevealedCallback;
    public event GameTurnUIDelegate OnPlateClosedCallback;

    bool m_isPlateRevealed = false;


    public void SetTurnLabel(int turn, bool animated)
    {
        m_turnLabel.text = turn.ToString();
        if (animated)
        {
            Vector3 labelScale = m_turnLabel.transform.localScale;
            // The label shrinks to 95% and then springs back to full size over 0.26 s. OutBack
            // with overshoot 90 makes it pass 1 before settling.
            labelScale.x = 0.95f;
            labelScale.y = 0.95f;
            m_turnLabel.transform.localScale = labelScale;
            m_turnLabel.transform.DOScale(1f, 0.26f).SetEase(Ease.OutBack, 90f);
            if (turn > 0 && turn <= m_minTurnToShowSignal)
            {
                m_warningParticle.Play();
            }
        }

        // The collider is optional. It is hidden while a turn number shows and enabled by Lock.
        if (m_collider != null)
        {
            m_collider.gameObject.SetActive(false);
        }
    }

    public void SetPlateType(bool isTimer)
    {
        if (isTimer)
        {
            m_frameSprite.SetSprite("ui_countdown_mis_frm");
            m_plate.SetSprite("ui_countdown_mis_lid");
        }
        else
        {
            m_frameSprite.SetSprite("ui_countdown_frm");
            m_plate.SetSprite("ui_countdown_lid");
        }
    }

    public void Lock()
    {
        m_turnLabel.gameObject.SetActive(false);
        m_lockedSprite.gameObject.SetActive(true);
        if (m_rewardIcon != null)
        {
            m_rewardIcon.gameObject.SetActive(false);
        }

        if (m_collider != null)
        {
            m_collider.gameObject.SetActive(true);
        }
    }

    public void Redeemed()
    {
        m_turnLabel.gameObject.SetActive(false);
        m_lockedSprite.gameObject.SetActive(false);
        m_plate.gameObject.SetActive(false);
        if (m_rewardIcon != null)
        {
            m_rewardIcon.gameObject.SetActive(false);
        }
    }

    public bool IsPlateRevealed 
    { 
        get 
        {
            return m_isPlateRevealed;
        } 
    }

    public bool IsLocked
    {
        get
        {
            // Locked state is read straight from the lock sprite's visibility. Lock sets it, and
            // SetReward, Redeemed and PlayRevealPlate clear it.
            return m_lockedSprite.gameObject.activeSelf;
        }
    }

    public void SetReward(ShopNoticeData notice)
    {
        m_turnLabel.gameObject.SetActive(false);
        m_lockedSprite.gameObject.SetActive(false);
        m_rewardIcon.gameObject.SetActive(true);

        // Branches are tested in this order, and only the first whose array is non-null, or whose
        // count or amount is positive, is used. Inside an array the first positive entry is shown,
        // and its index is cast to the enum. For example, m_bigSparks {0, 5, 0} shows 5 big sparks
        // of colour index 1.
        if (notice.m_bigSparks != null)
        {
            for (int i = 0; i < notice.m_bigSparks.Length; i++)
            {
                if (notice.m_bigSparks[i] > 0)
                {
                    m_rewardIcon.SetBigSparkIcon(notice.m_bigSparks[i], (POWER_CARD_COLOR)i);
                    break;
                }
            }
        }
        else if (notice.m_smallSparks != null)
        {
            for (int i = 0; i < notice.m_smallSparks.Length; i++)
            {
                if (notice.m_smallSparks[i] > 0)
                {
                    m_rewardIcon.SetSmallSparkIcon(notice.m_smallSparks[i], (POWER_CARD_COLOR)i);
                    break;
                }
            }
        }
        else if (notice.m_dna != null)
        {
            for (int i = 0; i < notice.m_dna.Length; i++)
            {
                if (notice.m_dna[i] > 0)
                {
                    m_rewardIcon.SetDNAIcon(notice.m_dna[i], (ALIEN_DNA)i);
                    break;
                }
            }
        }
        else if (notice.m_powerCardList.Count > 0)
        {
            // Shows the number of cards in the list, not the cards themselves.
            m_rewardIcon.SetPowerCardIcon(notice.m_powerCardList.Count, false);
        }
        else if (notice.m_spirit > 0)
        {
            m_rewardIcon.SetSpiritIcon(notice.m_spirit);
        }
        else if (notice.m_supremeSparks != null)
        {
            for (int i = 0; i < notice.m_supremeSparks.Length; i++)
            {
                if (notice.m_supremeSparks[i] > 0)
                {
                    m_rewardIcon.SetSupremeSparkIcon(notice.m_supremeSparks[i], 
                        (SUPREME_SPARK_TYPE)i);
                    break;
                }
            }
        }
        else if (notice.m_gem > 0)
        {
            m_rewardIcon.SetGemIcon(notice.m_gem);
        }
        else if (notice.m_gold > 0)
        {
            m_rewardIcon.SetGoldIcon(notice.m_gold);
        }
        else if (notice.m_boltSparks > 0)
        {
            m_rewardIcon.SetBoltSparkIcon(notice.m_boltSparks);
        }
        else if (notice.m_guildCoin > 0)
        {
            m_rewardIcon.SetGuildCoinIcon(notice.m_guildCoin);
        }
        else
        {
            // Placeholder text when no reward field matched.
            m_rewardIcon.m_label.text = "XX";
            Debug.LogWarning("ShopNoticeType not found!");
        }
    }

    public void PlayUnlockReward()
    {
        // Reparents the label onto this cell before the icon starts its 15-unit back-and-forth
        // motion.
        m_rewardIcon.m_label.transform.parent = this.transform;

        m_particle.gameObject.SetActive(true);
        m_particle.Play();

        DOTweenUtils.MoveBackForth(m_rewardIcon.m_icon.transform, new Vector2(0f, 15f), 1.5f);

        AudioManager.Instance.PlaySoundEffect(Audio.UI_SPEED_REWARD);
    }

    public void PlayRevealPlate(bool showReward = false)
    {
        m_isPlateRevealed = true;

        m_turnLabel.gameObject.SetActive(false);
        m_lockedSprite.gameObject.SetActive(false);
        // The reward icon stays visible only when the caller asks to reveal it together with the
        // plate.
        if (m_rewardIcon != null
            && !showReward)
        {
            m_rewardIcon.gameObject.SetActive(false);
        }
        m_plate.gameObject.SetActive(true);

        // Rect is a struct, so only this copy is changed. The tween then drives the clip height
        // from its current value to 0 over 1 s.
        Rect clipRect = m_plate.ClipRect;
        clipRect.height = 0f;

        float tweenDuration = 1f;
        DOTween.To(()=>m_plate.ClipRect, x=>m_plate.ClipRect = x, clipRect, tweenDuration).SetEase(Ease.Linear).OnComplete(()=> {
            OnPlateRevealed();
        });

        AudioManager.Instance.PlaySoundEffect(Audio.REWARD_PLATE_REVEAL);
    }

    public void PlayClosePlate()
    {
        m_isPlateRevealed = false;
        Rect clipRect = m_plate.ClipRect;
        // Height 1 is the full clip, so the lid covers the cell again.
        clipRect.height = 1f;

        float tweenDuration = 1f;
        DOTween.To(()=>m_plate.ClipRect, x=>m_plate.ClipRect = x, clipRect, tweenDuration).SetEase(Ease.Linear).OnComplete(()=> {
            OnPlateClosed();
        });

        AudioManager.Instance.PlaySoundEffect(Audio.REWARD_PLATE_REVEAL);
    }

    void OnPlateClosed()
    {
        // The turn number returns only once the lid has fully closed.
        m_turnLabel.gameObject.SetActive(true);
        if (OnPlateClosedCallback != null)
        {
            OnPlateClosedCallback(this);
        }
    }

    void OnPlateRevealed()
    {
        if (OnPlateRevealedCallback != null)
        {
            OnPlateRevealedCallback(this);
        }
    }
}

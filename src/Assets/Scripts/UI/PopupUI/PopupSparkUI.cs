/*
 * Displays the player's small, big and supreme spark counts and spirit, highlights the spark types
 * and the spirit that can be converted, and opens the shared convert popup when one is tapped.
 * SetIndicatorOnSpark plays the conversion result: the new spark pops up in the center, waits,
 * then flies to its counter while a rotating aura fades. m_animated is set for the length of that
 * sequence, and while it is set the convert buttons do nothing and cancel only plays the click.
 * OnAnimComplete clears the flag and refreshes every label.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class PopupSparkUI : PopupUIBase {
    /// <summary>
    /// ANIM_DURATION is the length of the pop-in and the aura fade; MOVE_PER_DIST turns fly
    /// distance into seconds.
    /// </summary>
    private const float ANIM_DURATION = 0.3f;
    private const float MOVE_PER_DIST = 0.0018f;

    /// <summary>
    /// Each list is indexed by enum value (POWER_CARD_COLOR or SUPREME_SPARK_TYPE), so element
    /// order must match enum order.
    /// </summary>
    public List<tk2dTextMesh> m_smallSparkCountList;
    public List<tk2dTextMesh> m_bigSparkCountList;
    public List<tk2dTextMesh> m_supremeSparkCountList;
    public List<ButtonEdgeEffect> m_smallSparkEffectList;

    public ButtonEdgeEffect m_spiritEffect;

    public tk2dSprite m_supremeSprite;
    public tk2dSprite m_auraEffect;

    public tk2dTextMesh m_spiritLabel;

    /// <summary>
    /// True from the start of SetIndicatorOnSpark until OnAnimComplete, and it blocks new convert
    /// popups and closing.
    /// </summary>
    private bool m_animated;
    /// <summary>
    /// Created on the first animation and reused afterwards, so the infinite rotation tween is
    /// never duplicated.
    /// </summary>
    private Tweener m_auraTweener;

    protected override void Awake () {
        base.Awake ();
        m_animated = false;
        m_auraTweener = null;
    }

    public void UpdateSparkUI() {
        UpdateSmallColorSparkCountLabel();
        UpdateBigColorSparkCountLabel();
        UpdateSupremeCountLabel();
        UpdateSpiritLabel();
    }

    public void UpdateSpiritLabel() {
        m_spiritLabel.text = ParseManager.Instance.GetSpirit().ToString();
    }

    /// <summary>
    /// The effect list is read at the same index as the count list, so it must be at least as long.
    /// </summary>
    public void UpdateSmallColorSparkCountLabel() {
        for (int i = 0; i < m_smallSparkCountList.Count; i++) {
            POWER_CARD_COLOR color = (POWER_CARD_COLOR)i;
            int count = ParseManager.Instance.GetSmallColorSparks(color);
            m_smallSparkCountList[i].text = count.ToString();

            // A color glows once it holds enough small sparks for one big-spark conversion;
            // otherwise its effect is hidden and deactivated.
            if (count >= Global.GameData.CONVERT_TO_BIG_SPARKS) {
                m_smallSparkEffectList[i].gameObject.SetActive(true);
                m_smallSparkEffectList[i].Play();
            } else {
                m_smallSparkEffectList[i].Hide();
                m_smallSparkEffectList[i].gameObject.SetActive(false);
            }
        }

        if (ParseManager.Instance.GetSpirit() >= Global.GameData.CONVERT_SPIRIT_TO_SPARKS) {
            m_spiritEffect.gameObject.SetActive(true);
            m_spiritEffect.Play();
        } else {
            m_spiritEffect.Hide();
            m_spiritEffect.gameObject.SetActive(false);
        }
    }

    public void UpdateBigColorSparkCountLabel() {
        for (int i = 0; i < m_bigSparkCountList.Count; i++) {
            POWER_CARD_COLOR color = (POWER_CARD_COLOR)i;
            int count = ParseManager.Instance.GetBigColorSparks(color);
            m_bigSparkCountList[i].text = count.ToString();
        }
    }

    public void UpdateSupremeCountLabel() {
        for (int i = 0; i < m_supremeSparkCountList.Count; i++) {
            int count = ParseManager.Instance.GetSupremeSparks((SUPREME_SPARK_TYPE)i);
            m_supremeSparkCountList[i].text = count.ToString();
        }
    }

    /// <summary>
    /// The first argument that is not TOTAL picks both the sprite and the target counter, checked
    /// in the order small, big, supreme. If all three are TOTAL, the sprite keeps its last image
    /// and flies to the world origin.
    /// </summary>
    public void SetIndicatorOnSpark(POWER_CARD_COLOR small, POWER_CARD_COLOR big, SUPREME_SPARK_TYPE supreme) {
        m_supremeSprite.gameObject.SetActive(true);

        if (small != POWER_CARD_COLOR.TOTAL) {
            m_supremeSprite.SetSprite(TileSmallSpark.GetSpriteName(small));
        } else if (big != POWER_CARD_COLOR.TOTAL) {
            m_supremeSprite.SetSprite(TileBigSpark.GetSpriteName(big));
        } else if (supreme != SUPREME_SPARK_TYPE.TOTAL) {
            m_supremeSprite.SetSprite(TileSupremeSpark.GetSpriteName(supreme));
        }

        // The sprite starts at zero scale in the popup's center, and the fly distance below is
        // measured from there.
        m_supremeSprite.scale = Vector3.zero;

        Vector3 pos = m_supremeSprite.transform.localPosition;
        pos.x = 0;
        pos.y = 0;
        m_supremeSprite.transform.localPosition = pos;

        var seq = DOTween.Sequence().OnComplete(OnAnimComplete);
        // Step 1 of the sequence: bounce the sprite up to 1.5 times its size over 0.3 s.
        seq.Append(DOTween.To(() => m_supremeSprite.scale, x => m_supremeSprite.scale = x, new Vector3(1.5f, 1.5f, 1.5f), ANIM_DURATION).SetEase(Ease.InOutBounce));

		float waitDuration = ANIM_DURATION * 3.0f;      // added 2 more because of animation playing issue (sometimes didn't get called)
        seq.AppendInterval (waitDuration);
       
        // The target is the parent of the matching count label, so the sprite lands on the
        // counter's container.
        Vector3 finalPos = Vector3.zero;
        if (small != POWER_CARD_COLOR.TOTAL) {
            int idx = (int)small;
            finalPos = m_smallSparkCountList[idx].transform.parent.position;
        } else if (big != POWER_CARD_COLOR.TOTAL) {
            int idx = (int)big;
            finalPos = m_bigSparkCountList[idx].transform.parent.position;
        } else if (supreme != SUPREME_SPARK_TYPE.TOTAL) {
            int idx = (int)supreme;
            finalPos = m_supremeSparkCountList[idx].transform.parent.position;
        }

        float dist = Vector3.Distance(finalPos, m_supremeSprite.transform.position);
        // Fly time grows with distance, e.g. 500 units take 500 × 0.0018 = 0.9 s.
        float duration = dist * MOVE_PER_DIST;

        seq.Append(m_supremeSprite.transform.DOMove(finalPos, duration));
        // This scale-back tween runs outside the sequence, so its delay counts from now, starting
        // 0.3 s before the move that follows the pop-in.
        DOTween.To(() => m_supremeSprite.scale, x => m_supremeSprite.scale = x, Vector3.one, duration).SetDelay(waitDuration);

        seq.Play();
        m_animated = true;

        // The aura is made fully opaque, spun, then faded back to transparent over 0.3 s after the
        // same wait.
        Color tempColor = m_auraEffect.color;
        tempColor.a = 1.0f;
        m_auraEffect.color = tempColor;
        if (m_auraTweener == null)
        {
            // Rotates −20 degrees per loop with incremental loops that never end; OnAnimComplete
            // pauses it.
            m_auraTweener = m_auraEffect.transform.DOLocalRotate(new Vector3(0, 0, -20), BTN_SCALE_DURATION).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
        }
        else
        {
            m_auraTweener.Restart(true);
            m_auraTweener.Play();
        }
        tempColor.a = 0.0f;

        DOTween.To(() => m_auraEffect.color, x => m_auraEffect.color = x, tempColor, ANIM_DURATION).SetDelay(waitDuration);

        AudioManager.Instance.PlaySoundEffect(Audio.POPUP_SPARK_CONVERTED);
    }

    public void SmallBlueSparkButtonClicked(tk2dUIItem item) {
        ButtonClicked(item);
        ShowSparkConvertPopup(POWER_CARD_COLOR.BLUE, CONVERT_SPARK_TYPE.SMALL_TO_BIG);
    }

    public void SmallRedSparkButtonClicked(tk2dUIItem item) {
        ButtonClicked(item);
        ShowSparkConvertPopup(POWER_CARD_COLOR.RED, CONVERT_SPARK_TYPE.SMALL_TO_BIG);
    }

    public void SmallGreenSparkButtonClicked(tk2dUIItem item) {
        ButtonClicked(item);
        ShowSparkConvertPopup(POWER_CARD_COLOR.GREEN, CONVERT_SPARK_TYPE.SMALL_TO_BIG);
    }

    public void SmallPurpleSparkButtonClicked(tk2dUIItem item) {
        ButtonClicked(item);
        ShowSparkConvertPopup(POWER_CARD_COLOR.PURPLE, CONVERT_SPARK_TYPE.SMALL_TO_BIG);
    }

    public void SmallYellowSparkButtonClicked(tk2dUIItem item) {
        ButtonClicked(item);
        ShowSparkConvertPopup(POWER_CARD_COLOR.YELLOW, CONVERT_SPARK_TYPE.SMALL_TO_BIG);
    }

    public void SpiritButtonClicked(tk2dUIItem item) {
        ButtonClicked(item);

        // While the conversion animation runs, tapping spirit opens nothing.
        if (!m_animated) {
            PopupConvertSparkUI popup = (PopupConvertSparkUI)m_manager.GetPopup(POPUP_TYPE.SPARK_CONVERT);
            popup.SetSparkType(CONVERT_SPARK_TYPE.SPIRIT_TO_SPARK);
            popup.SetContentIcons("icon_spirit", "icon_color_sparks");
            // The label reads "required(owned)", e.g. a requirement of 100 with 40 spirit shows
            // "100(40)" in red.
            popup.SetContentLabels(Global.GameData.CONVERT_SPIRIT_TO_SPARKS.ToString() + "(" + ParseManager.Instance.GetSpirit().ToString() + ")");

            if (ParseManager.Instance.GetSpirit() < Global.GameData.CONVERT_SPIRIT_TO_SPARKS) {
                popup.m_contentLabel.color = Color.red;
            } else {
                popup.m_contentLabel.color = Color.white;
            }

            m_manager.ShowPopup(popup, true, true);
        }
    }

    public override void CancelButtonClicked (tk2dUIItem item)
    {
        // During the animation, cancel only plays the click and the popup stays open.
        if (m_animated) {
            ButtonClicked(item);
        } else {
            base.CancelButtonClicked (item);
        }
    }

    public override void PopupAboutToHide ()
    {
        base.PopupAboutToHide ();

        // Glow effects are stopped on hide so they don't keep running while the popup is off
        // screen.
        for (int i=0; i < m_smallSparkEffectList.Count; ++i) {
            m_smallSparkEffectList[i].Stop();
        }
        m_spiritEffect.Stop();
    }

    #region private_functions
    /// <summary>
    /// Runs when the whole sequence ends: refreshes every count with the new totals, hides the
    /// flying sprite, unblocks input and pauses the aura spin.
    /// </summary>
    private void OnAnimComplete() {
        UpdateSparkUI();
        m_supremeSprite.gameObject.SetActive(false);
        m_animated = false;
        m_auraTweener.Pause();
        AudioManager.Instance.PlaySoundEffect(Audio.CARD_DISENCHANT);
    }

    private void ShowSparkConvertPopup(POWER_CARD_COLOR color, CONVERT_SPARK_TYPE type) {
        if (!m_animated) {
            PopupConvertSparkUI popup = (PopupConvertSparkUI)m_manager.GetPopup(POPUP_TYPE.SPARK_CONVERT);
            SetSparkConvertPopup (popup, color, type);
            m_manager.ShowPopup(popup, true, true);
        }
    }

    /// <summary>
    /// SMALL_TO_BIG compares owned small sparks with the big-spark cost. Any other type compares
    /// owned big sparks with the supreme cost and shows the TOTAL supreme sprite as the result. The
    /// label turns red when the player has less than the cost.
    /// </summary>
    private void SetSparkConvertPopup(PopupConvertSparkUI popup, POWER_CARD_COLOR color, CONVERT_SPARK_TYPE type) {
        popup.SetSparkColor(color, type);
        int req, current;
        if (type == CONVERT_SPARK_TYPE.SMALL_TO_BIG) {
            popup.SetContentIcons(TileSmallSpark.GetSpriteName(color), TileBigSpark.GetSpriteName(color));
            current = ParseManager.Instance.GetSmallColorSparks(color);
            req = Global.GameData.CONVERT_TO_BIG_SPARKS;
        } else {
            popup.SetContentIcons(TileBigSpark.GetSpriteName(color), TileSupremeSpark.GetSpriteName(SUPREME_SPARK_TYPE.TOTAL));
            current = ParseManager.Instance.GetBigColorSparks(color);
            req = Global.GameData.CONVERT_TO_SUPREME;
        }
        popup.SetContentLabels(req + "(" + current.ToString() + ")");

        if (current < req) {
            popup.m_contentLabel.color = Color.red;
        } else {
            popup.m_contentLabel.color = Color.white;
        }
    }
    #endregion
}

/*
 * Shows a notice listing the rewards in a ShopNoticeData, laid out in rows inside a frame that is
 * resized to fit. Awake creates a fixed pool of RewardIcon objects. SetShopNoticeUI deactivates
 * the pool, sizes the frame and rows for the reward-type count and sets the title and VIP day
 * labels. It then takes icons from the pool in order, parenting each to the current row and
 * stepping x by m_itemXGap. Icons are handed out from index 0 upward, which GetActiveIconCount
 * relies on, and a layout that fills a single row is realigned at the end.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;

public class PopupShopNoticeUI : PopupUIBase
{
    public GameObject m_rewardIconPrefab = null;

    public tk2dSlicedSprite m_frameSprite = null;

    public Transform m_topRoot = null;
    public Transform m_bottomRoot = null;
    public tk2dTextMesh m_titleLabel = null;
    public tk2dTextMesh m_dayLabel = null;
    public tk2dTextMesh m_msgLabel = null;
    public Transform[] m_rows = null;

    public float m_itemYGap = 90f;
    /// <summary>
    /// Horizontal step between icons in one row; for example, three sparks land at x = 0, 65 and
    /// 130.
    /// </summary>
    public float m_itemXGap = 65f;

    /// <summary>
    /// Pool cursor: icons below this index are in use for the current notice; ResetRewardIcons
    /// rewinds it to 0.
    /// </summary>
    private int m_nextIconIndex = 0;
    private List<RewardIcon> m_rewardIconList = null;

    private ShopNoticeData m_data = null;

    public ShopNoticeData ShopNoticeData { get { return m_data; } }

    protected override void Awake()
    {
        base.Awake();

        // The pool holds 30 icons; past that, GetNextRewardIcon logs an error and returns null.
        m_rewardIconList = new List<RewardIcon> (30);
        m_rewardIconList.AddRange(InstantiateRewardIcons(30));
    }

    public void SetShopNoticeUI(ShopNoticeData data, bool isVip)
    {
        m_data = data;

        ResetRewardIcons();

        int totalTypes = data.GetTotalTypes();
        // The reward-type count decides which rows are active and how tall the frame is.
        SetLayout(totalTypes);

        m_msgLabel.gameObject.SetActive(isVip);
        m_dayLabel.gameObject.SetActive(isVip);

        // The VIP day count comes from the Parse expiry date; without a date the day label is
        // hidden. VIP uses a localized title; otherwise the title comes from the data.
        if (isVip)
        {
            DateTime expiryDate;
            if (ParseManager.Instance.GetVIPExpiryDate(out expiryDate))
            {
                int daysLeft = TimeManager.Instance.CalculateDaysToTargetDate(expiryDate);
                m_dayLabel.text = daysLeft.ToString() + " " + Language.Get("ui_days", "Common");
            }
            else
            {
                m_dayLabel.gameObject.SetActive(false);

                Debug.LogWarning("VIP Expiry Date is NULL!");
            }

            m_titleLabel.text = Language.Get("ui_vip_title", "Common");
        }
        else
        {
            m_titleLabel.text = data.m_title;
        }

        // Index of the row receiving icons. It advances after each row group below, so unused
        // groups do not leave empty rows.
        int rowIndex = 0;
        Vector3 pos = Vector3.zero;

        // Row 1
        if (data.GetFirstRowCount() == 2)
        {
            RewardIcon icon1 = GetNextRewardIcon(rowIndex);
            pos.x = -100f;
            icon1.transform.localPosition = pos;

            if (data.m_gold > 0)
            {
                icon1.SetGoldIcon(data.m_gold);
            }
            else if (data.m_hasAlienSuit)
            {
                icon1.SetAlienSuitItem();
            }

            RewardIcon icon2 = GetNextRewardIcon(rowIndex);
            pos.x = 100f;
            icon2.transform.localPosition = pos;
            icon2.SetGemIcon(data.m_gem);

            rowIndex++;
        }
        else if (data.GetFirstRowCount() == 1)
        {
            RewardIcon icon = GetNextRewardIcon(rowIndex);
            icon.transform.localPosition = pos;

            if (data.m_gold > 0)
            {
                icon.SetGoldIcon(data.m_gold);
            }
            else
            {
                icon.SetGemIcon(data.m_gem);
            }

            rowIndex++;
        }

        // Small Sparks
        if (data.m_smallSparks != null)
        {
            pos = Vector3.zero;
            // Array index is cast to the color, and zero entries are skipped, so icons pack left
            // from x = 0. For example, [0, 3, 5] gives two icons at 0 and 65. The row still
            // advances when every entry is zero.
            for (int i = 0; i < data.m_smallSparks.Length; ++i)
            {
                if (data.m_smallSparks[i] > 0)
                {
                    RewardIcon icon = GetNextRewardIcon(rowIndex);
                    icon.transform.localPosition = pos;
                    pos.x += m_itemXGap;
                    icon.SetSmallSparkIcon(data.m_smallSparks[i], (POWER_CARD_COLOR)i);
                }
            }
            rowIndex++;
        }

        // Big Sparks
        if (data.m_bigSparks != null)
        {
            pos = Vector3.zero;
            for (int i = 0; i < data.m_bigSparks.Length; ++i)
            {
                if (data.m_bigSparks[i] > 0)
                {
                    RewardIcon icon = GetNextRewardIcon(rowIndex);
                    icon.transform.localPosition = pos;
                    pos.x += m_itemXGap;
                    icon.SetBigSparkIcon(data.m_bigSparks[i], (POWER_CARD_COLOR)i);
                }
            }
            rowIndex++;
        }

        // Supreme Sparks
        if (data.m_supremeSparks != null)
        {
            pos = Vector3.zero;
            for (int i = 0; i < data.m_supremeSparks.Length; ++i)
            {
                if (data.m_supremeSparks[i] > 0)
                {
                    RewardIcon icon = GetNextRewardIcon(rowIndex);
                    icon.transform.localPosition = pos;
                    pos.x += m_itemXGap;
                    icon.SetSupremeSparkIcon(data.m_supremeSparks[i], (SUPREME_SPARK_TYPE)i);
                }
            }
            rowIndex++;
        }

        // Alien DNA - main, sub 1, sub 2
        if (data.m_dna != null)
        {
            pos = Vector3.zero;
            // Reads exactly three entries (main, sub 1, sub 2), so m_dna must hold at least three
            // elements.
            for (int i = 0; i < 3; ++i)
            {
                if (data.m_dna[i] > 0)
                {
                    RewardIcon icon = GetNextRewardIcon(rowIndex);
                    icon.transform.localPosition = pos;
                    pos.x += m_itemXGap;
                    icon.SetDNAIcon(data.m_dna[i], (ALIEN_DNA)i);
                }
            }
            rowIndex++;
        }

        // PowerCards
        pos = Vector3.zero;
        if (data.m_powerCardList.Count > 0)
        {
            // The flag stays true only when every card is LEGENDARY; the cards appear as one icon
            // showing the count.
            bool isAllLegendary = true;
            for (int i = 0; i < data.m_powerCardList.Count; ++i)
            {
                if (data.m_powerCardList[i].m_rarity != POWER_CARD_RARITY.LEGENDARY)
                {
                    isAllLegendary = false;
                    break;
                }
            }

            RewardIcon icon = GetNextRewardIcon(rowIndex);
            icon.transform.localPosition = pos;
            icon.SetPowerCardIcon(data.m_powerCardList.Count, isAllLegendary);
            pos.x += m_itemXGap;
        }

        // BoltSpark
        if (data.m_boltSparks > 0)
        {
            RewardIcon icon = GetNextRewardIcon(rowIndex);
            icon.transform.localPosition = pos;
            icon.SetBoltSparkIcon(data.m_boltSparks);
            pos.x += m_itemXGap;
        }

        // Spirit
        if (data.m_spirit > 0)
        {
            RewardIcon icon = GetNextRewardIcon(rowIndex);
            icon.transform.localPosition = pos;
            icon.SetSpiritIcon(data.m_spirit);
        }

        // rowIndex is 1 when exactly one of the row groups above was filled. Then every active
        // icon at the front of the pool is passed to UIUtils.AlignSpritesHorizontally with
        // m_itemXGap spacing.
        if (rowIndex == 1)
        {
            int totalIcons = GetActiveIconCount();
            Transform[] trans = new Transform[totalIcons];
            for (int i = 0; i < totalIcons; ++i)
            {
                trans[i] = m_rewardIconList[i].transform;
            }

            UIUtils.AlignSpritesHorizontally(trans, totalIcons, m_itemXGap);
        }
    }

    /// <summary>
    /// Activates rows with an index below count. The frame height is 734 for counts above 4, 552
    /// for 2 to 4, and 270 otherwise, including 0. The top and bottom roots are then moved to plus
    /// and minus half the height, for example ±276 for 552.
    /// </summary>
    private void SetLayout(int count)
    {
        for (int i = 0; i < m_rows.Length; ++i)
        {
            if (i < count)
            {
                m_rows[i].gameObject.SetActive(true);
            }
            else
            {
                m_rows[i].gameObject.SetActive(false);
            }
        }

        // DIRTY RECALCULATION
        if (count > 4) // has 4 rows
        {
            m_frameSprite.dimensions = new Vector2(522, 734);
        }
        else if (count > 1) // has 2 or 3 rows
        {
            m_frameSprite.dimensions = new Vector2(522, 552);
        }
        else // only 1 row
        {
            m_frameSprite.dimensions = new Vector2(522, 270);
        }


        float yOffset = m_frameSprite.dimensions.y * 0.5f;

        Vector3 topRootPos = m_topRoot.transform.localPosition;
        topRootPos.y = yOffset;
        m_topRoot.transform.localPosition = topRootPos;

        Vector3 bottomRootPos = m_bottomRoot.transform.localPosition;
        bottomRootPos.y = -yOffset;
        m_bottomRoot.transform.localPosition = bottomRootPos;
    }

    /// <summary>
    /// Icons keep their last parent here; GetNextRewardIcon re-parents each one before reuse.
    /// </summary>
    private void ResetRewardIcons()
    {
        m_nextIconIndex = 0;
        for (int i = 0; i < m_rewardIconList.Count; ++i)
        {
            m_rewardIconList[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Re-parents the icon to m_rows[rowIndex] before activating it, so rowIndex must be within
    /// m_rows. The post-increment returns the icon at the old cursor and moves the cursor on.
    /// </summary>
    private RewardIcon GetNextRewardIcon(int rowIndex)
    {
        if (m_nextIconIndex < m_rewardIconList.Count)
        {
            m_rewardIconList[m_nextIconIndex].transform.parent = m_rows[rowIndex];
            m_rewardIconList[m_nextIconIndex].gameObject.SetActive(true);

            return m_rewardIconList[m_nextIconIndex++];
        }

        Debug.LogError("Not enough of RewardIcon!");
        return null;
    }

    /// <summary>
    /// New icons start under m_topRoot and inactive until GetNextRewardIcon hands them out.
    /// </summary>
    private List<RewardIcon> InstantiateRewardIcons(int count)
    {
        List<RewardIcon> iconList = new List<RewardIcon>(count);
        for (int i = 0; i < count; ++i)
        {
            GameObject g = Instantiate(m_rewardIconPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            g.transform.parent = m_topRoot;

            RewardIcon icon = g.GetComponent<RewardIcon>();
            iconList.Add(icon);

            g.SetActive(false);
        }
        return iconList;
    }

    /// <summary>
    /// Counts only the leading run of active icons and stops at the first inactive one, which
    /// matches the in-order hand-out.
    /// </summary>
    private int GetActiveIconCount()
    {
        int count = 0;
        for (int i = 0; i < m_rewardIconList.Count; ++i)
        {
            if (m_rewardIconList[i].gameObject.activeSelf)
            {
                count++;
            }
            else
            {
                break;
            }
        }
        return count;
    }
}

/*
 * A popup for converting spark resources in one of three ways: small sparks to a big spark, big
 * sparks to a random supreme spark, or spirit to a random small spark. SetSparkColor or
 * SetSparkType sets the conversion, title, background and gold price. Confirm then runs
 * ConvertSpark, which checks the resource and the gold, changes the balances locally, saves the
 * user and closes the popup on success. The Converted* properties let the caller read what was
 * produced.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class PopupConvertSparkUI : PopupUIBase
{
    public tk2dTextMesh m_titleLabel;
    public tk2dTextMesh m_contentLabel;
    public tk2dSprite m_contentIcon;
    public tk2dSprite m_contentIcon2;
    public tk2dSlicedSprite m_contentBg;
    public tk2dTextMesh m_priceLabel;

    /// <summary>
    /// Both are set by SetSparkColor. m_sparkColor picks which colour's sparks ConvertSpark spends.
    /// </summary>
    private CONVERT_SPARK_TYPE m_convertType;
    private POWER_CARD_COLOR m_sparkColor;

    /// <summary>
    /// TOTAL means nothing was produced. After a successful conversion, only the field matching the
    /// conversion type holds a real value.
    /// </summary>
    private SUPREME_SPARK_TYPE m_convertedSupreme;
    private POWER_CARD_COLOR m_convertedSmallSpark;
    private POWER_CARD_COLOR m_convertedBigSpark;

    /// <summary>
    /// The last price shown is kept so that UpdateUILabelsCallback can redraw the label and recheck
    /// the colour against current gold.
    /// </summary>
    private int m_gold = 0;

    protected override void Awake()
    {
        base.Awake();

        m_convertedSmallSpark = POWER_CARD_COLOR.TOTAL;
        m_convertedBigSpark = POWER_CARD_COLOR.TOTAL;
        m_convertedSupreme = SUPREME_SPARK_TYPE.TOTAL;
    }

    public void SetPriceLabel(int price)
    {
        m_gold = price;
        m_priceLabel.text = UIUtils.ConvertToValueLabel(price);

        // The label turns red when the player cannot afford the price, judged by gold at the
        // moment of the call.
        if(price <= ParseManager.Instance.GetGold())
        {
            m_priceLabel.color = Color.white;
        }
        else
        {
            m_priceLabel.color = Color.red;
        }
    }

    public void SetSparkType(CONVERT_SPARK_TYPE type)
    {
        // TOTAL as the colour gives the colourless background: the supreme frame for
        // BIG_TO_SUPREME or the spirit frame for SPIRIT_TO_SPARK.
        SetSparkColor(POWER_CARD_COLOR.TOTAL, type);
    }

    public void SetSparkColor(POWER_CARD_COLOR color, CONVERT_SPARK_TYPE type)
    {
        m_convertType = type;
        m_sparkColor = color;

        // set title label
        switch (type)
        {
            case CONVERT_SPARK_TYPE.SMALL_TO_BIG:
                m_titleLabel.text = Language.Get("ui_upgrade_spark", "Common");
                SetPriceLabel((int)Global.GameData.CONVERT_SMALL_TO_BIG_PRICE);
                break;
            case CONVERT_SPARK_TYPE.BIG_TO_SUPREME:
                m_titleLabel.text = Language.Get("ui_upgrade_spark", "Common");
                // Only the local copy is overridden, so the background uses the supreme frame,
                // while m_sparkColor keeps the colour of the big sparks that will be spent.
                color = POWER_CARD_COLOR.TOTAL;
                SetPriceLabel((int)Global.GameData.CONVERT_BIG_TO_SUPREME_PRICE);
                break;
            case CONVERT_SPARK_TYPE.SPIRIT_TO_SPARK:
                m_titleLabel.text = Language.Get("ui_create_spark", "Common");
                SetPriceLabel((int)Global.GameData.CONVERT_SPIRIT_TO_SPARKS_PRICE);
                break;
        }

        // set spark bg color
        switch (color)
        {
            case POWER_CARD_COLOR.BLUE:
                m_contentBg.SetSprite("ui_spark_blue");
                break;
            case POWER_CARD_COLOR.GREEN:
                m_contentBg.SetSprite("ui_spark_green");
                break;
            case POWER_CARD_COLOR.PURPLE:
                m_contentBg.SetSprite("ui_spark_purple");
                break;
            case POWER_CARD_COLOR.RED:
                m_contentBg.SetSprite("ui_spark_red");
                break;
            case POWER_CARD_COLOR.YELLOW:
                m_contentBg.SetSprite("ui_spark_orange");
                break;
            // For SMALL_TO_BIG with TOTAL, neither branch matches and the background keeps its
            // previous sprite.
            case POWER_CARD_COLOR.TOTAL:
            {
                if (type == CONVERT_SPARK_TYPE.BIG_TO_SUPREME)
                {
                    m_contentBg.SetSprite("ui_spark_supreme_01");
                }
                else if (type == CONVERT_SPARK_TYPE.SPIRIT_TO_SPARK)
                {
                    m_contentBg.SetSprite("ui_spirit_frm");
                }
                break;
            }
        }
    }

    public void SetContentLabels(string label1)
    {
        m_contentLabel.text = label1;
    }

    public void SetContentIcons(string icon1, string icon2)
    {
        m_contentIcon.SetSprite(icon1);
        m_contentIcon2.SetSprite(icon2);
    }


    public SUPREME_SPARK_TYPE ConvertedSupreme
    {
        get { return m_convertedSupreme; }
    }

    public POWER_CARD_COLOR ConvertedSmallSpark
    {
        get { return m_convertedSmallSpark; }
    }

    public POWER_CARD_COLOR ConvertedBigSpark
    {
        get { return m_convertedBigSpark; }
    }

    public CONVERT_SPARK_TYPE ConvertType
    {
        get { return m_convertType; }
    }

    public POWER_CARD_COLOR SparkColor
    {
        get { return m_sparkColor; }
    }

    public IEnumerator ConvertSpark()
    {
        // Stays null when any check fails, which skips the progress UI and the wait at the end.
        ParseResult result = null;

        // Cleared on every run, so a failed or refused conversion does not leave an earlier result
        // visible to the caller.
        m_convertedSmallSpark = POWER_CARD_COLOR.TOTAL;
        m_convertedBigSpark = POWER_CARD_COLOR.TOTAL;
        m_convertedSupreme = SUPREME_SPARK_TYPE.TOTAL;

        if (m_convertType == CONVERT_SPARK_TYPE.SMALL_TO_BIG)
        {
            // The resource count is checked before the gold. Too few sparks shows a message, and
            // enough sparks but too little gold opens the gold shop with the price.
            if(ParseManager.Instance.GetSmallColorSparks(m_sparkColor) >= (int)Global.GameData.CONVERT_TO_BIG_SPARKS)
            {
                // enough gold
                if (ParseManager.Instance.GetGold() >= (int)Global.GameData.CONVERT_SMALL_TO_BIG_PRICE)
                {
                    result = new ParseResult();

                    m_convertedBigSpark = m_sparkColor;
                    ParseManager.Instance.SetGold(-(int)Global.GameData.CONVERT_SMALL_TO_BIG_PRICE, true);
                    ParseManager.Instance.SetSmallColorSparks(-(int)Global.GameData.CONVERT_TO_BIG_SPARKS, m_sparkColor, true);
                    ParseManager.Instance.SetBigColorSparks(1, m_sparkColor, true);

                    // The balances are changed locally first. The save then runs alongside this
                    // coroutine and completes result.
                    StartCoroutine(ParseManager.Instance.SaveUser(result));
                }
                // not enough gold
                else
                {
                    m_manager.ShowGoldShop((int)Global.GameData.CONVERT_SMALL_TO_BIG_PRICE);
                }
            }
            else
            {
                ShowNotEnoughResourcesPopup(false);
            }
        }
        else if (m_convertType == CONVERT_SPARK_TYPE.BIG_TO_SUPREME)
        {
            if(ParseManager.Instance.GetBigColorSparks(m_sparkColor) >= (int)Global.GameData.CONVERT_TO_SUPREME)
            {
                // enough gold
                if (ParseManager.Instance.GetGold() >= (int)Global.GameData.CONVERT_BIG_TO_SUPREME_PRICE)
                {
                    result = new ParseResult();

                    // The integer Random.Range excludes its maximum, so this picks a supreme type
                    // from 0 up to TOTAL - 1.
                    m_convertedSupreme = (SUPREME_SPARK_TYPE)UnityEngine.Random.Range(0, (int)SUPREME_SPARK_TYPE.TOTAL);
                    ParseManager.Instance.SetGold(-(int)Global.GameData.CONVERT_BIG_TO_SUPREME_PRICE, true);
                    ParseManager.Instance.SetBigColorSparks(-(int)Global.GameData.CONVERT_TO_SUPREME, m_sparkColor, true);
                    ParseManager.Instance.SetSupremeSparks(1, m_convertedSupreme, true);

                    StartCoroutine(ParseManager.Instance.SaveUser(result));
                }
                // not enough gold
                else
                {
                    m_manager.ShowGoldShop((int)Global.GameData.CONVERT_BIG_TO_SUPREME_PRICE);
                }
            }
            else
            {
                ShowNotEnoughResourcesPopup(false);
            }
        }
        else
        {
            // enough spirit
            if(ParseManager.Instance.GetSpirit() >= (int)Global.GameData.CONVERT_SPIRIT_TO_SPARKS)
            {
                // enough gold
                if (ParseManager.Instance.GetGold() >= (int)Global.GameData.CONVERT_SPIRIT_TO_SPARKS_PRICE)
                {
                    result = new ParseResult();

                    // A random colour from 0 up to TOTAL - 1 receives one small spark.
                    m_convertedSmallSpark = (POWER_CARD_COLOR)UnityEngine.Random.Range(0, (int)POWER_CARD_COLOR.TOTAL);
                    ParseManager.Instance.SetSmallColorSparks(1, m_convertedSmallSpark, true);
                    ParseManager.Instance.SetGold(-(int)Global.GameData.CONVERT_SPIRIT_TO_SPARKS_PRICE, true);
                    ParseManager.Instance.SetSpirit(-(int)Global.GameData.CONVERT_SPIRIT_TO_SPARKS, true);

                    StartCoroutine(ParseManager.Instance.SaveUser(result));
                }
                // not enough gold
                else
                {
                    m_manager.ShowGoldShop((int)Global.GameData.CONVERT_SPIRIT_TO_SPARKS_PRICE);
                }
            }
            else
            {
                ShowNotEnoughResourcesPopup(true);
            }
        }
        

        if(result != null)
        {
            m_manager.ShowProgressUI();

            while(!result.IsCompleted)
            {
                yield return null;
            }

            m_manager.HideProgressUI();

            // On success, the manager is notified before the popup hides, so listeners can read
            // the Converted* properties.
            if(result.Success)
            {
				m_manager.NotifyPopupUIUpdate(this);
                m_manager.HidePopup();
            }
        }
    }

    public override void ConfirmButtonClicked(tk2dUIItem item)
    {
        base.ConfirmButtonClicked(item);
        StartCoroutine(ConvertSpark());
    }

    protected override void UpdateUILabelsCallback()
    {
        base.UpdateUILabelsCallback();

        SetPriceLabel(m_gold);
    }

    private void ShowNotEnoughResourcesPopup(bool isSpirit)
    {
        // isSpirit=false shows the small-sparks message, and true shows the spirits message.
        if(!isSpirit)
        {
            m_manager.ShowBasicMessagePopup(Language.Get("msg_no_small_sparks", "Message"));
        }
        else
        {
            m_manager.ShowBasicMessagePopup(Language.Get("msg_no_spirits", "Message"));
        }
    }
}

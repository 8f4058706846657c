/*
 * Fills one popup with either a list of guild friends or a ranked table of chest contributors.
 * Both methods set the title, write the main text label and size the scroll area from that label's
 * preferred height. In contributor mode a second label holds the points, one per line, next to the
 * names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PopupGuildFriendListUI : PopupUIBase
{
    public tk2dTextMesh m_titleLabel;
    public tk2dUIScrollableArea m_scrollArea;
    public Text m_label;
    public Text m_scoreLabel;

    public PopupGuildFriendListUI()
        : base()
    {
    }

    public void SetFriendNameList(List<String> nameList)
    {
        m_titleLabel.text = Language.Get("ui_friends_in_guild", "Common");

        m_scoreLabel.gameObject.SetActive(false);

        // Names are joined with newlines and no trailing one, so three names give three lines. An
        // empty list shows a localized placeholder instead.
        if (nameList.Count > 0)
        {
            string nameString = string.Empty;

            for (int i = 0; i < nameList.Count; ++i)
            {
                nameString += nameList[i];

                if (i != nameList.Count-1)
                    nameString += "\n";
            }

            m_label.text = nameString;
        }
        else
        {
            m_label.text = Language.Get("ui_no_friends_in_guild", "Common");
        }
        
        m_scrollArea.ContentLength = m_label.preferredHeight;
    }

    public void SetChestContributorDict(Dictionary<string, int> dict)
    {
        // Works on a copy because ranked entries are removed, which leaves the caller's dictionary
        // intact.
        Dictionary<string, int> tempDict = new Dictionary<string, int>(dict);

        m_titleLabel.text = Language.Get("ui_contributors", "Common");

        string nameString = string.Format("<color={0}>{1}</color>\n", "#00F029FF", Language.Get("ui_member", "Common").ToUpper());
        string scoreString = string.Format("<color={0}>{1}</color>\n", "#00F029FF", Language.Get("ui_points", "Common").ToUpper());

        int count = 0;
        // Picks the highest remaining score and removes it until none are left, giving a
        // descending table: {A:5, B:9, C:2} yields B 9, A 5, C 2. Ties go to whichever key the
        // dictionary enumerates first, because the test is strictly greater.
        while (tempDict.Keys.Count > 0)
        {
            string topKey = null;
            int topScore = -1;

            foreach (String userName in tempDict.Keys)
            {
                if (tempDict[userName] > topScore)
                {
                    topKey = userName;
                    topScore = tempDict[userName];
                }
            }

            if (topKey != null)
            {
                nameString += topKey;
                nameString += "\n";

                scoreString += tempDict[topKey].ToString();
                scoreString += "\n";

                tempDict.Remove(topKey);

                ++count;
            }
            else
            {
                // Reached only when every remaining score is -1 or lower, since topScore starts at
                // -1. Those entries are then left out of the table.
                Debug.LogWarning("Something wrong! TOP KEY is NULL!");
                break;
            }
        }

        if (count > 0)
        {
            m_scoreLabel.gameObject.SetActive(true);

            m_label.text = nameString;
            m_scoreLabel.text = scoreString;
        }
        else
        {
            m_scoreLabel.gameObject.SetActive(false);

            m_label.text = Language.Get("ui_no_contributors", "Common");
        }
        
        m_scrollArea.ContentLength = m_label.preferredHeight;
    }


}

/*
 * Fills the reward info panel from EventLevelManager: a title with the ticket label, the current
 * box color, an optional preview of the next box, the progress text and bar, and a fixed set of
 * reward icon slots. The caller supplies the already formatted progress text and bar fraction;
 * EventMapUI passes its own label text and clamped percentage.
 */
using UnityEngine;
using System.Collections.Generic;

public class EventMapRewardInfoUI : MonoBehaviour {

    public tk2dTextMesh m_title;
    public EventMapRewardBox m_currentBox;
    public EventMapRewardBox m_nextBox;
    public tk2dTextMesh m_progressLabel;
    public tk2dClippedSprite m_progressBar;
    public List<RewardIcon> m_rewardList;

    public void UpdateRewardInfoUI(string progressLabel, float progressWidth) {

        m_title.text = string.Format(Language.Get("ui_event_reward_info_title"), EventLevelManager.Instance.GetEventTicketLabel(1));

        // Set reward box.
        m_currentBox.SetRewardColor(EventLevelManager.Instance.GetRewardBoxColor());
        POWER_CARD_COLOR nextRewardBoxColor = EventLevelManager.Instance.GetNextRewardBoxColor();
        // TOTAL works as the "no next box" value here, so the next-box preview is hidden.
        if(nextRewardBoxColor != POWER_CARD_COLOR.TOTAL) {
            m_nextBox.gameObject.SetActive(true);
            m_nextBox.SetRewardColor(nextRewardBoxColor);
        }
        else {
            m_nextBox.gameObject.SetActive(false);
        }

        // Update progress label.
        m_progressLabel.text = progressLabel;
        UIUtils.SetClippedWidth(m_progressBar, progressWidth);

        // Update Rewards.
        List<ShopItem> rewardList = EventLevelManager.Instance.GetRewardBoxItemList();
        // The number of slots drives the loop. With 4 slots and 2 items, slots 0–1 are filled and
        // slots 2–3 hidden. Items beyond the slot count are not shown.
        for(int i = 0; i < m_rewardList.Count; i++) {

            if(i < rewardList.Count) {
                m_rewardList[i].gameObject.SetActive(true);
                m_rewardList[i].m_icon.SetSprite(rewardList[i].GetIconName());
                // The label is the formatted amount, a space, and the item name. The bool asks for
                // the plural name when the amount is above 1, e.g. Value 3 gives "3 " plus the
                // plural. Value is cast to int, so any fraction is dropped in both places.
                m_rewardList[i].m_label.text = UIUtils.ConvertToValueLabel((int)rewardList[i].Value) + " " + rewardList[i].GetItemName((int)rewardList[i].Value > 1);
            }
            else {
                m_rewardList[i].gameObject.SetActive(false);
            }
        }
    }
}

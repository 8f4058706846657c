/*
 * Fills one guild list row from a Parse object: tier icon, name, member count against the tier
 * maximum, avatar, score, rank, and a blocking overlay when the guild has no leader. The friend
 * count is hidden on every fill, and callers can show it afterwards with SetFriendList. A null
 * object leaves the previous display but still hides the friend count.
 */
using UnityEngine;

public class GuildContentUI : MonoBehaviour {

    public tk2dBaseSprite m_tierIcon;
    public tk2dTextMesh m_friendCountLabel;
    public GameObject m_rankContent;
    public tk2dTextMesh m_rankingLabel;
    public UnityEngine.UI.Text m_nameLabel;
    public GuildAvatarUI m_avatarUI;
    public tk2dTextMesh m_memberCountLabel;
    public tk2dTextMesh m_scoreLabel;
    public tk2dBaseSprite m_overlay;

    public Parse.ParseObject GuildData { get { return m_guildData; } }
    public bool IsThisWeekScore { get { return m_isThisWeekScore; } }

    Parse.ParseObject m_guildData;
    Collider2D m_collider;
    bool m_isThisWeekScore;

    void Awake()
    {
        // The collider comes from this GameObject and must exist, because SetGuildData toggles it.
        m_collider = GetComponent<Collider2D>();
    }

    public void SetGuildData(Parse.ParseObject obj, bool thisWeekScore = true, int rank = -1)
    {
        m_guildData = obj;
        m_isThisWeekScore = thisWeekScore;

        if (obj != null)
        {
            int tier = GuildUtils.GetGuildTier(obj);
            m_tierIcon.SetSprite(GuildUtils.GetGuildTierIconSpriteName(tier));
            m_nameLabel.text = GuildUtils.GetGuildName(obj);
            m_memberCountLabel.text = GuildUtils.GetGuildMemberCount(obj).ToString()
                + "/" + GuildManager.Instance.GetMaxMemberCount(tier);
            m_avatarUI.SetGuildAvatarUI(GuildUtils.GetGuildAvatar(obj));

            // The stored score is shown when the caller does not require this week's score, or
            // when the stored score belongs to this week. Otherwise the row shows "0".
            if (thisWeekScore == false || GuildManager.Instance.IsThisWeekGuildScore(obj))
            {
                m_scoreLabel.text = UIUtils.ConvertToValueLabel(GuildUtils.GetGuildTotalScore(obj));
            }
            else
            {
                m_scoreLabel.text = "0";
            }

            // -1 means no rank was supplied, so the rank is read from the guild object.
            if (rank == -1)
            {
                rank = GuildUtils.GetGuildRank(obj);
            }

            // Negative values hide the rank. 0 shows the localized "no rank" text, 1 to 1000 show
            // the number, and anything larger shows ">1000". For example, 1500 displays ">1000".
            if (rank >= 0)
            {
                m_rankContent.gameObject.SetActive(true);
                if (rank <= 1000)
                {
                    if (rank > 0)
                        m_rankingLabel.text = rank.ToString();
                    else
                        m_rankingLabel.text = Language.Get("ui_no_rank");
                }
                else
                    m_rankingLabel.text = ">1000";
            }
            else
            {
                m_rankContent.gameObject.SetActive(false);
            }

            // A guild with no leader id is shown dimmed and cannot be tapped.
            if (string.IsNullOrEmpty(GuildUtils.GetGuildLeaderId(obj)))
            {
                m_overlay.gameObject.SetActive(true);
                m_collider.enabled = false;
            }
            else
            {
                m_overlay.gameObject.SetActive(false);
                m_collider.enabled = true;
            }
            
        }

        // Resets the friend count on every fill, so stale counts from a reused row do not show.
        SetFriendList(null);
    }

    public void SetFriendList(System.Collections.Generic.List<string> friendList)
    {
        if (friendList != null)
        {
            // The whole friend group, which is the label's parent, is shown or hidden together.
            m_friendCountLabel.transform.parent.gameObject.SetActive(true);
            m_friendCountLabel.text = friendList.Count.ToString();
        }
        else
        {
            m_friendCountLabel.transform.parent.gameObject.SetActive(false);
        }
    }
}

/*
 * Shows either an existing account found on the server or a new-user message, and keeps the chosen
 * user and a login flag for whoever reads this popup later.
 */
using Parse;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class PopupUserFoundUI : PopupUIBase
{
    public tk2dSprite m_alienSprite;
    public Text m_nameLabel;
    public tk2dTextMesh m_levelLabel;
    public tk2dTextMesh m_descLabel;

    public GameObject m_userContent;

    private bool m_isFBLogin;
    private ParseUser m_user;

    protected override void Awake()
    {
        base.Awake();
    }

    public bool IsFBLogin
    {
        get
        {
            return m_isFBLogin;
        }
    }

    public ParseUser User
    {
        get
        {
            return m_user;
        }
    }

    public void SetIsFBLogin(bool value)
    {
        m_isFBLogin = value;
    }

    /// <summary>
    /// Passing null hides the user details and shows the new-user text; otherwise it fills in the
    /// name, level and big sprite of the equipped alien.
    /// </summary>
    public void SetParseUser(ParseUser user)
    {
        m_user = user;

        if (user != null)
        {
            m_descLabel.text = Language.Get("msg_old_user_found", "Message");
            m_userContent.SetActive(true);

            m_nameLabel.text = ParseUtils.GetUserName(user);
            m_levelLabel.text = Language.Get("ui_level", "Common") + " " + ParseUtils.GetUserLevel(user);

            string alien = ParseUtils.GetUserEquippedAlien(user);
            AlienData data = Global.AlienCollectionData.FindAlienData(alien);
            m_alienSprite.SetSprite(AlienData.GetBigAlienSpriteName(data));
        }
        else
        {
            m_userContent.SetActive(false);
            m_descLabel.text = Language.Get("msg_new_user_found", "Message");
        }
    }
}

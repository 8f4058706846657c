/*
 * Fills a guild notice popup with a title and a message. SetGuildNotice picks a localized message
 * key from the notice's type, and the create and join helpers use fixed keys. All three end in
 * SetNotice, which sets the title and places the given text, in double quotes, into the message.
 */
using UnityEngine;
using Parse;

public class PopupGuildNoticeBox : PopupUIBase
{
	public tk2dTextMesh m_titleLabel;
	public UnityEngine.UI.Text m_msgLabel;

	public void SetGuildNotice(ParseObject notice)
	{
		string key;
		// Any notice type without its own case falls back to the generic notice key.
		switch (GuildUtils.GetGuildNoticeType(notice))
		{
		case GUILD_NOTICE_TYPE.ASSIGN_AS_LEADER:
			key = "msg_guild_notice_assign_leader";
			break;
		case GUILD_NOTICE_TYPE.ASSIGN_AS_SUB_LEAD:
			key = "msg_guild_notice_assign_sub_lead";
			break;
		case GUILD_NOTICE_TYPE.ASSIGN_AS_WARRIOR:
			key = "msg_guild_notice_assign_warrior";
			break;
		case GUILD_NOTICE_TYPE.KICK_OUT:
			key = "msg_guild_notice_kick";
			break;
		case GUILD_NOTICE_TYPE.LEAVE_GUILD:
			key = "msg_guild_notice_leave";
			break;
		default:
			key = "msg_guild_notice";
			break;
		}
		SetNotice(key, GuildUtils.GetGuildNoticeContent(notice));
	}

	public void SetCreateGuildNotice(string guildName)
	{
		SetNotice("msg_guild_notice_create", guildName);
	}

	public void SetJoinGuildNotice(string guildName)
	{
		SetNotice("msg_guild_notice_join", guildName);
	}

	private void SetNotice(string key, string guildName)
	{
		m_titleLabel.text = Language.Get("msg_guild_notice_title", "Message");
		// Every underscore in the template is replaced, so a template "Welcome to _" with the name
		// Foo becomes Welcome to "Foo".
		m_msgLabel.text = Language.Get(key, "Message").Replace("_", "\"" + guildName + "\"");
	}
}

/*
 * Shows a guild chat log, polls for new messages on a timer and sends the player's input behind a
 * cooldown. PopupAboutToShow clears the view and starts InitGuildMessages to load the latest
 * messages. Update then starts FetchGuildMessages every FETCH_FREQUENCY seconds, each continuing
 * from m_lastMsgDate. AddMessage places one UI.Text per message below the previous one, reusing
 * pooled or oldest texts so m_msgQueue never exceeds MAX_MSG_COUNT. The cooldown end date outlives
 * hiding, so a reopened popup resumes the countdown.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UI = UnityEngine.UI;

using Parse;

public class PopupGuildChatUI : PopupUIBase
{
	public GameObject m_msgPrefab;	
	public tk2dUIScrollableArea m_scrollArea;
	public tk2dUITextInput m_msgInput;
	public Transform m_msgRoot;
	public tk2dUIItem m_sendButton;
	public tk2dTextMesh m_sendBtnLabel;

	public float FETCH_FREQUENCY = 30.0f;
	public double INPUT_COOLDOWN_SEC = 5.0;
	private const float MSG_OFFSET_Y = 5.0f;

	/// <summary>
	/// m_msgQueue holds visible texts oldest first; m_msgPool holds texts hidden by ResetChat for
	/// reuse.
	/// </summary>
	private Queue<UI.Text> m_msgQueue;
	private Stack<UI.Text> m_msgPool;
	
	private DateTime m_lastMsgDate;

	private UI.Text m_lastText;
	private float m_totalMsgHeight;

	private bool m_isInputInCD;
	/// <summary>
	/// Fraction of the polling interval elapsed; a negative value pauses polling while a fetch is
	/// in flight.
	/// </summary>
	private float m_fetchTime;
	private DateTime m_msgCooldownEndDate;

	private bool m_isInputMovedUp;

	protected override void Awake()
	{
		base.Awake();
		m_msgQueue = new Queue<UI.Text>(GuildManager.MAX_MSG_COUNT);
		m_msgPool = new Stack<UI.Text>();

		// Starting the cooldown end at now means the first StartInputCooldown finds no cooldown
		// and enables the send button.
		m_msgCooldownEndDate = TimeManager.Instance.GetLocalDate();
	}

	void Update()
	{
		if(!m_isActive)
			return;

		if(m_fetchTime >= 0.0f)
		{
			// Dividing by FETCH_FREQUENCY makes the value reach 1 after that many seconds, 30 s
			// with the initial value.
			m_fetchTime += Time.deltaTime / FETCH_FREQUENCY;
			if(m_fetchTime >= 1.0f)
			{
				StartCoroutine (FetchGuildMessages());
			}
		}

		// Raises the whole popup by 280 units while the input has focus and lowers it when focus
		// is lost; m_isInputMovedUp limits this to one move per change.
		if(m_msgInput.IsFocus)
		{
			if(!m_isInputMovedUp)
				MoveChatRoom(true);
		}
		else if(m_isInputMovedUp)
		{
			MoveChatRoom(false);
		}
	}

	public override void PopupAboutToShow ()
	{
		base.PopupAboutToShow();

		ResetChat();

		m_lastText = null;
		m_totalMsgHeight = 0.0f;
		m_fetchTime = 0.0f;

		MoveChatRoom(false);

		StartCoroutine (InitGuildMessages());
		// Rechecks the stored cooldown end, so a countdown begun before hiding carries on.
		StartCoroutine (StartInputCooldown());
	}

	public override void PopupAboutToHide ()
	{
		base.PopupAboutToHide();
		// This also stops pending queries and the cooldown countdown; PopupAboutToShow restarts
		// them.
		StopAllCoroutines();
	}

	private void MoveChatRoom(bool up)
	{	
		var pos = transform.localPosition;
		if(up)
			pos.y = 280.0f;
		else
			pos.y = 0.0f;

		transform.localPosition = pos;
		m_isInputMovedUp = up;
	}
	
	private void ResetChat()
	{
		while(m_msgQueue.Count > 0)
		{
			var text = m_msgQueue.Dequeue();
			text.gameObject.SetActive(false);
			m_msgPool.Push(text);
		}
	}

	private void AddMessage(ParseObject msgObj)
	{
		var userId = GuildUtils.GetGuildChatUserId(msgObj);
		var playerName = GuildUtils.GetGuildChatPlayerName(msgObj);
		
		var message = GuildUtils.GetGuildChatMessage(msgObj);
		var noticeType = GuildUtils.GetGuildChatNoticeType(msgObj);
		
		var createdDate = msgObj.CreatedAt.Value;
		
		UI.Text text = null;
		
		bool newText = false;
		
		float prevMsgOffsetY = 0.0f;
		
		// A text comes from the pool first, then by recycling the oldest visible one once
		// MAX_MSG_COUNT are shown, and only otherwise from the prefab.
		if(m_msgPool.Count > 0)
		{
			text = m_msgPool.Pop();
			text.gameObject.SetActive(true);
		}
		else if(m_msgQueue.Count == GuildManager.MAX_MSG_COUNT)
		{
			text = m_msgQueue.Dequeue();
			
			// The height is read before the text is replaced, so it measures the message leaving
			// the log; the root is later shifted up by this amount.
			prevMsgOffsetY = text.preferredHeight + MSG_OFFSET_Y;
			
			m_totalMsgHeight -= (text.preferredHeight + MSG_OFFSET_Y);
		}
		else
		{
			newText = true;
			
			GameObject msgObj2 = Instantiate(m_msgPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			text = msgObj2.GetComponent<UI.Text>();
			text.rectTransform.SetParent(m_msgRoot, true);
		}
		
		var localPos = Vector3.zero;
		// Each message sits below the previous one by that one's height plus MSG_OFFSET_Y: a last
		// text at y -40 with height 20 puts the new one at -65.
		if(m_lastText != null)
		{
			localPos = m_lastText.rectTransform.localPosition;
			localPos.y = localPos.y - (m_lastText.preferredHeight + MSG_OFFSET_Y);
		}
		
		text.rectTransform.localPosition = localPos;
		
		if(noticeType == GUILD_NOTICE_TYPE.NONE)
		{
			// The player's own messages use this fixed green; others take a colour from the
			// sender's role.
			string colorCode = "#00dc34";
			if(userId != ParseManager.Instance.GetUserId())
			{
				GUILD_ROLE role = GuildManager.Instance.GetUserRole(userId);
				colorCode = GuildUtils.GetGuildChatColorCode(role);
			}
			
			text.color = Color.white;
			
			StringBuilder sb = new StringBuilder();
			// Gives rich text like "[14:05] <color=#00dc34>Name</color>: hi", with the time
			// converted to local.
			sb.AppendFormat("[{0}] <color={1}>{2}</color>: {3}", createdDate.ToLocalTime().ToString("HH:mm"), colorCode, playerName, message);
			text.text = sb.ToString();
		}
		else
		{
			string localizeCode = string.Empty;
			Color textColor = new Color(0.2f, 0.64f, 0.79f);
			
			switch(noticeType)
			{
			case GUILD_NOTICE_TYPE.ASSIGN_AS_LEADER:
				localizeCode = "msg_guild_chat_notice_assign_leader";
				break;
			case GUILD_NOTICE_TYPE.ASSIGN_AS_SUB_LEAD:
				localizeCode = "msg_guild_chat_notice_assign_sub_lead";
				break;
			case GUILD_NOTICE_TYPE.ASSIGN_AS_WARRIOR:
				localizeCode = "msg_guild_chat_notice_assign_warrior";
				break;
			case GUILD_NOTICE_TYPE.KICK_OUT:
				textColor.r = 0.46f;
				textColor.g = 0.39f;
				textColor.b = 0.29f;
				localizeCode = "msg_guild_chat_notice_kick";
				break;
			case GUILD_NOTICE_TYPE.LEAVE_GUILD:
				textColor.r = 0.46f;
				textColor.g = 0.39f;
				textColor.b = 0.29f;
				localizeCode = "msg_guild_chat_leave_guild";
				break;
			}
			
			string msg = Language.Get(localizeCode, "Message");
			
			// Localized notices mark the player name with "_", and every underscore is replaced.
			text.text = msg.Replace("_", playerName);
			text.color = textColor;
		}
		
		m_totalMsgHeight += (text.preferredHeight + MSG_OFFSET_Y);
		m_scrollArea.ContentLength = m_totalMsgHeight;
		
		if(!newText)
			m_msgRoot.Translate(0.0f, prevMsgOffsetY, 0.0f);
		
		// Value 1 puts the scroll area at the end of its range, where the newest message was just
		// placed.
		m_scrollArea.Value = 1.0f;
		
		m_msgQueue.Enqueue(text);
		
		m_lastText = text;
	}
	
	public void SendButtonDown(tk2dUIItem item)
	{		
		ButtonDown(item);
		ButtonClicked(item);
		
		// Empty input is ignored; otherwise the cooldown starts at once, before the send result is
		// known.
		if(m_msgInput.Text.Length > 0)
		{
			var cd = TimeSpan.FromSeconds(INPUT_COOLDOWN_SEC);
			m_msgCooldownEndDate = TimeManager.Instance.GetLocalDate().Add(cd);
			StartCoroutine(StartInputCooldown());

			StartCoroutine(SendGuildMessage());
		}
	}

	private IEnumerator StartInputCooldown()
	{
		if(TimeManager.Instance.GetLocalDate() < m_msgCooldownEndDate)
		{
			m_isInputInCD = true;
			UIUtils.SetButtonEnabled(m_sendButton, false, BUTTON_STYLE.BLUE, BUTTON_STYLE.DARK_GREY);
		}
		else
		{
			m_isInputInCD = false;
		}

		while(m_isInputInCD)
		{
			var remainTime = m_msgCooldownEndDate.Subtract(TimeManager.Instance.GetLocalDate());
			
			m_sendBtnLabel.text = remainTime.TotalSeconds.ToString("0");		
			if(TimeManager.Instance.GetLocalDate() < m_msgCooldownEndDate)
				yield return null;
			else
				m_isInputInCD = false;
		}
		
		m_sendBtnLabel.text = Language.Get("ui_send", "Common");
		UIUtils.SetButtonEnabled(m_sendButton, true, BUTTON_STYLE.BLUE, BUTTON_STYLE.DARK_GREY);
	}

	private IEnumerator SendGuildMessage()
	{
		var sr = new ParseGuildResult();
		StartCoroutine(GuildManager.Instance.SendGuildChat(sr, m_msgInput.Text));
		while(!sr.IsCompleted)
			yield return null;
		if(sr.Success)
		{
			// The input is cleared only on success, so a failed send keeps the text.
			m_msgInput.Text = string.Empty;
			StartCoroutine(FetchGuildMessages());
		}
	}

	private IEnumerator InitGuildMessages()
	{
		if(GuildManager.Instance.Guild != null)
		{
			m_manager.ShowProgressUI();
			var qr = new ParseQueryResults();
			StartCoroutine(GuildManager.Instance.QueryFirstGuildMessages(qr, GuildUtils.GetGuildId(GuildManager.Instance.Guild), GuildManager.MAX_MSG_COUNT));
			while(!qr.IsCompleted)
				yield return null;
			m_manager.HideProgressUI();

			if(qr.Success)
			{
				var msgList = new List<ParseObject>(GuildManager.MAX_MSG_COUNT);
				foreach(var obj in qr.Results)
				{
					msgList.Add(obj);
				}

				// Walks the results from last to first; index 0 is added last and its date becomes
				// m_lastMsgDate, where later fetches start.
				for(int i = msgList.Count-1; i >= 0; i--)
				{
					AddMessage(msgList[i]);
					if(i == 0)
					{
						m_lastMsgDate = msgList[i].CreatedAt.Value;
						GuildManager.Instance.SetLastSeenMsgId(msgList[i].ObjectId);
					}
				}
			}
		}
	}
	
	private IEnumerator FetchGuildMessages()
	{
		if(GuildManager.Instance.Guild != null)
		{
			// Pauses Update's timer so no second fetch starts while this query runs; the timer
			// restarts at 0 whether or not the query succeeds.
			m_fetchTime = -1.0f;

			var qr = new ParseQueryResults();
			StartCoroutine(GuildManager.Instance.QueryGuildMessages(qr, GuildUtils.GetGuildId(GuildManager.Instance.Guild), this.m_lastMsgDate));
			while(!qr.IsCompleted)
				yield return null;

			m_fetchTime = 0;

			if(qr.Success)
			{
				foreach(var obj in qr.Results)
				{
					// Results are added in their returned order, each advancing m_lastMsgDate and
					// the last-seen message id.
					AddMessage(obj);
					m_lastMsgDate = obj.CreatedAt.Value;
					GuildManager.Instance.SetLastSeenMsgId(obj.ObjectId);
				}
			}
		}
	}
}

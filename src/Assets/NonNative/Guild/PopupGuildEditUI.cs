/*
 * Runs the create-or-edit guild form. SetGuildInfo picks the mode from whether a guild object is
 * given, and PopupAboutToShow fills a default name, description and random avatar only in create
 * mode. The avatar lives in m_avatarUI, which the avatar picker edits in place and which is sent
 * to GuildManager with the description and guild type. Creating checks gems and the name, runs
 * CreateGuild, charges the cost and saves the user before raising OnCreateGuildCallback. Editing
 * runs EditGuild and raises OnEditGuildCallback, and both callbacks are cleared on hide.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Parse;

using UI = UnityEngine.UI;

public class PopupGuildEditUI : PopupUIBase 
{
	public delegate void PopupGuildEditUIDelegate(PopupGuildEditUI popup);

	private const GUILD_TYPE DEFAULT_PERMISSION = GUILD_TYPE.PUBLIC;

	public GuildAvatarUI m_avatarUI;
	public GameObject m_nameCanvas;
	public tk2dTextMesh m_titleLabel;
	public UI.Text m_nameLabel;
	public tk2dUITextInput m_nameInput;
	public tk2dUITextInput m_descInput;
	public tk2dTextMesh m_guildTypeLabel;
	public tk2dTextMesh m_gemCountLabel;
	public GameObject m_createButton;
	public GameObject m_confirmEditButton;
	public tk2dTextMesh m_nameInstructionLabel;

	public event PopupGuildEditUIDelegate OnEditGuildCallback;
	public event PopupGuildEditUIDelegate OnCreateGuildCallback;
	
	private GUILD_TYPE m_guildType;

	private ParseObject m_guildData;
	
	protected override void Awake()
	{
		base.Awake();
		m_gemCountLabel.text = Global.GameData.GUILD_CREATE_COST.ToString();
	}

	public override void PopupAboutToShow ()
	{
		base.PopupAboutToShow();
		
		// In edit mode SetGuildInfo has already filled these fields, so it must run before the
		// popup is shown.
		if(m_guildData == null)
		{
			m_nameInput.Text = string.Empty;
			m_descInput.Text = Language.Get("msg_default_guild_desc", "Message");

			RandomizeAvatarUI();
		}
	}

	public override void PopupAboutToHide ()
	{
		base.PopupAboutToHide();
		// Subscribers are dropped on every hide, so callers must subscribe again each time they
		// open the popup.
		OnEditGuildCallback = null;
		OnCreateGuildCallback = null;
	}

	public void SetGuildInfo(ParseObject obj)
	{
		m_guildData = obj;
		if(obj != null)
		{
			// In edit mode the name becomes a fixed label instead of an input, and the
			// confirm-edit button replaces the create button.
			m_nameInstructionLabel.gameObject.SetActive(false);
			m_nameCanvas.SetActive(true);
			m_confirmEditButton.SetActive(true);
			
			m_nameInput.gameObject.SetActive(false);
			m_createButton.SetActive(false);
			
			m_guildType = GuildUtils.GetGuildType(obj);
			
			m_titleLabel.text = Language.Get("ui_edit", "Common");
			m_nameLabel.text = GuildUtils.GetGuildName(obj);
			
			m_descInput.Text = GuildUtils.GetGuildDescription(obj);
			
			m_avatarUI.SetGuildAvatarUI(GuildUtils.GetGuildAvatar(obj));
		}
		else
		{
			m_nameInstructionLabel.gameObject.SetActive(true);
			m_nameCanvas.gameObject.SetActive(false);
			m_confirmEditButton.SetActive(false);
			
			m_nameInput.gameObject.SetActive(true);
			m_createButton.SetActive(true);
			
			m_guildType = GUILD_TYPE.PUBLIC;
			m_titleLabel.text = Language.Get("ui_guild", "Common");
		}
		
		UpdateGuildTypeLabel();
	}

	private void UpdateGuildTypeLabel()
	{
		int guildTypeId = (int)m_guildType;
		// Label key is "ui_guild_type_" plus the enum's integer value, so each guild type needs a
		// matching localized entry.
		m_guildTypeLabel.text = Language.Get("ui_guild_type_" + guildTypeId.ToString(), "Common");
	}

	private void RandomizeAvatarUI()
	{
		int tier = GuildManager.Instance.GetDefaultTier();
		if(m_guildData != null)
			tier = GuildUtils.GetGuildTier(m_guildData);

		// Random.Range with ints excludes the upper bound, so only unlocked shapes are picked: at
		// the default tier, frames 0-1 and icons 0-2.
		int unlockCount = PopupGuildAvatarUI.GetFrameUnlockCount(tier);
		var randFrameIdx = UnityEngine.Random.Range(0, unlockCount);
		m_avatarUI.SetFrameIndex(randFrameIdx);
	
		var randColorIdx = GuildManager.Instance.GetRandomGuildBgColorIndex();
		m_avatarUI.SetFrameColor(randColorIdx);

		unlockCount = PopupGuildAvatarUI.GetIconUnlockCount(tier);
		var randIconIdx = UnityEngine.Random.Range(0, unlockCount);
		m_avatarUI.SetIconIndex(randIconIdx);
		
		randColorIdx = GuildManager.Instance.GetRandomGuildIconColorIndex();
		m_avatarUI.SetIconColor(randColorIdx);
	}
	
	public void NextGuildTypeButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		
		// Forward cycling wraps from PUBLIC to APPROVAL; every other value steps to the next enum
		// value.
		if(m_guildType == GUILD_TYPE.PUBLIC)
			m_guildType = GUILD_TYPE.APPROVAL;
		else
			m_guildType = m_guildType + 1;
		
		UpdateGuildTypeLabel();
	}

	public void PrevGuildTypeButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		
		// Backward cycling wraps value 0 to PUBLIC; every other value steps back one.
		if(m_guildType == 0)
			m_guildType = GUILD_TYPE.PUBLIC;
		else
			m_guildType = m_guildType - 1;
		
		UpdateGuildTypeLabel();
	}
	
	public void EditAvatarButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);

		var popup = (PopupGuildAvatarUI)m_manager.GetPopup(POPUP_TYPE.GUILD_AVATAR);
		// The picker gets this popup's avatar as its reference, so confirming there writes the new
		// look straight into m_avatarUI.
		popup.SetGuildAvatarReference(m_avatarUI);
		m_manager.ShowPopup(popup);
	}
	
	public void ShuffleAvatarButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		RandomizeAvatarUI();
	}
	
	public void ConfirmEditButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		StartCoroutine(EditGuildCoroutine());
	}

	public void CreateGuildButtonClicked(tk2dUIItem item)
	{
		ButtonClicked(item);
		
		// Checks run in order: enough gems (else the gem shop opens for the cost), a valid name,
		// then at least UIUtils.MIN_NAME_LENGTH characters.
		if(ParseManager.Instance.GetGem() >= (int)Global.GameData.GUILD_CREATE_COST)
		{	
			if(FileUtils.IsNameValid(m_nameInput.Text))
			{
				if(m_nameInput.Text.Length >= UIUtils.MIN_NAME_LENGTH)
				{	
					StartCoroutine (CreateGuildCoroutine());
				}
				else
				{
					string msg = Language.Get("msg_short_name_error", "Message");
					m_manager.ShowBasicMessagePopup(msg);
				}
			}
			else
			{
				string msg = Language.Get("msg_name_error", "Message");
				m_manager.ShowBasicMessagePopup(msg);
			}	
		}
		else
		{
			m_manager.ShowGemShop((int)Global.GameData.GUILD_CREATE_COST);
		}
	}

	public IEnumerator EditGuildCoroutine()
	{
		m_manager.ShowProgressUI();
		
		var sr = new ParseGuildResult();
		var guildId = GuildUtils.GetGuildId(m_guildData);
		// Sends the current description, avatar and type; the guild name is not part of an edit.
		StartCoroutine(GuildManager.Instance.EditGuild(sr, guildId, m_descInput.Text, m_avatarUI, m_guildType));
		
		while(!sr.IsCompleted)
		{	
			yield return null;
		}

		m_manager.HideProgressUI();
		
		if(sr.Success)
		{
			if(OnEditGuildCallback != null)
			{
				OnEditGuildCallback(this);
			}
			
			m_manager.HidePopup();
		}
		else
		{
			m_manager.ShowBasicMessagePopup(sr.GetGuildErrorMessage());
		}
	}
	
	public IEnumerator CreateGuildCoroutine()
	{
		m_manager.ShowProgressUI();
		
		var sr = new ParseGuildResult();
		StartCoroutine(GuildManager.Instance.CreateGuild(sr, m_nameInput.Text, m_descInput.Text, m_avatarUI, m_guildType));
		while(!sr.IsCompleted)
			yield return null;

		m_manager.HideProgressUI();
		
		if(sr.Success)
		{
			m_manager.ShowProgressUI();
			
			// Gems are deducted only after the server has created the guild, then the user is
			// saved. The callback, analytics call and hiding all wait for that save to succeed.
			ParseManager.Instance.SetGem(-(int)Global.GameData.GUILD_CREATE_COST, true);
			var saveSr = new ParseResult();
			StartCoroutine(ParseManager.Instance.SaveUser(saveSr));
			
			while(!saveSr.IsCompleted)
				yield return null;

			m_manager.HideProgressUI();

			if(saveSr.Success)
			{
				if(OnCreateGuildCallback != null)
					OnCreateGuildCallback(this);
				
				// Send Analytic About Guild Tier - Create.
				AnalyticManager.Instance.SendGuildTierLevelUp (GuildManager.Instance.GetDefaultTier());
				
				m_manager.HidePopup();
			}
		}
		else
		{
			m_manager.ShowBasicMessagePopup(sr.GetGuildErrorMessage());
		}
	}
}

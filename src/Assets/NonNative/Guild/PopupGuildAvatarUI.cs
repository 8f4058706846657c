/*
 * Builds an avatar picker that edits a preview GuildAvatarUI and copies it to a caller's avatar on
 * confirm. There are four toggle-button groups: frame shape, frame colour, icon shape and icon
 * colour. Awake creates all buttons once from prefabs, the grid settings and GuildManager's colour
 * tables. Each group's OnChange handler moves a selection marker and writes the chosen index into
 * m_avatarUI. SetGuildAvatarReference must run before confirming, since ConfirmButtonClicked
 * writes back through the stored reference. Shapes beyond the guild's tier get unlock-tier labels.
 */
using UnityEngine;

public class PopupGuildAvatarUI : PopupUIBase
{
	/// <summary>
	/// Shapes unlock in groups: a first group at the default tier, then this many more per tier
	/// step, as GetFrameUnlockCount and GetIconUnlockCount count them.
	/// </summary>
	public const int FIRST_TIER_FRAME_COUNT = 2;
	public const int NEXT_TIER_FRAME_COUNT = 2;

	public const int FIRST_TIER_ICON_COUNT = 3;
	public const int NEXT_TIER_ICON_COUNT = 3;

	public GameObject m_framePrefab;
	public GameObject m_iconPrefab;
	public GameObject m_colorPrefab;

	public GuildAvatarUI m_avatarUI;

	public Transform m_frameRoot;
	public tk2dUIToggleButtonGroup m_frameToggleGroup;

	public Transform m_frameColorRoot;
	public tk2dUIToggleButtonGroup m_frameColorToggleGroup;

	public Transform m_iconRoot;
	public tk2dUIToggleButtonGroup m_iconToggleGroup;

	public Transform m_iconColorRoot;
	public tk2dUIToggleButtonGroup m_iconColorToggleGroup;

	public Transform m_frameSelection;
	public Transform m_frameColorSelection;
	public Transform m_iconSelection;
	public Transform m_iconColorSelection;

	public Vector2 m_frameGrid;
	public Vector2 m_iconGrid;

	public Vector2 m_frameOffset;
	public Vector2 m_iconOffset;
	public Vector2 m_colorOffset;

	private GuildAvatarUnlockUI[] m_frameUnlockUIs;
	private GuildAvatarUnlockUI[] m_iconUnlockUIs;

	/// <summary>
	/// Avatar supplied by the caller; it changes only in ConfirmButtonClicked.
	/// </summary>
	private GuildAvatarUI m_avatarUIRef;

	protected override void Awake()
	{	
		base.Awake();

		int count = (int)(m_frameGrid.x * m_frameGrid.y);
		m_frameUnlockUIs = new GuildAvatarUnlockUI[count];
		tk2dUIToggleButton[] framesButtons = new tk2dUIToggleButton[count];
		for(int i = 0; i < (int)m_frameGrid.x; i++)
		{
			for(int j = 0; j < (int)m_frameGrid.y; j++)
			{
				GameObject go = Instantiate(m_framePrefab, Vector3.zero, Quaternion.identity) as GameObject;
				go.transform.parent = m_frameRoot;
				go.transform.localPosition = new Vector3((float)i * m_frameOffset.x, (float)j * m_frameOffset.y, 0.0f);
				
				tk2dUIToggleButton button = go.GetComponent<tk2dUIToggleButton>();
				// Index runs down each column first. With a 3-row grid, column 1 row 2 gives 2 +
				// 3*1 = 5. That index names the sprite "frame_06" and fixes the order of the
				// toggle group and the unlock labels.
				int index = j + (int)m_frameGrid.y*i;
				framesButtons[index] = button;
				
				string spriteName = "frame_" + (index+1).ToString("00");
				tk2dBaseSprite sprite = go.GetComponent<tk2dBaseSprite>();
				sprite.SetSprite(spriteName);
				
				m_frameUnlockUIs[index] = go.GetComponent<GuildAvatarUnlockUI>();
			}
		}
		
		m_frameToggleGroup.AddNewToggleButtons(framesButtons);
		m_frameToggleGroup.OnChange += OnFrameToggleGroupChanged;
		m_frameToggleGroup.SelectedIndex = 0;


		// One swatch per background colour, in a single row; a button's position in this array is
		// the colour index passed to SetFrameColor.
		tk2dUIToggleButton[] colorsButtons = new tk2dUIToggleButton[GuildManager.Instance.m_guildBgColors.Length];
		for(int i = 0; i < GuildManager.Instance.m_guildBgColors.Length; i++)
		{
			GameObject go = Instantiate(m_colorPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			go.transform.parent = m_frameColorRoot;
			go.transform.localPosition = new Vector3((float)i * m_colorOffset.x, 0.0f, 0.0f);
			
			tk2dBaseSprite sprite = go.GetComponent<tk2dBaseSprite>();
			sprite.color = GuildManager.Instance.m_guildBgColors[i];
			
			tk2dUIToggleButton button = go.GetComponent<tk2dUIToggleButton>();
			colorsButtons[i] = button;
		}
		
		m_frameColorToggleGroup.AddNewToggleButtons(colorsButtons);
		m_frameColorToggleGroup.OnChange += OnFrameColorToggleGroupChanged;
		m_frameColorToggleGroup.SelectedIndex = 0;


		count = (int)(m_iconGrid.x * m_iconGrid.y);
		m_iconUnlockUIs = new GuildAvatarUnlockUI[count];
		tk2dUIToggleButton[] iconButtons = new tk2dUIToggleButton[count];
		for(int i = 0; i < (int)m_iconGrid.x; i++)
		{
			for(int j = 0; j < (int)m_iconGrid.y; j++)
			{
				GameObject go = Instantiate(m_iconPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				go.transform.parent = m_iconRoot;
				go.transform.localPosition = new Vector3((float)i * m_iconOffset.x, (float)j * m_iconOffset.y, 0.0f);
				
				tk2dUIToggleButton button = go.GetComponent<tk2dUIToggleButton>();
				int index = j + (int)m_iconGrid.y*i;
				iconButtons[index] = button;
				
				string spriteName = "totem_" + (index+1).ToString("00");
				tk2dBaseSprite sprite = go.GetComponent<tk2dBaseSprite>();
				sprite.SetSprite(spriteName);
				
				m_iconUnlockUIs[index] = go.GetComponent<GuildAvatarUnlockUI>();
			}
		}
		
		m_iconToggleGroup.AddNewToggleButtons(iconButtons);
		m_iconToggleGroup.OnChange += OnIconToggleGroupChanged;
		m_iconToggleGroup.SelectedIndex = 0;
		
		colorsButtons = new tk2dUIToggleButton[GuildManager.Instance.m_guildIconColors.Length];
		for(int i = 0; i < GuildManager.Instance.m_guildIconColors.Length; i++)
		{
			GameObject go = Instantiate(m_colorPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			go.transform.parent = m_iconColorRoot;
			go.transform.localPosition = new Vector3((float)i * m_colorOffset.x, 0.0f, 0.0f);
			
			tk2dBaseSprite sprite = go.GetComponent<tk2dBaseSprite>();
			sprite.color = GuildManager.Instance.m_guildIconColors[i];
			
			tk2dUIToggleButton button = go.GetComponent<tk2dUIToggleButton>();
			colorsButtons[i] = button;
		}
		
		m_iconColorToggleGroup.AddNewToggleButtons(colorsButtons);
		m_iconColorToggleGroup.OnChange += OnIconColorToggleGroupChanged;
		m_iconColorToggleGroup.SelectedIndex = 0;
	}
	
	public override void PopupAboutToShow ()
	{
		base.PopupAboutToShow();

		// Syncs the four groups to the preview avatar so the picker opens on its current choices.
		m_frameToggleGroup.SelectedIndex = m_avatarUI.FrameIndex;
		m_frameColorToggleGroup.SelectedIndex = m_avatarUI.FrameColorIndex;
		m_iconToggleGroup.SelectedIndex = m_avatarUI.IconIndex;
		m_iconColorToggleGroup.SelectedIndex = m_avatarUI.IconColorIndex;

		UpdateUnlockAvatarUIs();
	}

	/// <summary>
	/// The same SetGuildAvatarUI call is used in the other direction by ConfirmButtonClicked to
	/// write the preview back.
	/// </summary>
	public void SetGuildAvatarReference(GuildAvatarUI avatar)
	{
		m_avatarUIRef = avatar;
		m_avatarUI.SetGuildAvatarUI(avatar);
	}

	/// <summary>
	/// Returns the current sprite's name, or an empty string when the button has no tk2dBaseSprite.
	/// </summary>
	private string GetToggleButtonSpriteName(tk2dUIToggleButton item)
	{
		var sprite = item.GetComponent<tk2dBaseSprite>();
		if(sprite != null)
			return sprite.CurrentSprite.name;
		else
			return string.Empty;
	}

	private void UpdateUnlockAvatarUIs()
	{
		// Uses the player's guild tier when there is a guild, else the default tier.
		int tier = GuildManager.Instance.GetDefaultTier();
		if(GuildManager.Instance.Guild != null)
			tier = GuildUtils.GetGuildTier(GuildManager.Instance.Guild);
		// previousTier is the tier the current group needs; it starts at the default tier and
		// drops by one after each group. With default tier 5 and guild tier 3, frames 0-5 need
		// tiers 5, 4 and 3 and get -1. Frames 6-7 need tier 2 and are labelled 2.
		int previousTier = GuildManager.Instance.GetDefaultTier();

		// Frames
		int unlockCount = NEXT_TIER_FRAME_COUNT;
		for(int i = 0; i < m_frameUnlockUIs.Length; i++)
		{
			if(tier <= previousTier)
			{
				m_frameUnlockUIs[i].SetUnlockTierLabel(-1);
			}
			else
			{
				m_frameUnlockUIs[i].SetUnlockTierLabel(previousTier);
			}

			unlockCount--;
			if(unlockCount == 0)
			{
				previousTier--;
				unlockCount = NEXT_TIER_FRAME_COUNT; 
			}
		}	

		// Restarts the tier count for icons, whose groups are NEXT_TIER_ICON_COUNT long.
		previousTier = GuildManager.Instance.GetDefaultTier();
		// Icon
		unlockCount = NEXT_TIER_ICON_COUNT;
		for(int i = 0; i < m_iconUnlockUIs.Length; i++)
		{
			if(tier <= previousTier)
			{
				m_iconUnlockUIs[i].SetUnlockTierLabel(-1);
			}
			else
			{
				m_iconUnlockUIs[i].SetUnlockTierLabel(previousTier);
			}
			
			unlockCount--;
			if(unlockCount == 0)
			{
				previousTier--;
				unlockCount = NEXT_TIER_ICON_COUNT; 
			}
		}	
	}

	public override void ConfirmButtonClicked(tk2dUIItem item)
	{
		base.ConfirmButtonClicked(item);
		// Pushes the edited preview back into the avatar given to SetGuildAvatarReference.
		m_avatarUIRef.SetGuildAvatarUI(m_avatarUI);
		m_manager.HidePopup();
	}
	
	private void OnFrameToggleGroupChanged(tk2dUIToggleButtonGroup toggleGroup)
	{
		// Moves the highlight marker onto the selected button; this uses local positions, so
		// marker and buttons must share one parent space to line up.
		m_frameSelection.transform.localPosition = toggleGroup.SelectedToggleButton.transform.localPosition;
		m_avatarUI.SetFrameIndex(toggleGroup.SelectedIndex);
	}
	
	private void OnFrameColorToggleGroupChanged(tk2dUIToggleButtonGroup toggleGroup)
	{
		m_frameColorSelection.transform.localPosition = toggleGroup.SelectedToggleButton.transform.localPosition;
		m_avatarUI.SetFrameColor(toggleGroup.SelectedIndex);
	}
	
	private void OnIconToggleGroupChanged(tk2dUIToggleButtonGroup toggleGroup)
	{
		m_iconSelection.transform.localPosition = toggleGroup.SelectedToggleButton.transform.localPosition;
		m_avatarUI.SetIconIndex(toggleGroup.SelectedIndex);
	}
	
	private void OnIconColorToggleGroupChanged(tk2dUIToggleButtonGroup toggleGroup)
	{
		m_iconColorSelection.transform.localPosition = toggleGroup.SelectedToggleButton.transform.localPosition;
		m_avatarUI.SetIconColor(toggleGroup.SelectedIndex);
	}

	/// <summary>
	/// Frames available at a tier: with default tier 5, tier 3 gives 2 + (5-3)*2 = 6, so indices
	/// 0-5 are usable.
	/// </summary>
	public static int GetFrameUnlockCount(int tier)
	{
		tier = GuildManager.Instance.GetDefaultTier() - tier;
		return FIRST_TIER_FRAME_COUNT + tier * NEXT_TIER_FRAME_COUNT;
	}

	/// <summary>
	/// Same count for icons: with default tier 5, tier 4 gives 3 + 1*3 = 6.
	/// </summary>
	public static int GetIconUnlockCount(int tier)
	{
		tier = GuildManager.Instance.GetDefaultTier()  - tier;
		return FIRST_TIER_ICON_COUNT + tier * NEXT_TIER_ICON_COUNT;
	}
}

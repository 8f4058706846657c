/*
 * Runs the alien collection screen. It fills a grid of slots from each alien's saved level info
 * and shows a plate with upgrade and equip buttons under the selected slot. It also runs a
 * two-panel upgrade view that slides between owned aliens, and a hatch flow that spends DNA and
 * gold to add an alien or a star. Each change goes through ParseManager and is saved by a
 * coroutine that polls a ParseResult, and the UI refreshes only on success. m_isEvolveMenuTweening
 * locks the buttons while a slide, plate, upgrade or hatch animation runs, and m_alienSlotIndex
 * (-1 for none) picks the slot each upgrade and equip path reads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;
using UnityEngine.UI;
using DG.Tweening;

public class EvolveMenuController : UIBaseController
{
    public TutorialMenuManager m_tutorialMenuManager;

    [HideInInspector] public tk2dSpriteCollectionData m_alienJumpCollection1;
    [HideInInspector] public tk2dSpriteCollectionData m_alienJumpCollection2;

    /// <summary>
    /// m_row * m_column slots are created in InitAlienSlots, so the defaults give 24 slots.
    /// </summary>
    public int m_row = 6;
    public int m_column = 4;

    public ResourceToolbar m_resourceToolbar;
    public GameObject m_alienSlotPrefab;
    public TouchInputUI m_touchInput;
    public tk2dUIScrollableArea m_scrollArea;
    public Transform m_scrollRoot;
    public tk2dTextMesh m_hatchLabel;
    public tk2dTextMesh m_hatchGoldLabel;
    public tk2dSpriteAnimator m_equipFlashAnim;
    
    // Scroll View Settings
    public Vector2 m_slotOffset;
    /// <summary>
    /// How far the selected slot is lifted from its grid position while the plate is shown.
    /// </summary>
    public float m_selectedSlotOffsetY = 20f;

    // Hatch Button Sliders
    public PowerIndicatorUI m_leftSlider;
    public PowerIndicatorUI m_rightSlider;
    
    public tk2dBaseSprite[] m_glowBarSprites;
    public tk2dBaseSprite m_overlay;

    // Root
    public Transform[] m_incubatorRoot;
    public Transform m_evolveRoot;

    public GameObject m_upgradeMaxRoot;
    public GameObject m_upgradeResourceRoot;
    public tk2dTextMesh m_goldLabel;
    public tk2dSprite m_sparkIcon;
    public tk2dTextMesh m_sparkLabel;
    public tk2dSprite[] m_dnaIcons;
    public tk2dTextMesh[] m_dnaLabels;
    public tk2dSprite[] m_dnaSampleIcons;
    public RotationWarpEffect m_warpEffect;
    public tk2dBaseSprite m_selectedAlienSprite;
    /// <summary>
    /// Added to the marker distance in Start to get the scroll area's visible length.
    /// </summary>
    public float m_plateLowerScrollOffset = -150f;
    
    public tk2dUIItem m_useButton;
    public tk2dTextMesh m_useButtonLabel;
    public tk2dSprite m_bigAlienSprite;
    public tk2dSprite m_bigAlienGlowLight;
    public tk2dBaseSprite m_sliderLight;

    /// <summary>
    /// Two panels take turns: m_evolveMenuIndex (0 or 1) marks the one on screen, and the other
    /// waits off screen for the next slide.
    /// </summary>
    public EvolveMenuUI[] m_evolveMenus;
    public float m_slideDuration = 0.15f;
    public float m_evolveMenuOffsetX = 700f;

    /// <summary>
    /// Seconds a slot must be held before its info popup opens (see Update).
    /// </summary>
    public float m_alienSlotInfoDelay = 1f;
    
    // Equip Slot
    public GameObject m_plateEquip;
    public tk2dTextMesh m_plateEquipLabel;
    public tk2dUIItem m_plateEquipButton;
    /// <summary>
    /// Vertical distance of the plate below its slot.
    /// </summary>
    public float m_plateEquipOffsetY = -68f;

    public Transform m_topMarker;
    public Transform m_lowerMarker;

    private List<AlienSlot> m_alienSlotList;
    /// <summary>
    /// -1 means no slot is selected; any other value indexes m_alienSlotList and is read by the
    /// upgrade, equip and cost code.
    /// </summary>
    private int m_alienSlotIndex;
    private int m_evolveMenuIndex;
    /// <summary>
    /// Shared lock: set when an animation starts and cleared by that animation's completion
    /// callback; most button handlers return while it is true.
    /// </summary>
    private bool m_isEvolveMenuTweening;
    /// <summary>
    /// The hatched alien and its destination slot are set during the hatch flow and used in
    /// OnAlienHatchAnimationEnded, which clears the slot.
    /// </summary>
    private AlienData m_alienHatch;
    private AlienSlot m_alienHatchSlot;
    /// <summary>
    /// Slot of the equipped alien, found in UpdateAlienSlotData while still -1 and updated after a
    /// successful equip.
    /// </summary>
    private int m_equippedSlotIndex;
    private Tweener m_rotationTweener;
    
    private Vector3[] m_dnaIconsDefaultPos;
    
    /// <summary>
    /// Fade-out of the equip flash; kept so a new flash can complete it first.
    /// </summary>
    private Tweener m_equipTweener;
    
    private bool m_isInUpgradeView;
    /// <summary>
    /// Slot currently held down; while it is non-null, Update counts toward the info popup.
    /// </summary>
    private AlienSlot m_alienSlotDown;
    
    /// <summary>
    /// Both costs are cached by UpdateResourcesLabel and later read by UpgradeButtonClicked and
    /// UpgradeCoroutine, so the labels must be refreshed for the selected slot before an upgrade
    /// runs.
    /// </summary>
    private int m_goldCost;
    private int m_sparkCost;
    
    /// <summary>
    /// Hold progress normalised so that 1 equals m_alienSlotInfoDelay seconds.
    /// </summary>
    private float m_time;

    private Vector3 m_defaultHatchLabelPos;
    private Vector3 m_defaultDNAIconScale;

    /// <summary>
    /// Created on the first positive DNA count and kept alive with SetAutoKill(false) so they can
    /// be restarted and paused later.
    /// </summary>
    private Tweener[] m_dnaIconTweeners;

    protected override void Awake()
    {
        base.Awake();

        m_evolveMenuIndex = 0;
        m_alienSlotIndex = -1;
        m_equippedSlotIndex = -1;
        m_isEvolveMenuTweening = false;
        m_isInUpgradeView = false;
        m_alienHatch = null;
        m_alienHatchSlot = null;
        m_rotationTweener = null;
        m_alienSlotDown = null;
        
        m_popupManager.InitPopupManager(SCENE_TYPE.EVOLVE_MENU_SCENE);
        m_popupManager.PopupUIUpdateCallback += PopupUIUpdateCallback;

        m_hatchGoldLabel.text = UIUtils.ConvertToValueLabel(Global.AlienCollectionData.GetHatchGoldCost());
        
        // The glow rotation is created once and paused; the hatch reveal plays it and
        // OnAlienHatchAnimationEnded pauses it again.
        m_rotationTweener = DOTweenUtils.CreateRotation(m_bigAlienGlowLight, -60f, 1f);
        m_rotationTweener.Pause();
        
        for (int i = 0; i < m_evolveMenus.Length; i++)
        {
            m_evolveMenus[i].EvolveAnimationEndedCallback += EvolveAnimationEndedCallback;
        }

        m_dnaIconsDefaultPos = new Vector3[m_dnaSampleIcons.Length];
        
        for (int i = 0; i < m_dnaSampleIcons.Length; i++)
        {
            m_dnaIconsDefaultPos[i] = m_dnaSampleIcons[i].transform.localPosition;
        }
        
        // The default scale is read from the first DNA icon and reused for every icon when pulsing
        // or resetting, so m_dnaIcons must not be empty.
        m_defaultDNAIconScale = m_dnaIcons[0].scale;
        
        // Saved so UpdateResourcesLabel can restore the label after centering it for the free
        // tutorial hatch.
        m_defaultHatchLabelPos = m_hatchLabel.transform.localPosition;
        
        m_touchInput.TouchInputSwipeCallback += TouchInputSwipeCallback;
        // Swipe input stays off until UpdateView enters the upgrade view, so swipes navigate
        // aliens only there.
        m_touchInput.gameObject.SetActive(false);
        
        // The slot grid is built from ParseManager data, so it needs that data loaded by now.
        InitAlienSlots();
        
        // The glow bars start fully transparent without a tween.
        SetGlowBarSprites(false, false);
        
        m_warpEffect.OnRotationWarpEnded += HandleOnRotationWarpEnded;
        m_warpEffect.Hide();

        m_equipFlashAnim.AnimationEventTriggered += OnEquipAnimationEnded;
        
        m_plateEquip.gameObject.SetActive(false);
    }

    void Start()
    {
        // Example: markers 600 units apart with the default offset of -150 give a visible length
        // of 450.
        var visibleAreaLength = Vector2.Distance(m_lowerMarker.position, m_topMarker.position) 
            + m_plateLowerScrollOffset;
        
        m_scrollArea.VisibleAreaLength = visibleAreaLength;
        
        m_tutorialMenuManager.InitTutorialMenuManager(-1);
        m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.EVOLVE_MENU, true, true);
        
        // Called once with the current total so the DNA pulse matches the present count before
        // later updates arrive through the event.
        DNASetUpdatedCallback(ParseManager.Instance.GetDNA(ALIEN_DNA.TOTAL));
        ParseManager.Instance.DNASetUpdatedCallback += DNASetUpdatedCallback;
        
        UpdateResourcesLabel();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Skips unsubscribing when the ParseManager singleton no longer exists.
        if (ParseManager.Instance != null)
        {
            ParseManager.Instance.DNASetUpdatedCallback -= DNASetUpdatedCallback;
        }
    }
    
    public override void ButtonDownScaleDown(tk2dUIItem item)
    {
        // The press scale runs even while the screen is locked; only the hold timer below is
        // blocked.
        item.transform.DOScale(0.9f, BTN_SCALE_DURATION);
        
        if (m_isEvolveMenuTweening)
        {
            return;
        }

        // Restarts the hold timer; only slots holding an alien arm it.
        m_time = 0f;
        
        AlienSlot slot = item.GetComponent<AlienSlot>();
        if (slot.AlienData != null)
        {
            m_alienSlotDown = slot;
        }
    }

    public override void ButtonUpScaleDown(tk2dUIItem item)
    {
        m_alienSlotDown = null;
        // Releasing clears the held slot, which cancels a pending info popup.
        item.transform.DOScale(1f, BTN_SCALE_DURATION);
    }

    void Update()
    {
        // Hold-to-inspect is off while a tutorial is active. With a delay of 0.5 s, m_time gains
        // deltaTime * 2 per frame and reaches 1 after half a second.
        if (m_tutorialMenuManager.HasTutorial() == false && m_alienSlotDown != null)
        {
            m_time += Time.deltaTime / m_alienSlotInfoDelay;
            
            if (m_time >= 1f)
            {
                if (m_alienSlotDown != null)
                {
                    ShowAlienInfo(m_alienSlotDown);
                }
                
                // Cleared after firing so one press opens the popup once.
                m_alienSlotDown = null;
            }
        }
    }
    
    void InitAlienSlots()
    {
        // All slots are created up front and start empty; owned aliens are filled in afterward.
        int n = m_row * m_column;
        
        m_alienSlotList = new List<AlienSlot>(n);
        
        for (int i = 0; i < n; i++)
        {
            GameObject slotObj = (GameObject)Instantiate(m_alienSlotPrefab, Vector3.zero, Quaternion.identity);
            slotObj.transform.parent = m_scrollRoot;
            // GetSlotPosition lays the slots out row by row in the scroll root.
            slotObj.transform.localPosition = GetSlotPosition(i);
            
            AlienSlot slot = slotObj.GetComponent<AlienSlot>();
            slot.SetIdIndex(i);
            slot.SetAlienData(null, 0, 0);
            
            m_alienSlotList.Add(slot);
            tk2dUIItem item = slotObj.GetComponent<tk2dUIItem>();
            item.sendMessageTarget = gameObject;
            item.OnDownUIItem += ButtonDownScaleDown;
            item.OnUpUIItem += ButtonUpScaleDown;
            item.OnClickUIItem += AlienSlotButtonClicked;

            if (i == 0)
            {
                slotObj.tag = "FirstAlienSlot";
            }
        }
        
        int j = 0;
        
        // Aliens with level above 0 are owned and are packed into slots 0, 1, 2… in
        // collection-list order. The occupied slots stay contiguous from index 0, and
        // UpdateAlienSlotData, the navigation wrap and the hatch slot search depend on that.
        for (int i = 0; i < Global.AlienCollectionData.m_alienList.Count; i++)
        {
            AlienData data = Global.AlienCollectionData.m_alienList[i];
            int[] levelInfo = ParseManager.Instance.GetAlienLevelInfo(data.m_alienId);
            
            if (levelInfo[0] > 0)
            {
                AlienData alienData = Global.AlienCollectionData.CreateAlien(data.m_alienId, levelInfo[0], levelInfo[1]);
                m_alienSlotList[j].SetAlienData(alienData, levelInfo[0], levelInfo[1]);
                j++;
            }
        }
        
        UpdateAlienSlotData();
    }
    
    void UpdateAlienSlotData()
    {
        // Rebuilds each occupied slot from fresh level info and stops at the first empty slot,
        // relying on contiguous packing.
        for (int i = 0; i < m_alienSlotList.Count; i++)
        {
            if (m_alienSlotList[i].AlienData != null)
            {
                int[] levelInfo = ParseManager.Instance.GetAlienLevelInfo(m_alienSlotList[i].AlienData.m_alienId);
                AlienData alienData = Global.AlienCollectionData.CreateAlien(m_alienSlotList[i].AlienData.m_alienId, levelInfo[0], levelInfo[1]);
                m_alienSlotList[i].SetAlienData(alienData, levelInfo[0], levelInfo[1]);
                
                // The mission state comes from the first expedition whose alien dictionary
                // contains this alien; an alien on no expedition gets NONE.
                ALIEN_MISSION_STATE state = ALIEN_MISSION_STATE.NONE;
                
                for (int j = 0; j < Global.ExpeditionCollectionData.m_dataList.Count; j++)
                {
                    Dictionary<string, object> activeMissionDict = ParseManager.Instance.GetExpeditionAlienDict(Global.ExpeditionCollectionData.m_dataList[j].m_expeditionId);
                    
                    if (activeMissionDict.ContainsKey(alienData.m_alienId))
                    {
                        state = ExpeditionCollectionData.GetAlienMissionState(Global.ExpeditionCollectionData.m_dataList[j].m_craftType);
                        break;
                    }

                }

                m_alienSlotList[i].SetAlienMissionState(state, true);

                // The equipped slot is searched only while unknown; once set, it is changed only
                // by EquipCoroutine.
                if (m_equippedSlotIndex == -1 && alienData.m_alienId == ParseManager.Instance.GetEquippedAlienName())
                {
                    m_equippedSlotIndex = i;
                }
            }
            else
            {
                break;
            }
        }
        
        UpdateSelectedAlienSprite();
    }

    void UpdateEvolveNavigationButton()
    {
        // Counts occupied slots but stops at 2, since only "more than one" matters: navigation
        // buttons appear only when there is another alien to slide to.
        int n = 0;
        
        for (int i = 0; i < m_alienSlotList.Count; i++)
        {
            if (m_alienSlotList[i].AlienData != null)
            {
                if (++n > 1)
                {
                    break;
                }
            }
        }
        
        for (int i = 0; i < m_evolveMenus.Length; i++)
        {
            m_evolveMenus[i].SetNavigationButtonVisible(n > 1);
        }
    }
    
    Vector3 GetSlotPosition(int slotIndex)
    {
        // Example with 4 columns: index 6 gives row 1 and column 2, so the slot sits at (2 *
        // offset.x, offset.y); the sign of m_slotOffset.y sets which way rows run.
        int row = Mathf.FloorToInt(slotIndex / (float)m_column);
        int col = slotIndex - (row * m_column);
        
        return new Vector3(col * m_slotOffset.x, row * m_slotOffset.y, 0f);
    }

    private void UpdateSelectedAlienSprite()
    {
        if (m_equippedSlotIndex >= 0)
        {
            // Reparenting puts the marker sprite on the equipped slot's center so it follows that
            // slot while scrolling. It does nothing while no alien is equipped.
            m_selectedAlienSprite.transform.parent = m_alienSlotList[m_equippedSlotIndex].transform;
            m_selectedAlienSprite.transform.localPosition = Vector3.zero;
        }
    }
    
    private void UpdateResourcesLabel()
    {
        m_resourceToolbar.UpdateResourceLabels();
        
        // With no slot selected, the hatch panel is shown: DNA counts fill the labels by position,
        // and the hatch gold cost turns red when unaffordable.
        if (m_alienSlotIndex == -1)
        {
            int[] dnaArray = ParseManager.Instance.GetDNA();
            for (int i = 0; i < m_dnaLabels.Length; i++)
            {
                m_dnaLabels[i].text = dnaArray[i].ToString();
            }
            
            if (Global.AlienCollectionData.GetHatchGoldCost() <= ParseManager.Instance.GetGold())
            {
                m_hatchGoldLabel.color = Color.white;
            }
            else
            {
                m_hatchGoldLabel.color = Color.red;
            }

            // During the first-hatch tutorial window (unlock done, after-hatch not yet done) the
            // hatch is free, so the gold cost is hidden and the label centered, matching
            // HatchButtonClicked.
            if (ParseManager.Instance.IsTutorialCompleted(Global.KEY_UNLOCK_HATCH) &&
                !ParseManager.Instance.IsTutorialCompleted(Global.KEY_AFTER_HATCH))
            {
                m_hatchGoldLabel.transform.parent.gameObject.SetActive(false);
                m_hatchLabel.transform.localPosition = Vector3.zero;
            }
            else
            {
                m_hatchGoldLabel.transform.parent.gameObject.SetActive(true);
                m_hatchLabel.transform.localPosition = m_defaultHatchLabelPos;
            }
        }
        else
        {
            AlienSlot alienSlot = m_alienSlotList[m_alienSlotIndex];
            
            // Below the star's upgrade cap the gold and spark costs for the next level are shown;
            // at the cap only the max-level root is shown.
            if (alienSlot.AlienLevel < Global.GetMaxAlienUpgrade(alienSlot.AlienStar))
            {
                m_upgradeMaxRoot.SetActive(false);
                m_upgradeResourceRoot.SetActive(true);
                
                // Gold cost
                Global.AlienCollectionData.GetUpgradeGoldCost(alienSlot.AlienLevel, out m_goldCost);
                m_goldLabel.text = UIUtils.ConvertToValueLabel(m_goldCost);
                
                if (m_goldCost <= ParseManager.Instance.GetGold())
                {
                    m_goldLabel.color = Color.white;
                }
                else
                {
                    m_goldLabel.color = Color.red;
                }
                
                Vector3 goldPos = m_goldLabel.transform.parent.localPosition;
                
                // Spark cost
                Global.AlienCollectionData.GetUpgradeSparkCost(alienSlot.AlienLevel, out m_sparkCost);
                
                // A spark cost shows its icon and moves the gold group to x = -90 to make room;
                // without it, gold sits at -50.
                if (m_sparkCost > 0)
                {
                    m_sparkLabel.gameObject.SetActive(true);
                    m_sparkIcon.gameObject.SetActive(true);
                    m_sparkLabel.text = m_sparkCost.ToString();
                    
                    if (m_sparkCost <= ParseManager.Instance.GetSpirit())
                    {
                        m_sparkLabel.color = Color.white;
                    }
                    else
                    {
                        m_sparkLabel.color = Color.red;
                    }
                    
                    goldPos.x = -90;
                }
                else
                {
                    goldPos.x = -50;
                    m_sparkLabel.gameObject.SetActive(false);
                    m_sparkIcon.gameObject.SetActive(false);
                }
                
                m_goldLabel.transform.parent.localPosition = goldPos;
            }
            else
            {
                m_upgradeMaxRoot.SetActive(true);
                m_upgradeResourceRoot.SetActive(false);
            }
        }
    }

    private void ResetSliderAnimation()
    {
        // After the sliders retract, the glow bars fade out over 0.15 s.
        float duration = 0.15f;
        m_leftSlider.PlayAnim(true);
        m_rightSlider.PlayAnim(true);
        
        SetGlowBarSprites(false, true, duration);
    }

    private void SetGlowBarSprites(bool visible, bool animated, float duration = 0f)
    {
        for (int i = 0; i < m_glowBarSprites.Length; i++)
        {
            tk2dBaseSprite sprite = m_glowBarSprites[i];
            
            // The tween first forces alpha to the opposite of the target, so a fade always runs
            // the full 0→1 or 1→0 range even if the sprite is already at the target. RGB is left
            // alone.
            if (animated)
            {
                Color c = sprite.color;

                if (visible)
                {
                    c.a = 0f;
                    sprite.color = c;
                    c.a = 1f;
                }
                else
                {
                    c.a = 1f;
                    sprite.color = c;
                    c.a = 0f;
                }

                DOTween.To(() => sprite.color, x => sprite.color = x, c, duration)
                    .SetEase(Ease.InQuad);
            }
            else
            {
                // Without animation only the alpha is set, at once.
                Color c = sprite.color;
                if (visible)
                {
                    c.a = 1f;
                }
                else
                {
                    c.a = 0f;
                }
                sprite.color = c;
            }
        }
    }

    private void UpdateEquipButtonSprite()
    {
        // Three states for both the plate button and the upgrade-view button: red "in use" for the
        // equipped alien, blue "use" for an idle one, grey "busy" for one on a mission. All stay
        // clickable; EquipAlien decides whether anything happens. Needs a selected slot holding an
        // alien.
        if (ParseManager.Instance.GetEquippedAlienName() == m_alienSlotList[m_alienSlotIndex].AlienData.m_alienId)
        {
            UIUtils.SetButtonEnabled(m_plateEquipButton, true, BUTTON_STYLE.RED, BUTTON_STYLE.DARK_GREY);
            UIUtils.SetButtonEnabled(m_useButton, true, BUTTON_STYLE.RED, BUTTON_STYLE.DARK_GREY);
            
            m_plateEquipLabel.text = Language.Get("ui_in_use", "Common");
            m_useButtonLabel.text = Language.Get("ui_in_use", "Common");
        }
        else
        {
            if (m_alienSlotList[m_alienSlotIndex].MissionState == ALIEN_MISSION_STATE.NONE)
            {
                UIUtils.SetButtonEnabled(m_plateEquipButton, true, BUTTON_STYLE.BLUE, BUTTON_STYLE.DARK_GREY);
                UIUtils.SetButtonEnabled(m_useButton, true, BUTTON_STYLE.BLUE, BUTTON_STYLE.DARK_GREY);
                
                m_plateEquipLabel.text = Language.Get("ui_use", "Common");
                m_useButtonLabel.text = Language.Get("ui_use", "Common");
            }
            else
            {
                UIUtils.SetButtonEnabled(m_plateEquipButton, true, BUTTON_STYLE.DARK_GREY, BUTTON_STYLE.DARK_GREY);
                UIUtils.SetButtonEnabled(m_useButton, true, BUTTON_STYLE.DARK_GREY, BUTTON_STYLE.DARK_GREY);
                
                m_plateEquipLabel.text = Language.Get("ui_busy", "Common");
                m_useButtonLabel.text = Language.Get("ui_busy", "Common");
            }
        }
    }
    
    // Update the UIs to hatch menu and alien evolve menu
    void UpdateView(bool isUpgradeView)
    {
        m_isInUpgradeView = isUpgradeView;

        for (int i = 0; i < m_incubatorRoot.Length; i++)
        {
            m_incubatorRoot[i].gameObject.SetActive(!m_isInUpgradeView);
        }

        m_evolveRoot.gameObject.SetActive(m_isInUpgradeView);
        m_touchInput.gameObject.SetActive(m_isInUpgradeView);

    }
    
    /// <summary>
    /// Flips between 0 and 1 so the off-screen panel becomes the one that slides in.
    /// </summary>
    void UpdateUnusedEvolveMenuIndex()
    {
        if (m_evolveMenuIndex == 0)
        {
            m_evolveMenuIndex = 1;
        }
        else
        {
            m_evolveMenuIndex = 0;
        }
    }
    
    void UpdateNextAlienSlotIndex()
    {
        // Wraps to slot 0 past the list end or at the first empty slot. Example: aliens in slots
        // 0–2, from 2 the index becomes 3, which is empty, so it goes to 0. With a single alien
        // the index stays at 0, and the callers then skip the slide.
        if (++m_alienSlotIndex == m_alienSlotList.Count)
        {
            m_alienSlotIndex = 0;
        }
        
        if (m_alienSlotList[m_alienSlotIndex].AlienData == null)
        {
            m_alienSlotIndex = 0;
        }
    }
    
    void UpdatePrevAlienSlotIndex()
    {
        // Going below 0 wraps to the last occupied slot, found by scanning backward. With no
        // occupied slots the index stays -1.
        if (--m_alienSlotIndex < 0)
        {
            for (int i = m_alienSlotList.Count - 1; i >= 0; i--)
            {
                if (m_alienSlotList[i].AlienData != null)
                {
                    m_alienSlotIndex = i;
                    break;
                }
            }
        }
    }
    
    void ResetAlienSlotPosition()
    {
        // Drops the lifted slot back onto its grid position, undoing the m_selectedSlotOffsetY
        // lift.
        if (m_alienSlotIndex >= 0)
        {
            m_alienSlotList[m_alienSlotIndex].transform.localPosition = GetSlotPosition(m_alienSlotIndex);
        }
    }
    
    void UpdatePlateEquipPosition(int slotIndex)
    {
        // The old selection is lowered first. A new occupied slot is then selected and lifted.
        // Passing -1, or the slot already selected, deselects and hides the plate, so tapping a
        // selected slot toggles it off.
        ResetAlienSlotPosition();
        
        if (slotIndex >= 0 && slotIndex != m_alienSlotIndex)
        {
            m_alienSlotIndex = slotIndex;
            // Locks input until the plate tween ends in OnPlateEquipShown.
            m_isEvolveMenuTweening = true;
            
            m_plateEquip.gameObject.SetActive(true);
            
            // Update plate position
            Vector3 plateEquipPos = m_alienSlotList[slotIndex].transform.localPosition;
            plateEquipPos.y += m_plateEquipOffsetY;
            plateEquipPos.z = m_plateEquip.transform.localPosition.z;
            m_plateEquip.transform.localPosition = plateEquipPos;
            
            Vector3 alienSlotPos = m_alienSlotList[slotIndex].transform.localPosition;
            alienSlotPos.y += m_selectedSlotOffsetY;
            m_alienSlotList[slotIndex].transform.DOLocalMove(alienSlotPos, 0.15f);
            
            // target move position
            alienSlotPos.y += m_plateEquipOffsetY;
            alienSlotPos.z = m_plateEquip.transform.localPosition.z;
            m_plateEquip.transform.DOLocalMove(alienSlotPos, 0.15f).OnComplete(() =>
            {
                OnPlateEquipShown();
            });
            
            UpdateEquipButtonSprite();
        }
        else
        {
            m_alienSlotIndex = -1;
            m_plateEquip.gameObject.SetActive(false);
        }
    }
    
    void PlayEquipAnimation()
    {
        // Finishing a running fade-out fires its completion, which hides the flash, before the
        // flash is turned back on here. A stale completion therefore can't hide the new flash.
        if (m_equipTweener != null && m_equipTweener.IsPlaying())
        {
            m_equipTweener.Complete();
        }
                
        UIUtils.SetObjectsOpacity(m_equipFlashAnim.gameObject, 1f);
        // The flash then runs its animation; its animation event triggers OnEquipAnimationEnded,
        // which fades it out.
        DOTweenUtils.FadeIn(m_equipFlashAnim.Sprite, 0.3f, true, 1f);
                
        m_equipFlashAnim.gameObject.SetActive(true);
        m_equipFlashAnim.Play();
    }
    
    void EquipAlien(int slotIndex, bool playAnim)
    {
        // Acts on the currently selected slot, and only when its alien is not already equipped and
        // is not on a mission. Otherwise the click does nothing.
        if (ParseManager.Instance.GetEquippedAlienName() != m_alienSlotList[m_alienSlotIndex].AlienData.m_alienId &&
            m_alienSlotList[m_alienSlotIndex].MissionState == ALIEN_MISSION_STATE.NONE)
        {
            StartCoroutine(EquipCoroutine(m_alienSlotList[m_alienSlotIndex], playAnim));
        }
    }

    void ShowAlienInfo(AlienSlot slot)
    {
        PopupAlienInfoUI alienInfo = (PopupAlienInfoUI)m_popupManager.GetPopup(POPUP_TYPE.ALIEN_INFO);
        alienInfo.SetAlienInfo(slot.AlienData, false);
        m_popupManager.ShowTouchPopup(alienInfo, true);
    }
    
    void HideAlienSuitDescriptionBox()
    {
        // Only the panel on screen has its box hidden.
        m_evolveMenus[m_evolveMenuIndex].HideAlienSuitMessageBox();
    }

    private void DNASetUpdatedCallback(int count)
    {
        // A positive DNA count pulses every DNA icon between its default scale and 1.3 times that
        // (for example 1 → 1.3) over 0.5 s. Later positive counts restart only tweens that have
        // stopped, so a running pulse is not cut short.
        if (count > 0)
        {
            if (m_dnaIconTweeners == null)
            {
                Vector3 tweenScale = m_defaultDNAIconScale * 1.3f;
                m_dnaIconTweeners = new Tweener[m_dnaIcons.Length];
                
                for (int i = 0; i < m_dnaIcons.Length; i++)
                {
                    m_dnaIconTweeners[i] = DOTweenUtils.ScaleBackForth(m_dnaIcons[i], 
                                    tweenScale, 0.5f).SetAutoKill(false);
                }
            }
            else
            {
                for (int i = 0; i < m_dnaIcons.Length; i++)
                {
                    if (!m_dnaIconTweeners[i].IsPlaying())
                    {
                        m_dnaIconTweeners[i].Restart();
                    }
                }
            }
        }
        else
        {
            // A count of zero or less pauses the pulses and snaps the icons back to their default
            // scale.
            if (m_dnaIconTweeners != null)
            {
                for (int i = 0; i < m_dnaIcons.Length; i++)
                {
                    m_dnaIconTweeners[i].Pause();
                    m_dnaIcons[i].scale = m_defaultDNAIconScale;
                }
            }
        }
    }

    private void TouchInputSwipeCallback(DIRECTION dir)
    {
        // A left swipe shows the next alien and a right swipe the previous one; other directions
        // are ignored.
        if (dir == DIRECTION.LEFT)
        {
            NextAlienButtonClicked(null);
        }
        else if (dir == DIRECTION.RIGHT)
        {
            PrevAlienButtonClicked(null);
        }
    }
    
    #region UI Callback

    public void BackButtonClicked(tk2dUIItem item)
    {
        if (m_isEvolveMenuTweening)
        {
            return;
        }
        
        ButtonClicked(item);
        
        HideAlienSuitDescriptionBox();
        
        // From the grid, or with nothing selected, this leaves for the main menu. From the upgrade
        // view it deselects and returns to the grid, turning the grid tutorial back on.
        if (m_alienSlotIndex < 0 || !m_isInUpgradeView)
        {
            LoadingManager.Instance.LoadScene(SCENE_TYPE.MAIN_MENU_SCENE, true);
        }
        else
        {
            UpdatePlateEquipPosition(-1);
            UpdateView(false);
            
            m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.EVOLVE_MENU, true, true);
        }
    }

    public void PlateUpgradeButtonClicked(tk2dUIItem item)
    {
        if (m_isEvolveMenuTweening)
        {
            return;
        }
        
        ButtonClicked(item);
        
        // The grid is hidden, so the lifted slot is lowered. The panel on screen gets the selected
        // alien, and UpdateResourcesLabel, with a slot still selected, caches the upgrade costs
        // the upgrade button uses.
        m_isInUpgradeView = true;
        UpdateView(true);
        ResetAlienSlotPosition();
        
        m_evolveMenus[m_evolveMenuIndex].SetAlienData(m_alienSlotList[m_alienSlotIndex], true);
        UpdateEquipButtonSprite();
        UpdateResourcesLabel();
        UpdateEvolveNavigationButton();
        
        m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.EVOLVE_UPGRADE_MENU, true, true);
    }
    
    public void PlateEquipButtonClicked(tk2dUIItem item)
    {
        if (m_isEvolveMenuTweening)
        {
            return;
        }
        
        ButtonClicked(item);
        
        EquipAlien(m_alienSlotIndex, false);
    }

    public void AlienSlotButtonClicked(tk2dUIItem item)
    {
        if (m_isEvolveMenuTweening)
        {
            return;
        }

        AlienSlot slot = item.GetComponent<AlienSlot>();

        if (slot != null && slot.AlienData != null)
        {
            AudioManager.Instance.PlaySoundEffect(Audio.UI_SELECT_ALIEN);
            
            int newIndex = m_alienSlotList.IndexOf(slot);
            // The row is 1-based: with 4 columns, index 20 gives ceil(21 / 4) = 6. That equals the
            // default m_row, so the scroll area tweens to its end.
            int row = Mathf.CeilToInt((newIndex + 1) / (float)m_column);

            // Scroll view to the selected
            if (row == m_row)
            {
                DOTween.To(() => m_scrollArea.Value, x => m_scrollArea.Value = x, 1f, 0.15f);
            }
            else if (row == 0)
            {
                DOTween.To(() => m_scrollArea.Value, x => m_scrollArea.Value = x, 0f, 0.15f);
            }
            
            m_tutorialMenuManager.HideMenuTutorial();
            UpdatePlateEquipPosition(newIndex);
        }
        else
        {
            // An empty slot plays the cancel sound and clears any selection.
            AudioManager.Instance.PlaySoundEffect(Audio.UI_BUTTON_CANCEL);
            
            UpdatePlateEquipPosition(-1);
            Debug.LogWarning("Alien Slot not found!");
        }
    }
    
    public void UpgradeButtonClicked(tk2dUIItem item)
    {
        if (m_isEvolveMenuTweening)
        {
            return;
        }
        
        m_tutorialMenuManager.HideMenuTutorial();
        
        ButtonClicked(item);
        
        HideAlienSuitDescriptionBox();
        
        AlienSlot alienSlot = m_alienSlotList[m_alienSlotIndex];
        
        // The spark check runs before gold, so a player short on both sees the spark message. Both
        // use the costs cached by the last UpdateResourcesLabel.
        if (alienSlot.AlienLevel < Global.GetMaxAlienUpgrade(alienSlot.AlienStar))
        {
            if (ParseManager.Instance.GetSpirit() >= m_sparkCost)
            {
                if (ParseManager.Instance.GetGold() >= m_goldCost)
                {
                    StartCoroutine(UpgradeCoroutine(alienSlot));
                }
                else
                {
                    m_popupManager.ShowGoldShop(m_goldCost);
                }
            }
            else
            {
                m_popupManager.ShowBasicMessagePopup(Language.Get("msg_no_spirits", "Message"));
            }
        }
        else
        {
            string message = "msg_max_alien_upgrade";
            
            // At the cap, the message tells apart reaching the current star's limit from reaching
            // the overall maximum level.
            if (alienSlot.AlienLevel >= Global.GetMaxAlienUpgrade())
            {
                message = "msg_max_alien_rank";
            }
            
            m_popupManager.ShowBasicMessagePopup(Language.Get(message, "Message"));
        }
    }

    public void EquipButtonClicked(tk2dUIItem item)
    {
        if (m_isEvolveMenuTweening)
        {
            return;
        }
        
        ButtonClicked(item);
        
        EquipAlien(m_alienSlotIndex, true);
    }
    
    public void NextAlienButtonClicked(tk2dUIItem item)
    {
        if (m_isEvolveMenuTweening)
        {
            return;
        }
        
        ButtonClicked(item);
        
        HideAlienSuitDescriptionBox();
        
        // The index is compared before and after the step; when wrapping leaves it unchanged (one
        // alien), nothing slides.
        int prevSlotIndex = m_alienSlotIndex;
        
        UpdateNextAlienSlotIndex();
        
        if (prevSlotIndex != m_alienSlotIndex)
        {
            // Example with offset 700: the outgoing panel moves 0 → -700 while the other is placed
            // at +700 and moves to 0, both over m_slideDuration. The lock is released when the
            // incoming panel arrives.
            m_evolveMenus[m_evolveMenuIndex].transform.DOLocalMoveX(-m_evolveMenuOffsetX, m_slideDuration);
            UpdateUnusedEvolveMenuIndex();
            
            Vector3 pos = m_evolveMenus[m_evolveMenuIndex].transform.localPosition;
            pos.x = m_evolveMenuOffsetX;
            m_evolveMenus[m_evolveMenuIndex].transform.localPosition = pos;
            
            m_evolveMenus[m_evolveMenuIndex].transform.DOLocalMoveX(0f, m_slideDuration).OnComplete(() =>
            {
                OnEvolveMenuReachesTarget();
            });
            
            // The incoming panel gets its data before it arrives, and the equip button and costs
            // are refreshed for the new alien.
            m_evolveMenus[m_evolveMenuIndex].SetAlienData(m_alienSlotList[m_alienSlotIndex], true);
            m_isEvolveMenuTweening = true;
            
            UpdateEquipButtonSprite();
            UpdateResourcesLabel();
        }
    }

    public void PrevAlienButtonClicked(tk2dUIItem item)
    {
        if (m_isEvolveMenuTweening)
        {
            return;
        }
        
        ButtonClicked(item);
        
        HideAlienSuitDescriptionBox();
        
        int prevSlotIndex = m_alienSlotIndex;
        
        UpdatePrevAlienSlotIndex();
        
        if (prevSlotIndex != m_alienSlotIndex)
        {
            // Mirror of the next-alien slide: outgoing panel to +offset, incoming panel from
            // -offset to 0.
            m_evolveMenus[m_evolveMenuIndex].transform.DOLocalMoveX(m_evolveMenuOffsetX, m_slideDuration);
            UpdateUnusedEvolveMenuIndex();

            Vector3 pos = m_evolveMenus[m_evolveMenuIndex].transform.localPosition;
            pos.x = -m_evolveMenuOffsetX;
            m_evolveMenus[m_evolveMenuIndex].transform.localPosition = pos;

            m_evolveMenus[m_evolveMenuIndex].transform.DOLocalMoveX(0f, m_slideDuration).OnComplete(() =>
            {
                OnEvolveMenuReachesTarget();
            });
            
            m_evolveMenus[m_evolveMenuIndex].SetAlienData(m_alienSlotList[m_alienSlotIndex], true);
            m_isEvolveMenuTweening = true;
            
            UpdateEquipButtonSprite();
            UpdateResourcesLabel();
        }
    }
    
    public void HatchButtonClicked(tk2dUIItem item)
    {
        if (m_isEvolveMenuTweening)
        {
            return;
        }
        
        ButtonClicked(item);

        // 检查是否所有Alien都是满星状态
        int n = 0;
        // Stops at the first alien still below max stars, so n is only 0 or 1; 0 means every alien
        // is maxed and hatching is refused.
        for (int i = 0; i < Global.AlienCollectionData.m_alienList.Count; i++)
        {
            int[] alienLevelInfo = ParseManager.Instance.GetAlienLevelInfo(Global.AlienCollectionData.m_alienList[i].m_alienId);
            
            if (alienLevelInfo[1] < Global.AlienCollectionData.GetMaxAlienStars())
            {
                n++;
                break;
            }
        }

        if (n == 0)
        {
            m_popupManager.ShowBasicMessagePopup(Language.Get("msg_full_alien_hatch", "Message"));
            return;
        }
        
        // 隐藏装备面板
        UpdatePlateEquipPosition(-1);
        
        // 检查DNA是否足够
        int[] dnaArray = ParseManager.Instance.GetDNA();
        // DNA counts are read by position 0, 1 and 2 and compared against the X, Y and Z hatch
        // costs.
        if (dnaArray[0] < Global.AlienCollectionData.GetHatchDNACost(ALIEN_DNA.DNA_X) || 
            dnaArray[1] < Global.AlienCollectionData.GetHatchDNACost(ALIEN_DNA.DNA_Y) ||
            dnaArray[2] < Global.AlienCollectionData.GetHatchDNACost(ALIEN_DNA.DNA_Z))
        {
            m_popupManager.ShowBasicMessagePopup(Language.Get("msg_no_dna", "Message"));
            return;
        }
        
        // 处理新手引导 - 首次孵化
        if (ParseManager.Instance.IsTutorialCompleted(Global.KEY_UNLOCK_HATCH) &&
            !ParseManager.Instance.IsTutorialCompleted(Global.KEY_AFTER_HATCH))
        {
            // 首次孵化：金币消耗为0
            StartCoroutine(HatchCoroutine(true));
        }
        else
        {
            // 正常孵化：检查金币是否足够
            if (ParseManager.Instance.GetGold() >= Global.AlienCollectionData.GetHatchGoldCost())
            {
                StartCoroutine(HatchCoroutine(false));
            }
            else
            {
                // 金币不足，显示金币商店
                m_popupManager.ShowGoldShop(Global.AlienCollectionData.GetHatchGoldCost());
            }
        }
    }
    
    public void AlienSuitButtonClicked(tk2dUIItem item)
    {
        if (m_isEvolveMenuTweening)
        {
            return;
        }
        
        ButtonClicked(item);
        
        // Toggles the box on the panel currently on screen.
        m_evolveMenus[m_evolveMenuIndex].ToggleAlienSuitMessageBox();
    }
    #endregion

    #region Coroutine
    
    IEnumerator EquipCoroutine(AlienSlot selectedSlot, bool playAnim)
    {
        Debug.Log(selectedSlot.AlienData.m_alienId);
        
        // The equipped alien is set locally, then saved. The progress UI stays up while the save
        // result is polled each frame.
        ParseManager.Instance.SetEquippedAlien(selectedSlot.AlienData);
        ParseResult r = new ParseResult();
        StartCoroutine(ParseManager.Instance.SaveUser(r));
        
        ShowProgressUI();
        
        while (!r.IsCompleted)
        {
            yield return null;
        }
        
        HideProgressUI();
        
        // Only a successful save records the new equipped slot and moves the marker, button and
        // slot data to match.
        if (r.Success)
        {
            // Animation 
            if (playAnim)
            {
                PlayEquipAnimation();
            }

            AudioManager.Instance.PlaySoundEffect(Audio.UI_EQUIP_ALIEN);
            
            m_equippedSlotIndex = m_alienSlotIndex;
            
            UpdateEquipButtonSprite();
            UpdateSelectedAlienSprite();
            UpdateAlienSlotData();
        }
        else
        {
            Debug.Log("ERROR during saving");
        }
    }
    
    IEnumerator UpgradeCoroutine(AlienSlot selectedSlot, bool animated = true)
    {
        // Level +1 and the cached costs are applied locally before the save; costs come from the
        // last UpdateResourcesLabel for this slot.
        ParseManager.Instance.IncreaseAlienLevelInfo(selectedSlot.AlienData.m_alienId, 1, 0);

        ParseManager.Instance.SetGold(-m_goldCost, true);
        ParseManager.Instance.SetSpirit(-m_sparkCost, true);
        
        int[] levelInfo = ParseManager.Instance.GetAlienLevelInfo(selectedSlot.AlienData.m_alienId);
 
        SessionManager.Instance.AddAlienUpgrade();
        SessionManager.Instance.SetTopAlienLevel(levelInfo[0]);

        ParseResult r = new ParseResult();
        StartCoroutine(ParseManager.Instance.SaveUser(r));
        
        ShowProgressUI();
        
        while (!r.IsCompleted)
        {
            yield return null;
        }
        
        HideProgressUI();
        
        if (r.Success)
        {
            // The evolve animation locks input until the panel raises
            // EvolveAnimationEndedCallback.
            if (animated)
            {
                m_evolveMenus[m_evolveMenuIndex].PlayEvolveAnimation();
                m_isEvolveMenuTweening = true;
            }
        
            // Update alien info
            levelInfo = ParseManager.Instance.GetAlienLevelInfo(selectedSlot.AlienData.m_alienId);

            AlienData alienData = Global.AlienCollectionData.CreateAlien(selectedSlot.AlienData.m_alienId, levelInfo[0], levelInfo[1]);
            
            selectedSlot.SetAlienData(alienData, levelInfo[0], levelInfo[1]);
            
            // Aliens on a craft mission (CRAFT_1 to CRAFT_3) keep that state; any other state is
            // reset to NONE.
            if (selectedSlot.MissionState != ALIEN_MISSION_STATE.CRAFT_1 &&
                selectedSlot.MissionState != ALIEN_MISSION_STATE.CRAFT_2 &&
                selectedSlot.MissionState != ALIEN_MISSION_STATE.CRAFT_3)
            {
                selectedSlot.SetAlienMissionState(ALIEN_MISSION_STATE.NONE, true);
            }
            
            // If the upgraded alien is the equipped one, it is set again so the equipped data
            // carries the new level.
            if (ParseManager.Instance.GetEquippedAlienName() == alienData.m_alienId)
            {
                ParseManager.Instance.SetEquippedAlien(alienData);
            }
            
            // Recomputes and caches the costs for the next level before the panel is refreshed.
            UpdateResourcesLabel();
            
            m_evolveMenus[m_evolveMenuIndex].SetAlienData(selectedSlot, false);
            
            AnalyticManager.Instance.SendAlienLevel(selectedSlot.AlienData.m_alienId, levelInfo[0]);
        }
        else
        {
            Debug.Log("ERROR during saving");
        }
    }
    
    IEnumerator PlayHatchingAnimation(bool newAlien)
    {
        AudioManager.Instance.PlaySoundEffect(Audio.UI_HATCH_START);
        
        // The left slider returns to -defaultPosX, so the layout assumes the two slider parents
        // sit mirrored around x = 0.
        float defaultPosX = m_rightSlider.transform.parent.localPosition.x;
        float centerPosX = 107;
        float slideDuration = BTN_SCALE_DURATION;

        // First stage: both sliders close to ±107 while the glow bars fade in, then hold one
        // second.
        m_leftSlider.transform.parent.DOLocalMoveX(-centerPosX, slideDuration)
            .SetEase(Ease.OutQuad).OnComplete(() =>
            {
                OnSlidersReachCenter();
            });
        
        m_rightSlider.transform.parent.DOLocalMoveX(centerPosX, slideDuration)
            .SetEase(Ease.OutQuad);

        SetGlowBarSprites(true, true, slideDuration);
        yield return new WaitForSeconds(slideDuration + 1f);
        
        // Second stage: the sliders reopen, and the slider light and the overlay (to 0.7 alpha)
        // fade in.
        m_leftSlider.transform.parent.DOLocalMoveX(-defaultPosX, slideDuration)
            .SetEase(Ease.InQuad).OnComplete(() =>
            {
                OnSliderAnimationCompleted();
            });
        
        m_rightSlider.transform.parent.DOLocalMoveX(defaultPosX, slideDuration)
            .SetEase(Ease.InQuad);

        DOTweenUtils.FadeIn(m_sliderLight, slideDuration);
        
        DOTweenUtils.FadeIn(m_overlay, slideDuration, false, 0.7f).SetEase(Ease.Linear);
        
        yield return new WaitForSeconds(slideDuration + BTN_SCALE_DURATION);

        // Third stage: the warp effect rises to y = 400 as the DNA sample icons fade in. After 0.9
        // s its animation and loop sound play, and the loop is stopped by
        // HandleOnRotationWarpEnded.
        m_warpEffect.Show();
        m_warpEffect.Reset();
        m_warpEffect.transform.localPosition = Vector3.zero;
        m_warpEffect.transform.DOLocalMoveY(400f, 0.8f, false).SetEase(Ease.OutBack, 3f);
        
        for (int i = 0; i < m_dnaSampleIcons.Length; i++)
        {
            DOTweenUtils.FadeIn(m_dnaSampleIcons[i], slideDuration);
        }

        yield return new WaitForSeconds(0.9f);

        m_warpEffect.PlayAnimation();
        AudioManager.Instance.PlayLoopSound(LoopAudio.EVOLVE_ALIEN_DNA);

        // Waits frame by frame until the warp effect reports it has stopped.
        while (m_warpEffect.IsPlaying)
        {
            yield return null;
        }

        for (int i = 0; i < m_dnaSampleIcons.Length; i++)
        {
            DOTweenUtils.FadeOut(m_dnaSampleIcons[i], slideDuration, false, 0f, Ease.OutQuad);
        }
        
        yield return new WaitForSeconds(slideDuration);

        m_warpEffect.Hide();
        DOTweenUtils.FadeOut(m_sliderLight, slideDuration, false, 0f, Ease.OutQuad);
        
        // Reveal: the big alien appears at (0, 400), scales from 0 to 1 with an overshoot, and the
        // glow starts rotating.
        m_bigAlienSprite.gameObject.SetActive(true);
        m_bigAlienSprite.transform.localScale = Vector3.zero;
        Vector3 alienPos = m_bigAlienSprite.transform.localPosition;
        alienPos.x = 0f;
        alienPos.y = 400f;
        m_bigAlienSprite.transform.localPosition = alienPos;
        
        DOTweenUtils.FadeIn(m_bigAlienSprite, slideDuration);
        m_bigAlienSprite.transform.DOScale(Vector3.one * 1f, slideDuration).SetEase(Ease.OutBack, 3f);

        AudioManager.Instance.PlaySoundEffect(Audio.EVOLVE_ALIEN_REVEAL);
        
        m_rotationTweener.Play();

        yield return new WaitForSeconds(slideDuration + 1.25f);
             
        DOTweenUtils.FadeOut(m_overlay, slideDuration, false, 0f, Ease.OutQuad).SetEase(Ease.Linear);
        
        // A new alien goes to the first empty slot, which is the slot after the packed aliens. A
        // repeat hatch goes to the slot already holding that alien.
        for (int i = 0; i < m_alienSlotList.Count; i++)
        {
            if (newAlien)
            {
                if (m_alienSlotList[i].AlienData == null)
                {
                    m_alienHatchSlot = m_alienSlotList[i];
                    break;
                }
            }
            else
            {
                if (m_alienSlotList[i].AlienData.m_alienId == m_alienHatch.m_alienId)
                {
                    m_alienHatchSlot = m_alienSlotList[i];
                    break;
                }
            }
        }

        // The big sprite flies to the destination slot while shrinking to 0.45; the slot is
        // updated when the tween ends.
        m_bigAlienSprite.transform.DOMove(m_alienHatchSlot.transform.position, m_slideDuration);
        m_bigAlienSprite.transform.DOScale(Vector3.one * 0.45f, m_slideDuration).OnComplete(() =>
        {
            OnAlienHatchAnimationEnded();
        });
    }
    
    IEnumerator HatchCoroutine(bool isFirstTime = false)
    {
        // The chosen alien is fixed for the tutorial hatch; otherwise it is drawn uniformly from
        // aliens still below max stars.
        AlienData randAlien = null;
        
        // 处理不同的情况
        if (isFirstTime)
        {
            // 首次孵化：使用固定的Alien
            randAlien = Global.AlienCollectionData.m_alienList[2];
        }
        else
        {
            // 获取未达到最大星级的Alien列表
            List<AlienData> availableUpgradeList = new List<AlienData>();
            
            for (int i = 0; i < Global.AlienCollectionData.m_alienList.Count; i++)
            {
                int[] alienLevelInfo = ParseManager.Instance.GetAlienLevelInfo(Global.AlienCollectionData.m_alienList[i].m_alienId);
                if (alienLevelInfo[1] < Global.AlienCollectionData.GetMaxAlienStars())
                {
                    availableUpgradeList.Add(Global.AlienCollectionData.m_alienList[i]);
                }
            }
            
            // 随机选择：从列表中选择，列表为空时使用第一个Alien
            if (availableUpgradeList.Count > 0)
            {
                int rand = Random.Range(0, availableUpgradeList.Count);
                randAlien = availableUpgradeList[rand];
            }
            else
            {
                randAlien = Global.AlienCollectionData.m_alienList[0];
                Debug.LogWarning("Repeated Alien bug occured!");
            }
        }
            
        string alienName = randAlien.m_alienId;
        
        // Check if it is a new alien
        int[] levelInfo = ParseManager.Instance.GetAlienLevelInfo(alienName);
        // Level 0 means not yet owned, the same test InitAlienSlots uses to skip an alien.
        bool newAlien = (levelInfo[0] == 0);
        
        if (newAlien)
        {
            // New alien snap level and star
            levelInfo[0] = 1; // set level to 1
            levelInfo[1] = 1; // set star to 1
            ParseManager.Instance.SetAlienLevelInfo(alienName, 1, 1);
            
            SessionManager.Instance.AddNewAlienType();
        }
        else
        {
            // A repeat hatch adds one star, only below the max; at the max nothing changes, but
            // the DNA and gold below are still deducted.
            if (levelInfo[1] < Global.AlienCollectionData.GetMaxAlienStars())
            {
                levelInfo[1]++; // increment the star
                ParseManager.Instance.IncreaseAlienLevelInfo(alienName, 0, 1);
                
                SessionManager.Instance.SetTopAlienStar(levelInfo[1]);
            }
        }
        
        SessionManager.Instance.AddAlienHatch();
        
        ParseManager.Instance.SetDNA(Global.AlienCollectionData.GetHatchDNACostsDeduction(), true);

        // The tutorial hatch costs no gold. Marking the after-hatch tutorial complete also ends
        // the free-hatch display in UpdateResourcesLabel.
        if (!isFirstTime)
        {
            ParseManager.Instance.SetGold(-Global.AlienCollectionData.GetHatchGoldCost(), true);
        }
        else
        {
            ParseManager.Instance.AddCompletedTutorial(Global.KEY_AFTER_HATCH);
        }
        
        ParseResult r = new ParseResult();
        StartCoroutine(ParseManager.Instance.SaveUser(r));
        
        ShowProgressUI();
        
        while (!r.IsCompleted)
        {
            yield return null;
        }
        
        HideProgressUI();
        
        if (r.Success)
        {
            // The lock is held until OnAlienHatchAnimationEnded.
            m_isEvolveMenuTweening = true;

            m_alienHatch = Global.AlienCollectionData.CreateAlien(alienName, levelInfo[0], levelInfo[1]);
            
            // If the hatched alien is the equipped one, the player gets its new data.
            if (m_alienHatch.m_alienId == ParseManager.Instance.GetEquippedAlienName())
            {
                UserPlayer.Instance.SetAlienData(m_alienHatch);
            }

            m_bigAlienSprite.SetSprite(AlienData.GetBigAlienSpriteName(m_alienHatch));

            UpdateResourcesLabel();
            
            StartCoroutine(PlayHatchingAnimation(newAlien));
            
            AnalyticManager.Instance.SendAlienRank(alienName, levelInfo[1]);
        }
        else
        {
            Debug.Log("ERROR during saving");
        }
    }
    
    #endregion

    #region TweenFunction

    void OnEquipAnimationEnded(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frame)
    {
        // Called from the flash animation's event. The previous fade is finished, then the flash
        // fades out over 0.3 s and OnEquipAnimFaded resets its frame and hides it.
        if (m_equipTweener != null && m_equipTweener.IsPlaying())
        {
            m_equipTweener.Complete();
        }
                
        m_equipTweener = DOTweenUtils.FadeOut(m_equipFlashAnim.Sprite, 0.3f, true, 0f, Ease.OutQuad)
            .OnComplete(() =>
            {
                OnEquipAnimFaded();
            });
    }

    void OnEquipAnimFaded()
    {
        m_equipFlashAnim.StopAndResetFrame();
        m_equipFlashAnim.gameObject.SetActive(false);
    }
    
    void HandleOnRotationWarpEnded(RotationWarpEffect obj)
    {
        // Stops the loop sound that PlayHatchingAnimation started with the warp.
        AudioManager.Instance.StopLoopSound(LoopAudio.EVOLVE_ALIEN_DNA);
    }
    
    #endregion

    void EvolveAnimationEndedCallback()
    {
        // Releases the lock taken in UpgradeCoroutine for the evolve animation.
        m_isEvolveMenuTweening = false;
        m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.EVOLVE_UPGRADE_MENU, true, true);
    }
    
    void OnPlateEquipShown()
    {
        // Releases the lock taken in UpdatePlateEquipPosition and shows the plate tutorial step.
        m_isEvolveMenuTweening = false;
        m_tutorialMenuManager.ActivateMenuTutorial(TUTORIAL_MENU_STATE.EVOLVE_PLATE_MENU, true, true);
    }
    
    void OnEvolveMenuReachesTarget()
    {
        m_isEvolveMenuTweening = false;
    }

    void OnSlidersReachCenter()
    {
        m_leftSlider.SetVisible(true);
        m_rightSlider.SetVisible(true);
    }
    
    void OnSliderAnimationCompleted()
    {
        // Runs when the sliders have reopened: plays the hatch sound, turns on the slider light
        // and fades the glow bars out.
        AudioManager.Instance.PlaySoundEffect(Audio.UI_HATCH_ALIEN);
        
        m_sliderLight.gameObject.SetActive(true);
        
        ResetSliderAnimation();
    }
    
    void OnAlienHatchAnimationEnded()
    {
        // Ends the hatch: stops the glow, hides the reveal sprites and unlocks input.
        m_rotationTweener.Pause();
        
        m_sliderLight.gameObject.SetActive(false);
        m_bigAlienSprite.gameObject.SetActive(false);
        
        m_isEvolveMenuTweening = false;
        
        // The destination slot gets the hatched alien with freshly read level info. The mission
        // state follows the same craft-mission rule as UpgradeCoroutine.
        int[] levelInfo = ParseManager.Instance.GetAlienLevelInfo(m_alienHatch.m_alienId);
        m_alienHatchSlot.SetAlienData(m_alienHatch, levelInfo[0], levelInfo[1]);

        if (m_alienHatchSlot.MissionState != ALIEN_MISSION_STATE.CRAFT_1 &&
            m_alienHatchSlot.MissionState != ALIEN_MISSION_STATE.CRAFT_2 &&
            m_alienHatchSlot.MissionState != ALIEN_MISSION_STATE.CRAFT_3)
        {
            m_alienHatchSlot.SetAlienMissionState(ALIEN_MISSION_STATE.NONE, true);
        }
        
        // A star above 1 means a repeat hatch added a star, so the star animation plays; a new
        // alien starts at star 1 and skips it.
        if (levelInfo[1] > 1)
        {
            m_alienHatchSlot.PlayStarAnimation();
        }
        
        m_alienHatchSlot = null;
    }
    
    #region PopUp callback

    public void PopupUIUpdateCallback(PopupUIBase popup)
    {
        // After a shop popup closes, the toolbar and cost labels are refreshed so the red or white
        // colors reflect the new gold. Other popup types are ignored.
        switch (popup.PopupUIType)
        {
            case POPUP_TYPE.SHOP_ALL:
            case POPUP_TYPE.GOLD_SHOP:
            case POPUP_TYPE.GEM_SHOP:
                m_resourceToolbar.UpdateResourceLabels();
                UpdateResourcesLabel();
                break;
        }
    }
    #endregion
    
    protected override bool AndroidBackButtonClicked()
    {   
        // The base handler runs first, then the popup manager, and only if neither handles it does
        // the screen-level back run. The press is reported as handled on every path.
        if (!base.AndroidBackButtonClicked())
        {
            if (m_popupManager == null || !m_popupManager.HandleAndroidBackButtonClicked())
            {
                BackButtonClicked(null);
            }
        }
        
        return true;
    }
}

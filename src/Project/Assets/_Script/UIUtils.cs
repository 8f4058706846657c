using UnityEngine;

using System.Collections.Generic;

using Parse;



public static class UIUtils
{
    public static float SCROLLING_OFFSET = -1f;

    public static int MIN_NAME_LENGTH = 3;

    public static void SetPositionZ(Transform trans, float val)
    {
        Vector3 pos = trans.position;
        pos.z = val;
        trans.position = pos;
    }

    public static void SetPositionY(Transform trans, float val)
    {
        Vector3 pos = trans.position;
        pos.y = val;
        trans.position = pos;
    }

    public static void SetLocalPositionX(Transform trans, float val)
    {
        Vector3 pos = trans.localPosition;
        pos.x = val;
        trans.localPosition = pos;
    }

    public static void SetLocalPositionY(Transform trans, float val)
    {
        Vector3 pos = trans.localPosition;
        pos.y = val;
        trans.localPosition = pos;
    }

    public static void SetScale(Transform trans, float val)
    {
        Vector3 scale = trans.localScale;
        scale.x = val;
        scale.y = val;
        trans.localScale = scale;
    }

    public static Color GetHiddenColor(Color color)
    {
        color.a = 0;
        return color;
    }

    public static bool IsColorsEqual(Color color1, Color color2)
    {
        return (color1.r == color2.r) && (color1.g == color2.g) && (color1.b == color2.b);
    }

    public static Sprite CreateSpriteFromTex2D(this Texture2D tex)
    {
        if (tex != null)
        {
            return Sprite.Create(
                tex,
                new Rect(
                        0.0f,
                        0.0f,
                        tex.width,
                        tex.height),
                        new Vector2(0.5f, 0.5f),
                        1.0f
                );
        }

        return null;
    }

    public static float GetScrollingOffset()
    {
        if (SCROLLING_OFFSET == -1f)
        {
            tk2dCamera tk2dCam = Camera.main.GetComponent<tk2dCamera>();

            float extraHeight = Mathf.Max(0, (tk2dCam.ScreenExtents.height - 1240f) * 0.5f);
            SCROLLING_OFFSET = tk2dCam.NativeScreenExtents.height - tk2dCam.ScreenExtents.height + extraHeight;
        }

        return SCROLLING_OFFSET;
    }

    public static int GetScrollingRowIndex(Transform scrollerRoot, float offscreenY, float offsetY)
    {
        return GetScrollingRowIndex(scrollerRoot.localPosition.y, offscreenY, offsetY);
    }
    public static int GetScrollingRowIndex(float posY, float offscreenY, float offsetY)
    {
        if (posY < 0)
        {
            return 0;
        }

        int index = Mathf.FloorToInt((posY + offscreenY) / offsetY);
        index = Mathf.Abs(index);


        if (index - 1 >= 0)
        {
            return index - 1;
        }
        else
        {
            return 0;
        }
    }

    public static void CheckResourceLabel(tk2dTextMesh text, int current, int cost)
    {
        if (current >= cost)
        {
            text.color = Color.white;
        }
        else
        {
            text.color = Color.red;
        }
    }

	public static void ShowTextInputLabel(tk2dUITextInput input)
	{
		Color color = input.inputLabel.color;
		color.a = 1f;
		input.inputLabel.color = color;
	}

    public static void SetSpriteRendererOpacity(SpriteRenderer renderer, float value)
    {
        Color color = renderer.color;
        color.a = value;
        renderer.color = color;
    }

    public static void SetSpriteOpacity(this tk2dBaseSprite sprite, float value)
    {
        Color color = sprite.color;
        color.a = value;
        sprite.color = color;
    }

    public static void SetLabelOpacity(tk2dTextMesh text, float value)
    {
        Color color = text.color;
        color.a = value;
        text.color = color;
    }

    public static void SetLabelScale(tk2dTextMesh text, float value)
    {
        Vector3 calc = text.scale;
        calc.x = value;
        calc.y = value;
        calc.z = value;
        text.scale = calc;
    }


    public static void SetSpriteScale(tk2dBaseSprite sprite, float value)
    {
        Vector3 calc = sprite.scale;
        calc.x = value;
        calc.y = value;
        calc.z = value;
        sprite.scale = calc;
    }

    public static void SetObjectsOpacity(GameObject obj, float value)
    {
        tk2dBaseSprite[] sprites = obj.GetComponentsInChildren<tk2dBaseSprite>();
        for (int i = 0; i < sprites.Length; i++)
        {
            SetSpriteOpacity(sprites[i], value);
        }

        tk2dTextMesh[] labels = obj.GetComponentsInChildren<tk2dTextMesh>();
        for (int i = 0; i < labels.Length; i++)
        {
            SetLabelOpacity(labels[i], value);
        }
    }

    public static void SetClippedWidth(tk2dClippedSprite sprite, float width)
    {
        Rect rect = sprite.ClipRect;
        rect.width = width;
        sprite.ClipRect = rect;
    }

    public static void SetClippedHeight(tk2dClippedSprite sprite, float height)
    {
        Rect rect = sprite.ClipRect;
        rect.height = height;
        sprite.ClipRect = rect;
    }

    public static void SetButtonEnabled(tk2dUIItem item, bool enabled, BUTTON_STYLE onStyle = BUTTON_STYLE.GREEN, BUTTON_STYLE offStyle = BUTTON_STYLE.DARK_GREY)
    {
        tk2dBaseSprite sprite = item.GetComponent<tk2dBaseSprite>();
        Collider2D collider = item.GetComponent<Collider2D>();

        if (sprite != null)
        {
            BUTTON_STYLE style = offStyle;
            if (enabled)
            {
                style = onStyle;
            }

            sprite.SetSprite(GetButtonSpriteName(style));

        }

        if (collider != null)
        {
            collider.enabled = enabled;
        }
    }

    public static void AlignSpritesHorizontally(this tk2dBaseSprite[] sprites, int visibleCount, float xGap)
    {
        Transform[] transforms = new Transform[sprites.Length];

        for (int i = 0; i < sprites.Length; i++)
        {
            transforms[i] = sprites[i].transform;
        }

        AlignSpritesHorizontally(transforms, visibleCount, xGap);
    }

    public static void AlignSpritesHorizontally(this Transform[] transforms, int visibleCount, float xGap)
    {
        float offset = (visibleCount / 2) * -xGap;

        float extraOffset = 0;

        if (visibleCount % 2 == 0)
        {
            extraOffset = xGap * 0.5f;
        }

        for (int i = 0; i < transforms.Length; i++)
        {
            if (i < visibleCount)
            {
                transforms[i].gameObject.SetActive(true);

                Vector3 pos = transforms[i].localPosition;
                pos.x = offset + (xGap * i) + extraOffset;
                transforms[i].localPosition = pos;
            }
            else
            {
                transforms[i].gameObject.SetActive(false);
            }
        }
    }

    public static void AlignSpritesVertically(Transform[] transforms, int visibleCount, float yGap)
    {
        float offset = (visibleCount / 2) * -yGap;

        Vector3 pos = Vector3.zero;

        float extraOffset = 0;

        if (visibleCount % 2 == 0)
        {
            extraOffset = yGap * 0.5f;
        }

        for (int i = 0; i < transforms.Length; i++)
        {
            if (i < visibleCount)
            {
                transforms[i].gameObject.SetActive(true);

                pos.y = offset + (yGap * i) + extraOffset;
                transforms[i].localPosition = pos;
            }
            else
            {
                transforms[i].gameObject.SetActive(false);
            }
        }
    }


    public static void UpdatePowerSlotsLockState(List<PowerSlot> powerSlots, int page)
    {

        if (page < ParseManager.Instance.GetPowerPageCount())
        {
            int playerLevel = ParseManager.Instance.GetPlayerLevelIndex() + 1;

            for (int i = 0; i < powerSlots.Count; i++)
            {
                if (playerLevel >= Global.GameData.POWER_SLOT_UNLOCKS[i])
                {
                    powerSlots[i].UnlockPowerSlot();
                    powerSlots[i].SetPowerCardData(null);
                }
                else
                {
                    powerSlots[i].LockPowerSlot(Global.GameData.POWER_SLOT_UNLOCKS[i]);
                }

               

            }
        }
        else
        {
            

            for (int i = 0; i < powerSlots.Count; i++)
            {
                
                powerSlots[i].LockPowerSlot(-1);
            }
            

          
        }
        
    }

    public static string GetGiftIconLabel(SHOP_ITEM_TYPE type, int count = 0, int tag = -1)
    {
        switch (type)
        {
            case SHOP_ITEM_TYPE.SPIRIT:
                return Language.Get("ui_spirit", "Common");

            case SHOP_ITEM_TYPE.COLOR_SPARK:
            case SHOP_ITEM_TYPE.SMALL_SPARK:
                return Language.Get("ui_color_sparks", "Common");

            case SHOP_ITEM_TYPE.DNA_SET:
                return Language.Get("ui_dna_set", "Common");

            case SHOP_ITEM_TYPE.GEM:
                return Language.Get("ui_gems", "Common");

            case SHOP_ITEM_TYPE.GOLD:
                return Language.Get("ui_coins", "Common");

            case SHOP_ITEM_TYPE.POWER_CARD:


                if (count > 1)
                {
                    return Language.Get("ui_power_cards", "Common");
                }
                else
                {
                    return Language.Get("ui_power_card", "Common");
                }

            case SHOP_ITEM_TYPE.SUPREME_SPARK:

                if (tag >= 0)
                {
                    switch ((SUPREME_SPARK_TYPE)tag)
                    {
                        case SUPREME_SPARK_TYPE.HP_SPARK:
                            return Language.Get("ui_supreme_spark_hp", "Common");

                        case SUPREME_SPARK_TYPE.ENERGY_SPARK:
                            return Language.Get("ui_supreme_spark_energy", "Common");

                        case SUPREME_SPARK_TYPE.ATTACK_SPARK:
                            return Language.Get("ui_supreme_spark_atk", "Common");

                        case SUPREME_SPARK_TYPE.ARROW_SPARK:
                            return Language.Get("ui_supreme_spark_arrow", "Common");

                        case SUPREME_SPARK_TYPE.WEAPON_SPARK:
                            return Language.Get("ui_supreme_spark_weapon", "Common");

                        case SUPREME_SPARK_TYPE.POTION_SPARK:
                            return Language.Get("ui_supreme_spark_potion", "Common");

                        case SUPREME_SPARK_TYPE.CRYSTAL_SPARK:
                            return Language.Get("ui_supreme_spark_crystal", "Common");

                        default:
                            return Language.Get("ui_supreme_sparks", "Common");

                    }
                }
                else
                {
                    return Language.Get("ui_supreme_sparks", "Common");
                }

            case SHOP_ITEM_TYPE.BIG_SPARK:

                if (count > 1)
                {
                    return Language.Get("ui_big_sparks", "Common");
                }
                else
                {
                    return Language.Get("ui_big_spark", "Common");
                }

            case SHOP_ITEM_TYPE.MYSTERIOUS_POUCH:
                return Language.Get("ui_mysterious_pouch", "Common");

            case SHOP_ITEM_TYPE.EVENT_BOX:
            {
                string key = string.Format("ui_event_box_{0}", EventLevelManager.Instance.GetEventId());
                return Language.Get(key, "Common");
            }

            case SHOP_ITEM_TYPE.BOLT_SPARK:

                if (count > 1)
                {
                    return Language.Get("ui_bolt_sparks", "Common");
                }
                else
                {
                    return Language.Get("ui_bolt_spark", "Common");
                }

            case SHOP_ITEM_TYPE.GUILD_COIN:
            {
                return Language.Get("ui_guild_coins", "Common");
            }

            case SHOP_ITEM_TYPE.DNA_X:
            case SHOP_ITEM_TYPE.DNA_Y:
            case SHOP_ITEM_TYPE.DNA_Z:
            case SHOP_ITEM_TYPE.DNA_SINGLE:
            {
                return Language.Get("ui_dna", "Common");
            }

        }

        Debug.LogWarning(type + " language key not found!");

        return string.Empty;
    }

    public static string GetPowerCardIcon(POWER_CARD_RARITY rarity)
    {
        switch (rarity)
        {
            case POWER_CARD_RARITY.COMMON:
                return "icon_card_rarity_common";
            case POWER_CARD_RARITY.RARE:
                return "icon_card_rarity_rare";
            case POWER_CARD_RARITY.EPIC:
                return "icon_card_rarity_epic";
            case POWER_CARD_RARITY.LEGENDARY:
                return "icon_card_rarity_legen";
        }

        return "icon_card";
    }

    public static string GetGiftIconName(SHOP_ITEM_TYPE type, int tag = -1)
    {
        string spriteName = string.Empty;

        switch (type)
        {
            case SHOP_ITEM_TYPE.DNA_SET:
            {
                if (tag >= 0)
                {
                    ALIEN_DNA dna = (ALIEN_DNA)tag;
                    spriteName = GetDNASpriteName(dna);
                }
                else
                {
                    spriteName = "icon_dna";
                }
            }
                break;
            
            case SHOP_ITEM_TYPE.GEM:
                spriteName = "ui_shop_gem01";
                break;
            
            case SHOP_ITEM_TYPE.GOLD:
                spriteName = "ui_shop_gold01";
                break;
            
            case SHOP_ITEM_TYPE.SUPREME_SPARK:

                if (tag >= 0)
                {
                    spriteName = TileSupremeSpark.GetSpriteName((SUPREME_SPARK_TYPE)tag);
                }
                else
                {
                    spriteName = "icon_supreme_sparks";
                }


                break;
            
            case SHOP_ITEM_TYPE.COLOR_SPARK:
                spriteName = "icon_color_sparks";
                break;
            
            case SHOP_ITEM_TYPE.POWER_CARD:
            {
                if (tag < 1)
                {
                    spriteName = "icon_card";
                }
                else
                {
                    spriteName = "icon_card_legend";
                }

            }
                break;

            case SHOP_ITEM_TYPE.BIG_SPARK:
            {
                if (tag >= 0)
                {
                    spriteName = TileBigSpark.GetSpriteName((POWER_CARD_COLOR)tag);
                }
                else
                {
                    spriteName = "icon_color_sparks";
                }
            }
                break;

            case SHOP_ITEM_TYPE.SMALL_SPARK:
            {
                if (tag >= 0)
                {
                    spriteName = TileSmallSpark.GetSpriteName((POWER_CARD_COLOR)tag);
                }
                else
                {
                    spriteName = "icon_color_sparks";
                }

            }
                break;

            case SHOP_ITEM_TYPE.DNA_X:
                spriteName = GetDNASpriteName(ALIEN_DNA.DNA_X);
                break;
            case SHOP_ITEM_TYPE.DNA_Y:
                spriteName = GetDNASpriteName(ALIEN_DNA.DNA_Y);
                break;
            case SHOP_ITEM_TYPE.DNA_Z:
                spriteName = GetDNASpriteName(ALIEN_DNA.DNA_Z);
                break;
            case SHOP_ITEM_TYPE.DNA_SINGLE:
            {
                if (tag >= 0)
                {
                    ALIEN_DNA dna = (ALIEN_DNA)tag;
                    spriteName = GetDNASpriteName(dna);
                }
                else
                {
                    spriteName = "icon_dna";
                }

            }
                break;
            
            case SHOP_ITEM_TYPE.STAMINA:
                spriteName = "ui_stamina";
                break;
            case SHOP_ITEM_TYPE.SPIRIT:
                spriteName = "ui_shop_spirit01";
                break;
            
            case SHOP_ITEM_TYPE.BOLT_SPARK:
                spriteName = "ui_guild_reward_bolt";
                break;

            case SHOP_ITEM_TYPE.GUILD_COIN:
            {
                spriteName = "ui_foil";
            }
            break;

            case SHOP_ITEM_TYPE.MYSTERIOUS_POUCH:
            {
                spriteName = "ui_foil";
            }
                break;

            case SHOP_ITEM_TYPE.EVENT_BOX:
            {
                spriteName = "ui_foil";
            }
            break;

        }

        if (spriteName == string.Empty)
        {
            Debug.LogWarning(type + " | TAG: " + tag + " not found!");
        }

        return spriteName;
    }

    public static string GetDNASpriteName(ALIEN_DNA dna)
    {
        switch (dna)
        {
            case ALIEN_DNA.DNA_X:
                return "icon_gene_x";
            case ALIEN_DNA.DNA_Y:
                return "icon_gene_y";
            case ALIEN_DNA.DNA_Z:
                return "icon_gene_z";
            case ALIEN_DNA.TOTAL:
                return "icon_dna";
        }

        return string.Empty;


    }

    public static string GetButtonSpriteName(BUTTON_STYLE style)
    {
        switch (style)
        {
            case BUTTON_STYLE.BLUE:
                return "ui_btn_b01";

            case BUTTON_STYLE.GREEN:
                return "ui_btn_b04";

            case BUTTON_STYLE.LIGHT_GREY:
                return "ui_btn_b05";

            case BUTTON_STYLE.DARK_GREY:
                return "ui_btn_b06";

            case BUTTON_STYLE.RED:
                return "ui_btn_b03";

            case BUTTON_STYLE.YELLOW:
                return "ui_btn_b02";
        }

        Debug.LogError("Button style " + style + " not found!");

        return string.Empty;
    }

    public static string GetUserPortraitSpriteName(LOGIN_TYPE type)
    {

#if !UNITY_WEBGL
        if (type == LOGIN_TYPE.GAME_CENTER || type == LOGIN_TYPE.GOOGLE_PLAY)
        {
            return "ui_profile_02";
        }
        if (type == LOGIN_TYPE.FACEBOOK)
        {
            return "ui_profile_03";
        }
#endif

        return "ui_profile_01";
        
    }

    public static string GetGameServiceSettingLabel()
    {
        return Language.Get("ui_setting_google_play_games", "Common");
    }

    public static string GetGameServiceLabel()
    {
        return Language.Get("ui_google_play", "Common");
    }

    public static string GetBigGameServiceIconName()
    {
        return "menu_btn_googpleplay";
    }

    public static string GetGameServiceIconName()
    {
        return "ui_icon60_gp";
    }

    public static string GetAchievementIconName()
    {
        return "ui_icon60_achieve_gp";
    }

    public static string ConvertToValueLabel(this int value)
    {

        return value.ToString("#,##0");
    }

    public static string ConvertBoolToText(bool value)
    {
        if (value)
        {
            return Language.Get("ui_yes", "Common");
        }

        return Language.Get("ui_no", "Common");
    }

    public static string GetTimeSpanLeftLabel(System.TimeSpan timeSpan)
    {
        if (timeSpan.Days > 0)
        {
            return timeSpan.Days.ToString() + " " + Language.Get("ui_days_left", "Common");
        }
        if (timeSpan.Hours > 0)
        {
            return timeSpan.Hours.ToString() + " " + Language.Get("ui_hours_left", "Common");
        }
        else
        {
            return timeSpan.Minutes.ToString() + " " + Language.Get("ui_mins_left", "Common");
        }
    }

}

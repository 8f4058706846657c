/*
 * Describes a guild avatar with four indices: icon shape, icon colour, frame shape and background
 * colour. It can be loaded from a serialized dictionary, copied from another avatar, or set one
 * part at a time. GetSerializedDictionary writes the same four keys back, so the values
 * round-trip. Shapes pick sprites by 1-based two-digit names, and colours index the GuildManager
 * palettes.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuildAvatarUI : MonoBehaviour {

    public tk2dBaseSprite m_icon;
    public tk2dBaseSprite m_frame;
    public tk2dBaseSprite m_iconBg;

    public int IconIndex { get { return m_iconIndex; } }
    public int FrameIndex { get { return m_frameIndex; } }
    public int IconColorIndex { get { return m_iconColorIndex; } }
    /// <summary>
    /// Despite its name, this returns the background colour index, which tints m_iconBg rather than
    /// m_frame.
    /// </summary>
    public int FrameColorIndex { get { return m_bgColorIndex; } } 

    int m_iconIndex;
    int m_frameIndex;
    int m_iconColorIndex;
    int m_bgColorIndex;

    void Awake()
    {
       
    }
    
    public void SetGuildAvatarUI(Dictionary<string, object> dict)
    {
        // Convert.ToInt32 accepts any boxed numeric type, such as the long or double a parser may
        // produce. A missing key throws KeyNotFoundException.
        int icon = System.Convert.ToInt32(dict["Icon"]);
        int iconColor = System.Convert.ToInt32(dict["IconColor"]);
        int frame = System.Convert.ToInt32(dict["Frame"]);
        int frameColor = System.Convert.ToInt32(dict["FrameColor"]);

        SetIconIndex(icon);
        SetIconColor(iconColor);
        SetFrameIndex(frame);
        SetFrameColor(frameColor);
    }

    public void SetGuildAvatarUI(GuildAvatarUI avatar)
    {
        SetIconIndex(avatar.IconIndex);
        SetFrameIndex(avatar.FrameIndex);
        SetIconColor(avatar.IconColorIndex);
        SetFrameColor(avatar.FrameColorIndex);
    }

    public void SetIconIndex(int index)
    {
        m_iconIndex = index;
        // The 0-based index becomes a 1-based two-digit name. For example, 0 gives "totem_01" and
        // 11 gives "totem_12".
        m_icon.SetSprite("totem_" + (index + 1).ToString("00"));
    }

    public void SetIconColor(int index)
    {
        m_iconColorIndex = index;
        // The index must lie within the GuildManager colour palette, or the lookup fails.
        m_icon.color = GuildManager.Instance.m_guildIconColors[index];
    }

    public void SetFrameIndex(int index)
    {
        m_frameIndex = index;
        // Same naming as icons, so index 4 gives "frame_05".
        m_frame.SetSprite("frame_" + (index + 1).ToString("00"));
    }

    public void SetFrameColor(int index)
    {
        m_bgColorIndex = index;
        m_iconBg.color = GuildManager.Instance.m_guildBgColors[index];
    }

    public Dictionary<string, object> GetSerializedDictionary()
    {
        return new Dictionary<string, object>()
        {
            {"Icon", IconIndex},
            {"IconColor", IconColorIndex},
            {"Frame", FrameIndex},
            {"FrameColor", FrameColorIndex}
        };
    }
}

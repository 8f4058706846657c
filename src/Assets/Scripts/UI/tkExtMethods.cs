/*
 * Extension methods for tk2d: turning a Color into RGBA hex or a tk2d inline color code, and
 * setting a sprite from a localized collection when that collection contains the sprite name.
 */
using UnityEngine;

public static class tk2dExtension
{
    public static string ToTk2dTextColorCode(this Color color)
    {
        // Example: opaque red gives "^CFF0000FF".
        return "^C" + color.ToRGBAHex();
    }

    public static string ToRGBAHex(this Color color)
    {
        // The Color32 conversion turns each channel into a byte from 0 to 255, so every component
        // prints as exactly two hex digits.
        Color32 c = color;
        string hex = c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
        return hex;
    }

    public static bool TryGetLocalizedAsset(this tk2dBaseSprite sprite, string spriteName, string sheetName)
    {
        tk2dSpriteCollectionData collection = MultiLanguageSetting.Instance.getSpriteCollectionData(sheetName);

        if (collection != null)
        {
            // -1 is the fallback returned for a missing name; when false is returned, the sprite
            // is left unchanged.
            int result = collection.GetSpriteIdByName(spriteName, -1);

            if (result != -1)
            {
                sprite.SetSprite(collection, spriteName);
                return true;
            }
            else
            {
                return false;
            }

        }
        else
            return false;
    }
 
}

using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;
using Parse;

/// <summary>
/// A series of public methods used for File and String handling.
/// </summary>
public static class FileUtils
{   
    /// <summary>
    /// Gets the sprite of a story slide.
    /// </summary>
    public static Sprite LoadMainStorySprite(int index)
    {
        // index is zero-based but the files are numbered from 1, so index 0 loads
        // "Story/story_pg_1".
        string name = "story_pg_" + (index + 1);
        return Resources.Load<Sprite>("Story/" + name);
    }

    /// <summary>
    /// Gets the sprite of a guild story slide.
    /// </summary>
    public static Sprite LoadGuildStorySprite(int index)
    {
        string name = "guild_pg_" + (index + 1);
        return Resources.Load<Sprite>("Story/" + name);
    }

    public static Sprite LoadCardPreviewSprite(int powerIndex, POWER_CARD_RARITY rarity)
    {
        string fileName = PowerCardFactory.GetBigIconName(powerIndex, rarity);
        return Resources.Load<Sprite>("PowerCardPreview/" + fileName);
    }

    /// <summary>
    /// TypeNameHandling.All writes .NET type names into the JSON and needs them when reading back.
    /// Renaming or moving a serialized type therefore breaks existing data, and writer and reader
    /// must share these settings.
    /// </summary>
    public static JsonSerializerSettings JSONSettings = new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.All};

    public static string ConvertToJSON(object data)
    {
        string txt = JsonConvert.SerializeObject(data, Formatting.None, JSONSettings);

        return txt;
    }

    /// <summary>
    /// Use Newtonsoft to deserialize a piece(quest, loot, etc.) of data from a JSON string.
    /// </summary>
    public static T ParseDataFromJSON<T>(string json)
    {
        T data = JsonConvert.DeserializeObject<T>(json, JSONSettings);
        return data;
    }


    /// <summary>
    /// Use Newtonsoft to deserialize a list of data from a JSON string.
    /// </summary>
    public static List<T> ParseDataListFromJSON<T>(string json)
    {
        List<T> data = JsonConvert.DeserializeObject<List<T>>(json, JSONSettings);
        return data;
    }

    /// <summary>
    /// Deserialize the data using newtonsoft and load all data from a Resource folder.
    /// </summary>
    public static List<T> LoadAllDataFromResources<T>(string folderName)
    {
        // Every asset in the folder is cast to TextAsset. The order of the list is the order
        // Resources returns.
        UnityEngine.Object[] jsons = Resources.LoadAll(folderName);
        List<T> dataList = new List<T>();

        for (int i = 0; i < jsons.Length; i++)
        {
            TextAsset t = jsons[i] as TextAsset;

            T data = JsonConvert.DeserializeObject<T>(t.text,JSONSettings);
            dataList.Add(data);
        }

        return dataList;
    }

    /// <summary>
    /// Deserialize the data using newtonsoft and load a single data from a Resource folder.
    /// </summary>
    public static T LoadDataFromResources<T>(string fileName, string folderName)
    {
        // Resources paths take no file extension. A missing file logs a warning and returns
        // default(T), which is null for reference types.
        TextAsset json = Resources.Load(folderName + "/" + fileName) as TextAsset;

        T data = default(T);
        if (json != null)
        {
            data = JsonConvert.DeserializeObject<T>(json.text, JSONSettings);
        }
        else
        {
            Debug.LogWarning(fileName + " not found!");
        }

        return data;
    }
    
    /// <summary>
    /// Loads a list of data from a JSON file.
    /// </summary>
    public static List<T> LoadDataListFromResources<T>(string fileName, string folderName)
    {
        TextAsset json = Resources.Load(folderName + "/" + fileName) as TextAsset;

        List<T> data = JsonConvert.DeserializeObject<List<T>>(json.text, JSONSettings);

        return data;
    }

    /// <summary>
    /// Determines whether an string is an valid email format.
    /// </summary>
    public static bool IsEmailValid(string email)
    {
        // \A and \Z anchor the whole string, and IgnoreCase lets uppercase letters match the
        // lowercase classes.
        return System.Text.RegularExpressions.Regex.IsMatch(email, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// Determines whether an string is contains only alphabets and numerals [A-Z, a-z, 0-9]
    /// </summary>
    public static bool IsNameValid(string name)
    {
        // Unicode letters in the listed categories pass, along with ASCII digits. The + makes an
        // empty name fail.
        return System.Text.RegularExpressions.Regex.IsMatch(name, @"^[a-zA-Z0-9\p{Ll}\p{Lu}\p{Lt}\p{Lo}\p{Lm}]+$");
    }

    /// <summary>
    /// Checks whether an string contains spaces
    /// </summary>
    public static bool ContainsEmptySpace(string str)
    {
        // An empty string also counts as containing a space, so "" returns true.
        return (str.IndexOf(' ') >= 0 || str.Length == 0);
    }

    /// <summary>
    /// Removes the file extension from a string containing a filename.
    /// </summary>
    public static string TrimFileExtension(string filename)
    {
        // Only the last dot counts, so "a.b.png" gives "a.b". A dot at index 0 is treated as no
        // extension, so ".png" returns null.
        int dotIndex = filename.LastIndexOf(".");
        if (dotIndex > 0)
        {
            string fileOnly = filename.Substring(0, dotIndex);
            return fileOnly;
        }
        else
        {
            Debug.LogError("Invalid file name. It doesn't contains any file extension.");
            return null;
        }
    }

    /// <summary>
    /// Removes empty spaces that that are side-by-side.
    /// </summary>
    public static string TrimMultipleSpaces(string text)
    {
        RegexOptions options = RegexOptions.None;
        // Only runs of two or more plain spaces collapse to one, so "a   b" becomes "a b". Tabs
        // are left alone.
        Regex regex = new Regex("[ ]{2,}", options);
        return regex.Replace(text, " ");
    }
    
    /// <summary>
    /// Creates and returns an string containing commas, whose length is a parameter.
    /// </summary>
    public static string CreateDefaultArrayData(int count, int value = 0)
    {
        int[] array = new int[count];
        for(int i = 0; i < array.Length; i++)
        {
            array[i] = value;
        }

        return CreateDefaultArrayData(array);
    }

    /// <summary>
    /// Creates and returns an string containing commas, whose length is a parameter.
    /// </summary>
    public static string CreateDefaultArrayData(int[] array)
    {
        // For example, {1, 2, 3} gives "1,2,3". An empty array gives an empty string.
        string data = string.Empty;
        for (int i = 0; i < array.Length; i++)
        {
            if(i != array.Length - 1)
            {
                data += array[i].ToString() + ",";
            }
            else
            {
                data += array[i].ToString();
            }
        }

        return data;
    }

    /// <summary>
    /// Removes the whole Resource path from a path string and gets only the file name and, optionally, the file extension.
    /// </summary>
    public static string ExtractFileNameFromPath(string path, string folderName, bool includeExtension)
    {
        int index = path.IndexOf(folderName);
        if (index >= 0)
        {
            // The + 1 skips the separator after the first match of folderName. For example,
            // "Assets/Resources/icon.png" with "Resources" gives "icon.png".
            string fileName = path.Substring(index + folderName.Length + 1);
            if (includeExtension)
            {
                return fileName;
            }
            else
            {
                int indexExt = fileName.LastIndexOf('.');
                return fileName.Substring(0, indexExt);
            }
        }
        else
        {
            Debug.LogError("FileUtils: Incorrect path");
            return null;
        }
    }
}

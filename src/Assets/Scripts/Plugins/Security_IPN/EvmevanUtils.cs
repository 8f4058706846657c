/*
 * Base64 text helpers and flat file storage under Application.persistentDataPath.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

public static class EvmevanUtils
{
	public static string make64(string text)
	{
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
	}

	public static string get64(string base64)
	{
		// Input that is not valid Base64 throws FormatException.
		return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
	}

	private static string GetFilePath(string fileName)
	{
		// Slashes become underscores, so "save/data.bin" is stored as save_data.bin directly in
		// the data folder.
		return Path.Combine(Application.persistentDataPath, fileName.Replace('/', '_'));
	}

	// True when the storage can be read; bytes stay null if the file does not exist yet.
	public static bool ReadFromFile(string fileName, out byte[] bytes)
	{
		bytes = null;
		if (string.IsNullOrEmpty(Application.persistentDataPath))
		{
			return false;
		}
		// Only IOException is turned into false; any other exception from the read reaches the
		// caller.
		try
		{
			string path = GetFilePath(fileName);
			if (File.Exists(path))
			{
				bytes = File.ReadAllBytes(path);
			}
			return true;
		}
		catch (IOException e)
		{
			Debug.LogWarning("ReadFromFile failed: " + e.Message);
			return false;
		}
	}

	public static void SaveToFile(string fileName, byte[] bytes)
	{
		File.WriteAllBytes(GetFilePath(fileName), bytes);
	}
}

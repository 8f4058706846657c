using System;
using UnityEngine;
using Evmevan.Android;

public class PluginAgent : MonoBehaviour
{
	protected static PluginAgent m_instance;

	public static PluginAgent Instance
	{
		get
		{
			if (m_instance == null)
			{
				GameObject go = GameObject.Find("Plugins");
				if (go == null)
				{
					go = new GameObject("Plugins");
				}
				m_instance = go.AddComponent<PluginAgent>();
				DontDestroyOnLoad(go);
			}
			return m_instance;
		}
	}

	public string getAPKKeyHash()
	{
		string hash = NativePlugin.GetAPKKeyHash();
		return hash != null ? hash : string.Empty;
	}

	public void callDialogBox(string title, string message, string yes, string no, Action<bool> callback, bool cancelable)
	{
		NativePlugin.ShowDialog(title, message, yes, no, cancelable, callback);
	}

	public void callToast(string message)
	{
		NativePlugin.ShowToast(message);
	}

	public void callShareDialog(string title, string body, string chooserTitle)
	{
		NativePlugin.ShareText(title, body, chooserTitle);
	}

	public void registerNotification(bool enabled)
	{
		NativePlugin.SetNotificationsEnabled(enabled);
	}

	public void clearNotification(bool all)
	{
		NativePlugin.ClearNotifications();
	}
}

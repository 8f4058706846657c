/*
 * Wraps static calls on one Java plug-in class and keeps at most one pending dialog callback,
 * which OnDialogBoxResult runs once. On first use, Instance creates the component on the shared
 * Plugins object, keeps it across scene loads and binds the Java class.
 */
using System;
using UnityEngine;

// The game's Android plug-in, reached through Unity's Java bridge; it answers through UnitySendMessage.
public class PluginAgent : MonoBehaviour
{
	private const string PLUGIN_CLASS = "com.evmevan.plugin.PluginAgent";

	protected static PluginAgent m_instance;

	private AndroidJavaClass m_plugin;
	private Action<bool> m_dialogCallback;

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
				m_instance.init();
			}
			return m_instance;
		}
	}

	private void init()
	{
		DontDestroyOnLoad(gameObject);
		m_plugin = new AndroidJavaClass(PLUGIN_CLASS);
	}

	public string getAPKKeyHash()
	{
		string hash = m_plugin.CallStatic<string>("getAPKKeyHash");
		// A null Java string comes back as an empty string.
		return hash != null ? hash : string.Empty;
	}

	public void callDialogBox(string title, string message, string yes, string no, Action<bool> callback, bool cancelable)
	{
		// If a second dialog opens before the first is answered, this callback is replaced and the
		// first one is never invoked.
		m_dialogCallback = callback;
		Debug.Log("Dialog: " + message + " [" + yes + " / " + no + "]");
		// The object name tells the plug-in where to send its answer, which arrives as
		// OnDialogBoxResult.
		m_plugin.CallStatic("callDialogBox", title, message, yes, no, cancelable, gameObject.name);
	}

	// UnitySendMessage from the dialog: "1" for yes.
	public void OnDialogBoxResult(string result)
	{
		Action<bool> callback = m_dialogCallback;
		// The callback is cleared before the call, so it can open a new dialog without that
		// dialog's callback being wiped. Any answer other than "1" counts as no.
		m_dialogCallback = null;
		if (callback != null)
		{
			callback(result == "1");
		}
	}

	public void callToast(string message)
	{
		Debug.Log("Toast: " + message);
		m_plugin.CallStatic("callToast", message);
	}

	public void callShareDialog(string title, string body, string chooserTitle)
	{
		m_plugin.CallStatic("callShareDialog", title, body, chooserTitle);
	}

	public void registerNotification(bool enabled)
	{
		m_plugin.CallStatic("registerNotification", enabled);
	}

	public void clearNotification(bool all)
	{
		m_plugin.CallStatic("clearNotification", all);
	}
}
